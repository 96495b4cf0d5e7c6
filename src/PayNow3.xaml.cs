/*
 * Final step of a card payment. It shows the amount and fee, takes the card details and posts the
 * charge to the URL stored under PaymentProcessor. The body combines merchant ids and the fee from
 * SecureStorage, the amount from PayNow0, and billing details from PayNow2's static properties. An
 * approved reply shows the confirmation number and returns to the menu. A declined reply shows the
 * processor's message and leaves the form filled in for another try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayNow3 : ContentPage
    {
        public PayNow3()
        {
            InitializeComponent();
            UpdateInfo();
        }

        async void UpdateInfo()
        {
            AmountLabel.Text = "Payment Amount: $" + PayNow0.PaymentAmount;
            // The fee is shown exactly as stored. If nothing is stored, the label ends at "$".
            FeeLabel.Text = "Convenience Fee: $" + await SecureStorage.GetAsync("Fee");
        }

        /// <summary>
        /// Posts the charge to the card processor with PayNow2's billing address. The processor
        /// answers {"Approved", "ConfirmationNumber", "Message"}.
        /// </summary>
        async void OnSubmit(object sender, EventArgs e)
        {
            // Only emptiness is checked here. The card number, the MMYY date and the CVV length go
            // to the processor as typed.
            if (string.IsNullOrEmpty(CardNumber.Text) || string.IsNullOrEmpty(Expiration.Text) || string.IsNullOrEmpty(CVV.Text))
            {
                await DisplayAlert("Error", "Please enter your card number, expiration date (MMYY) and CVV.", "Ok");
                return;
            }

            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;

            JObject reply;
            try
            {
                // Everything from building this body to parsing the reply sits inside the try. Any
                // exception along the way, from a storage read to the parse, ends in the single
                // alert below.
                var charge = new Dictionary<string, string>
                {
                    { "MerchantID", await SecureStorage.GetAsync("MerchantID") },
                    { "ApplicationID", await SecureStorage.GetAsync("ApplicationID") },
                    { "ProductID", await SecureStorage.GetAsync("ProductID") },
                    { "Account", await SecureStorage.GetAsync("Identifier0") },
                    { "Amount", PayNow0.PaymentAmount },
                    { "Fee", await SecureStorage.GetAsync("Fee") },
                    { "CardNumber", CardNumber.Text },
                    { "Expiration", Expiration.Text },
                    { "CVV", CVV.Text },
                    { "FirstName", PayNow2.FirstName },
                    { "LastName", PayNow2.LastName },
                    { "Address", PayNow2.BillingAddress },
                    { "City", PayNow2.City },
                    { "State", PayNow2.State },
                    { "Zip", PayNow2.Zip },
                    { "Phone", PayNow2.Phone },
                    { "Email", PayNow2.Email },
                };

                using (var httpClient = new HttpClient())
                {
                    // The dictionary serializes to a flat JSON object, such as
                    // {"MerchantID":"…","Amount":"25.00",…}. A null processor URL makes PostAsync
                    // throw, and that is caught below.
                    var response = await httpClient.PostAsync(await SecureStorage.GetAsync("PaymentProcessor"), new StringContent(JsonConvert.SerializeObject(charge), Encoding.UTF8, "application/json"));
                    response.EnsureSuccessStatusCode();
                    // JObject.Parse throws when the body is not a JSON object, and that is caught
                    // below as well.
                    reply = JObject.Parse(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                return;
            }

            popupActivityView.IsVisible = false;
            activityIndicator.IsVisible = false;

            if ((bool)reply["Approved"])
            {
                await DisplayAlert("Payment Approved", "Thank you for your payment. Your confirmation number is " + reply["ConfirmationNumber"] + ".", "Ok");
                // The menu is pushed and every earlier page removed, as in PayNow0's cancel.
                await Navigation.PushAsync(new MenuPage(), false);
                foreach (Page p in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(p);
                }
            }
            else
            {
                // No navigation happens here, so the card and amount stay on screen to be
                // corrected and resubmitted.
                await DisplayAlert("Payment Declined", (string)reply["Message"], "Ok");
            }
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            foreach (Page p in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(p);
            }
        }

        async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnCall(object sender, EventArgs e)
        {
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync(VarCode.ContactNumber);
        }
    }
}
