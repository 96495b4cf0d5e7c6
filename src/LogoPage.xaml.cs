using System;
using Xamarin.Essentials;
using Forms = Xamarin.Forms;

namespace ObroZa
{
    public partial class LogoPage : Forms.ContentPage
    {
        public string UserName { get; set; }

        public LogoPage()
        {
            InitializeComponent();
            UpdateInfo();
            //sets the binding context to this page so that the name can be bound from the xaml side
            BindingContext = this;
        }
        private async void UpdateInfo()
        {
            // The read finishes after the constructor returns, and UserName raises no change
            // notification.
            UserName = await SecureStorage.GetAsync("UserName");
        }
    }
}
