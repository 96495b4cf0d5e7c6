/*
 * Shows a page built entirely from its XAML; the code only initializes it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SysMaintenance : ContentPage
    {
        public SysMaintenance()
        {
            InitializeComponent();
        }
    }
}
