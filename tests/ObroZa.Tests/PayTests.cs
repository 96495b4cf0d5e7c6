/*
 * Tests the Pay My Bill flow. It goes from PayNow0 (amount), to the billing address choice that
 * leads to PayNow2 (typed address) or PayNow3 (card), and then to the server's record of each
 * charge attempt. Other tests cover amount validation, keeping or deleting a saved address, the
 * field checks on a typed address, how the amount due comes from the balance, past due and prepaid
 * values, reading amounts under a decimal-comma culture, and the error when a reply has an empty
 * or missing amount. Static fields on PayNow0, PayNow2 and LoadingPage3 carry values from page to
 * page and from test to test, so some tests read them directly or reset them. The server declines
 * every charge unless ApprovePayments is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace ObroZa.Tests
{
    public class PayTests : AppTest
    {
        /// <summary>Menu, Pay My Bill, then account 100101: LoadingPage3 loads it and opens PayNow0.</summary>
        List<string> OpenPayNow0() => Do("tap Menu", "select MenuList 1", "select News 0");

        /// <summary>
        /// Fills in the card number, expiration and CVV, then submits. Both the approved and the
        /// declined tests use it.
        /// </summary>
        List<string> PayByCard() => Do("type CardNumber 4111111111111111", "type Expiration 1229", "type CVV 123", "tap Submit");

        [Fact]
        public void PayingTheAccountAddressIsApprovedWhenTheTestAllowsIt()
        {
            // Without this flag the server declines the charge, as the next test shows.
            Server.ApprovePayments = true;
            SignIn();
            OpenPayNow0();

            Assert.Equal("MenuPage/PayNow0", Screen);
            var shown = Do("show");
            Assert.Contains("label: Account: 100101", shown);
            Assert.Contains("label: Amount Due: $120.50", shown);
            // The expected due date is computed from today, so the result does not depend on the
            // day the test runs.
            Assert.Contains("label: Due Date: " + DateTime.Today.AddDays(14).ToString("MM/dd/yyyy"), shown);
            Assert.Contains("entry Amount: 120.50", shown);

            // Next offers the account's own billing address. The alert text must contain the
            // account holder's name and the city, state and ZIP.
            var lines = Do("tap Next");
            Assert.Contains(lines, l => l.StartsWith("alert: Billing Information | Would you like to use the following billing address")
                && l.Contains("Dale Hoffman") && l.Contains("Pratt, KS 67024"));
            // The first yes accepts the offered address. The second yes answers the save question,
            // which is why BFirstName is stored at the end.
            Do("yes", "yes");
            Assert.Equal("MenuPage/PayNow3", Screen);
            shown = Do("show");
            Assert.Contains("label: Payment Amount: $120.50", shown);
            // The convenience fee appears separately from the payment amount and is sent as its
            // own Fee field.
            Assert.Contains("label: Convenience Fee: $2.50", shown);

            lines = PayByCard();
            Assert.Equal("alert: Payment Approved | Thank you for your payment. Your confirmation number is PV100001. | Ok", Alert(lines));
            Do("ok");
            // MenuPage is pushed inside the flyout's Detail, as every Home and Cancel of the app does.
            Assert.EndsWith("MenuPage/Messaging", Screen);

            // Server.Payments keeps one dictionary of posted fields for each charge attempt,
            // whether it is approved or declined.
            var charge = Assert.Single(Server.Payments);
            Assert.Equal("100101", charge["Account"]);
            Assert.Equal("120.50", charge["Amount"]);
            Assert.Equal("2.50", charge["Fee"]);
            Assert.Equal("PV-MERCHANT", charge["MerchantID"]);
            Assert.Equal("Dale", charge["FirstName"]);
            Assert.Equal("KS", charge["State"]);
            Assert.Equal("67024", charge["Zip"]);
            Assert.Equal("member@example.com", charge["Email"]);
            Assert.Equal("Dale", Stored("BFirstName"));
        }

        [Fact]
        public void ByDefaultTheProcessorDeclinesAndThePageStays()
        {
            SignIn();
            OpenPayNow0();
            // Yes accepts the account address and No declines saving it, so no B-prefixed keys are
            // written.
            Do("tap Next", "yes", "no");
            Assert.Equal("MenuPage/PayNow3", Screen);
            Assert.Null(Stored("BFirstName"));

            // An empty card number is caught on the phone before any request is made, so Payments
            // stays empty.
            Assert.StartsWith("alert: Error | Please enter your card number", Alert(Do("tap Submit")));
            Do("ok");
            Assert.Empty(Server.Payments);

            var lines = PayByCard();
            // A filled-in card reaches the server, which records the attempt even though it
            // declines the charge.
            Assert.Equal("alert: Payment Declined | Declined: this processor approves no charge unless a test allows it. | Ok", Alert(lines));
            Do("ok");
            Assert.Equal("MenuPage/PayNow3", Screen);
            // The declined attempt is the only entry, and the page stays on PayNow3 so the user
            // can try again.
            Assert.Single(Server.Payments);
        }

        [Fact]
        public void ContactMailsTheCooperativeWithTheTypedMessage()
        {
            SignIn();
            OpenPayNow0();
            // No to the offered address leads to PayNow2, where Contact opens the email page.
            Do("tap Next", "no", "tap Contact");
            Assert.Equal("MenuPage/EmailPage", Screen);

            Assert.StartsWith("alert: Alert | Please enter a message.", Alert(Do("tap Send")));
            var lines = Do("ok", "type Message Is my bill late?", "tap Send");

            // The typed message is percent-encoded into the mailto body: the space becomes %20 and
            // the question mark %3F.
            Assert.Contains("launch: mailto:memberservices@example.coop?body=Is%20my%20bill%20late%3F", lines);
            // Launching the mail app sets DialogEnabled to "1", the same as launching the dialer
            // in the call test.
            Assert.Equal("1", Stored("DialogEnabled"));
            Assert.Equal("MenuPage/PayNow2", Screen);
        }

        [Fact]
        public void PayNow0AcceptsOnlyADecimalAboveZero()
        {
            SignIn();
            OpenPayNow0();

            // Zero, a negative value, text and an empty entry each get the same alert and stay on
            // PayNow0.
            foreach (var amount in new[] { "0", "-5", "abc", "" })
            {
                var lines = Do("type Amount " + amount, "tap Next");
                Assert.Equal("alert: Error | Please enter a payment amount greater than $0.00. | Ok", Alert(lines));
                Do("ok");
                Assert.Equal("MenuPage/PayNow0", Screen);
            }

            Do("type Amount 75.5", "tap Next");
            Assert.Equal("MenuPage/PayNow2", Screen);
            // An amount typed with one decimal is stored with two, so 75.5 becomes "75.50".
            Assert.Equal("75.50", PayNow0.PaymentAmount);
        }

        [Fact]
        public void ASavedAddressIsOfferedThenKeptOrDeleted()
        {
            SignIn();
            OpenPayNow0();
            // Yes, yes saves the account address to storage, and two Backs from PayNow3 return to
            // PayNow0.
            Do("tap Next", "yes", "yes", "tap Back", "tap Back");
            Assert.Equal("MenuPage/PayNow0", Screen);

            // Yes uses the saved address.
            var lines = Do("tap Next");
            // After an address is saved, Next offers the saved address instead of the account's.
            Assert.Contains(lines, l => l.StartsWith("alert: Billing Information | Would you like to use the following saved billing address")
                && l.Contains("Dale Hoffman"));
            Do("yes");
            Assert.Equal("MenuPage/PayNow3", Screen);

            // No, then No to deleting it: the entry table, the address kept.
            lines = Do("tap Back", "tap Back", "tap Next", "no");
            Assert.Contains(lines, l => l.StartsWith("alert: Billing Information | Would you like to delete"));
            Do("no");
            // An empty FirstName2 entry shows that the blank entry table opened instead of the
            // card page.
            Assert.Contains("entry FirstName2: ", Do("show"));
            Assert.Equal("Dale", Stored("BFirstName"));

            // No, then Yes to deleting it: every saved key goes and the account address is offered again.
            Do("tap Back", "tap Next", "no", "yes");
            Assert.Contains("entry FirstName2: ", Do("show"));
            // Each of the eight saved billing keys must be gone, not just the first name.
            foreach (var key in new[] { "BFirstName", "BLastName", "BAddress", "BCity", "BState", "BZip", "BPhone", "BEmail" })
                Assert.Null(Stored(key));
            lines = Do("tap Back", "tap Next");
            // With nothing saved, Next goes back to offering the account's own address.
            Assert.Contains(lines, l => l.StartsWith("alert: Billing Information | Would you like to use the following billing address"));
        }

        [Fact]
        public void ATypedAddressIsCheckedFieldByFieldAndSaved()
        {
            // PayNow2.State is static: an earlier test's account address leaves "KS" in it, which
            // would let the state check pass without a pick. A fresh process starts with none.
            PayNow2.State = null;
            SignIn();
            OpenPayNow0();
            Do("tap Next", "no");
            Assert.Equal("MenuPage/PayNow2", Screen);

            // Runs the commands, dismisses the alert they raise, checks that the page is still
            // PayNow2, and returns the alert text so the caller can check which field failed.
            string Check(params string[] commands)
            {
                var alert = Alert(Do(commands));
                Do("ok");
                Assert.Equal("MenuPage/PayNow2", Screen);
                return alert;
            }
            Assert.Contains("First Name", Check("tap Next"));
            // The state is still unpicked and the ZIP has only four digits. The state alert comes
            // first, so the state is checked before the ZIP.
            Do("type FirstName2 Ann", "type LastName2 Lee", "type BillingAddress2 1 Elm St", "type City2 Pratt", "type Zip2 6702");
            Assert.Contains("two letter state", Check("tap Next"));
            // Item 16 of StatePicker gives "KS", as the final check confirms.
            Do("pick StatePicker 16");
            Assert.Contains("zip code", Check("tap Next"));
            // A ZIP+4 value passes the ZIP check, but a nine-digit phone number is refused.
            Do("type Zip2 67024-1234", "type Phone2 620555014");
            Assert.Contains("10 digit phone", Check("tap Next"));

            var lines = Do("type Phone2 6205550142", "tap Next");
            Assert.StartsWith("alert: Save Information", Alert(lines));
            Do("yes");
            Assert.Equal("MenuPage/PayNow3", Screen);
            // The accepted values stay in PayNow2's static fields, and the ZIP+4 is cut to its
            // first five digits.
            Assert.Equal(new[] { "Ann", "Lee", "1 Elm St", "Pratt", "KS", "67024", "6205550142" },
                new[] { PayNow2.FirstName, PayNow2.LastName, PayNow2.BillingAddress, PayNow2.City, PayNow2.State, PayNow2.Zip, PayNow2.Phone });
            Assert.Equal("67024", Stored("BZip"));
        }
    }

    /// <summary>Account 100101 owes only a past due amount; 100103 is prepaid.</summary>
    public class PayTotalTests : AppTest
    {
        /// <summary>
        /// Throws when the text is not in the data, so a change to the sample data makes the
        /// constructor fail instead of leaving the data unedited.
        /// </summary>
        static string Edit(string data, string from, string to) =>
            data.Contains(from) ? data.Replace(from, to) : throw new ArgumentException("not in the data: " + from);

        /// <summary>
        /// Account 100101 gets balance 0 and past due 35.00. The account with lastBillDueDate 30
        /// gets balance 15.00. The non-prepaid account becomes prepaid with a prepaid balance of
        /// 42.00.
        /// </summary>
        public PayTotalTests() : base(data => Edit(Edit(Edit(data,
            "\"balance\": 120.50, \"pastDueAmount\": 20.00", "\"balance\": 0, \"pastDueAmount\": 35.00"),
            "\"balance\": 0, \"pastDueAmount\": 0, \"lastBillDueDate\": 30", "\"balance\": 15.00, \"pastDueAmount\": 0, \"lastBillDueDate\": 30"),
            "\"PotentialCutoffDate\": 60, \"isPrepaidYN\": \"N\", \"prepaidBalance\": 0", "\"PotentialCutoffDate\": 60, \"isPrepaidYN\": \"Y\", \"prepaidBalance\": 42.00"))
        { }

        [Fact]
        public void TotalIsThePastDueWhenTheBalanceIsZeroAndThePrepaidBalanceWhenPrepaid()
        {
            SignIn();
            Do("tap Menu", "select MenuList 1", "select News 0");
            var shown = Do("show");
            // With a zero balance, both the amount due and the prefilled amount fall back to the
            // past due 35.00.
            Assert.Contains("label: Amount Due: $35.00", shown);
            Assert.Contains("entry Amount: 35.00", shown);

            Do("tap Cancel");
            Assert.EndsWith("MenuPage/Messaging", Screen);
            Do("tap Menu", "select MenuList 1", "select News 1");
            shown = Do("show");
            Assert.Contains("label: Account: 100103", shown);
            // The prepaid account shows its prepaid balance of 42.00, while LoadingPage3.Balance
            // keeps the reply's balance of 15.00.
            Assert.Contains("label: Amount Due: $42.00", shown);
            Assert.Equal("15.00", LoadingPage3.Balance);
        }
    }

    public class CommaCulturePayTests : AppTest
    {
        [Fact]
        public void AmountsAreReadTheSameOnAPhoneThatWritesDecimalCommas()
        {
            SignIn();
            // The current culture is saved first. The finally block puts it back, so de-DE does
            // not carry over into the tests that run after this one.
            var before = Phone.Ui(() => CultureInfo.CurrentCulture);
            Phone.Ui(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
            try
            {
                var shown = Do("tap Menu", "select MenuList 1", "select News 0", "show");
                // de-DE writes decimals with commas, yet the amounts still read 120.50 and 20.00,
                // so reading the reply does not depend on the phone's culture.
                Assert.Contains("label: Amount Due: $120.50", shown);
                Assert.Contains("label: Past Due: $20.00", shown);
            }
            finally
            {
                Phone.Ui(() => CultureInfo.CurrentCulture = before);
            }
        }
    }

    public class EmptyAmountPayTests : AppTest
    {
        /// <summary>
        /// Every prepaidBalance of 0 in the data becomes an empty string, so the account reply has
        /// an amount with no value.
        /// </summary>
        public EmptyAmountPayTests() : base(data => data.Replace("\"prepaidBalance\": 0", "\"prepaidBalance\": \"\"")) { }

        [Fact]
        public void AnEmptyAmountInTheReplyShowsTheErrorAndReturnsToTheMenu()
        {
            SignIn();
            var lines = Do("tap Menu", "select MenuList 1", "select News 0");

            // The empty amount raises the generic alert instead of showing the pay page, and
            // dismissing it returns to the menu.
            Assert.StartsWith("alert: Alert | There was a problem processing your request.", Alert(lines));
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }
    }

    public class MissingAmountPayTests : AppTest
    {
        // Account 100103's details come back without a past due amount.
        public MissingAmountPayTests() : base(data => data.Replace("\"pastDueAmount\": 0, \"lastBillDueDate\": 30", "\"lastBillDueDate\": 30")) { }

        [Fact]
        public void AnAccountLoadedAfterAnotherShowsNoneOfItsAmounts()
        {
            SignIn();
            // Loading account 100101 first leaves its amounts in the pay pages' static fields. The
            // second load must not show them for the account whose past due is missing.
            Do("tap Menu", "select MenuList 1", "select News 0", "tap Cancel");
            var lines = Do("tap Menu", "select MenuList 1", "select News 1");

            Assert.StartsWith("alert: Alert | There was a problem processing your request.", Alert(lines));
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }
    }
}
