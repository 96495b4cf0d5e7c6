using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPage : ContentPage
    {
        public EmailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the message to the phone's mail app, addressed to the stored UtilityEmail.
        /// </summary>
        async void OnSend(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Message.Text))
            {
                await DisplayAlert("Alert", "Please enter a message.", "Ok");
                return;
            }

            // Set before the mail app opens, so the app's sleep and resume skip the reload.
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync("mailto:" + await SecureStorage.GetAsync("UtilityEmail") + "?body=" + Uri.EscapeDataString(Message.Text));
            await Navigation.PopAsync();
        }

        async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
