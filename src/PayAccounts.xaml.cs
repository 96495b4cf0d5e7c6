/*
 * Tapping a listed account saves its account number to secure storage, opens the loading page,
 * then clears the selection.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    public partial class PayAccounts : ContentPage
    {
        public PayAccounts()
        {
            InitializeComponent();
            BindingContext = new PayViewModel();
        }
        private async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection re-fires this handler with null; returning here skips that
            // pass.
            if (e.SelectedItem == null) { return; }
            await SecureStorage.SetAsync("Identifier0", (e.SelectedItem as PayItem).AccountNumber);
            await Navigation.PushAsync(new LoadingPage3(), false);
            ((ListView)sender).SelectedItem = null;

        }
    }
}
