/*
 * First sign-up step. It takes the account number and the verification value and keeps both in
 * static properties for the later sign-up pages, then moves to SignUpTwo. Cancel pushes a new
 * MainPage and removes the pages that were on the stack. Call opens the dialer after setting
 * DialogEnabled.
 */
using System;
using System.Linq;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpOne : ContentPage
    {
        /// <summary>
        /// Read by SignUpThree when it registers the user.
        /// </summary>
        public static string AccountNumber { get; set; }
        public static string VerificationNumber { get; set; }

        public SignUpOne()
        {
            InitializeComponent();
        }

        async void OnNext(object sender, EventArgs e)
        {
            // Only null or empty fields are rejected, so neither value is checked for length or
            // digits here.
            if (string.IsNullOrEmpty(Account.Text) || string.IsNullOrEmpty(Verification.Text))
            {
                await DisplayAlert("AlertMessage", "Please enter your account number and the last four of your SSN.", "Ok");
                return;
            }

            AccountNumber = Account.Text;
            VerificationNumber = Verification.Text;
            await Navigation.PushAsync(new SignUpTwo(), false);
        }

        async void OnCancel(object sender, EventArgs e)
        {
            // The pages are removed from a copy of the stack, so removing them does not disturb
            // the loop.
            await Navigation.PushAsync(new MainPage(), false);
            foreach (Page p in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(p);
            }
        }

        async void OnCall(object sender, EventArgs e)
        {
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync(VarCode.ContactNumber);
        }
    }
}
