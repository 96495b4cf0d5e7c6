/*
 * Shows outage accounts from an OutageViewModel; picking one saves its account number to secure
 * storage, opens a ReportOutage page without animation, then clears the list selection.
 */
namespace ObroZa
{
    using System;
    using System.Net.Http;
    using Newtonsoft.Json;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutageAccounts : ContentPage
    {
        public OutageAccounts()
        {
            InitializeComponent();
            this.BindingContext = new OutageViewModel();
        }

        private async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, which ends here.
            if (e.SelectedItem == null)
            {
                return;
            }
            else
            {
                await Xamarin.Essentials.SecureStorage.SetAsync("Identifier0", (e.SelectedItem as OutageItem).AccountNumber);
                // Runs only after the save completes.
                await this.Navigation.PushAsync(new ReportOutage(), false);
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
