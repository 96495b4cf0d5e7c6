/*
 * First step of a card payment. It shows the stored account's balance details and takes the amount
 * to pay. OnNext checks the amount, keeps it in PaymentAmount for PayNow3 and moves on to PayNow2.
 * Cancel returns to a new MenuPage, and Call opens the dialer.
 */
using System;
using System.Globalization;
using System.Linq;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayNow0 : ContentPage
    {
        /// <summary>
        /// The amount to charge, formatted "0.00"; PayNow3 reads it.
        /// </summary>
        public static string PaymentAmount { get; set; }

        public PayNow0()
        {
            InitializeComponent();
            // UpdateInfo is async void, so the labels fill in after the constructor returns, once
            // the account id has been read from storage.
            UpdateInfo();
        }

        /// <summary>
        /// The amounts and dates are the ones LoadingPage3 loaded for the stored account.
        /// </summary>
        async void UpdateInfo()
        {
            AccountLabel.Text = "Account: " + await SecureStorage.GetAsync("Identifier0");
            TotalLabel.Text = "Amount Due: $" + LoadingPage3.TotalAmount;
            DueDateLabel.Text = "Due Date: " + LoadingPage3.DueDate;
            PastDueLabel.Text = "Past Due: $" + LoadingPage3.PastDueAmount;
            LastPaymentLabel.Text = "Last Payment: $" + LoadingPage3.LastPayment + " on " + LoadingPage3.PaymentDate;
            CutoffLabel.Text = "Cutoff Date: " + LoadingPage3.CODate;
            // The field is prefilled with the full amount due, and the user may change it.
            Amount.Text = LoadingPage3.TotalAmount;
        }

        async void OnNext(object sender, EventArgs e)
        {
            // Parsing uses the invariant culture with NumberStyles.Number. For example, "1,234.5"
            // parses to 1234.5 and is kept as "1234.50". Unparsable text, zero or a negative
            // amount shows the error instead.
            if (!decimal.TryParse(Amount.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) || amount <= 0)
            {
                await DisplayAlert("Error", "Please enter a payment amount greater than $0.00.", "Ok");
                return;
            }

            PaymentAmount = amount.ToString("0.00", CultureInfo.InvariantCulture);
            await Navigation.PushAsync(new PayNow2(), false);
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            // ToList copies the stack first, because removing pages while enumerating the live
            // stack would change the collection being looped over.
            foreach (Page p in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(p);
            }
        }

        async void OnCall(object sender, EventArgs e)
        {
            // The flag is set before the dialer opens, the same way EmailPage does before the mail
            // app.
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync(VarCode.ContactNumber);
        }
    }
}
