/*
 * Tests service requests, paperless billing, notification settings and push delivery. The current
 * account is read from the secure-storage key Identifier0, which choosing an account in Pay My
 * Bill changes. Paperless state is stored in App.Properties under "Paperless" plus the account
 * number. The notification switches print subscribe and unsubscribe lines for the "all" and
 * "energy" topics and for the account number.
 */
using System.Threading.Tasks;
using ObroZa.Helpers;
using Xunit;

namespace ObroZa.Tests
{
    public class ServiceRequestTests : AppTest
    {
        [Fact]
        public void ServiceRequestSendsTheCommentAsTypedAndShowsTheOrderNumber()
        {
            SignIn();
            // SOPicker item 1 is recorded by the server as type "12".
            Do("tap Menu", "select MenuList 3", "pick SOPicker 1");
            // A quote, a backslash and a tab must be escaped for the request's JSON; the platform's
            // line break becomes a space.
            Phone.Ui(() => ((Xamarin.Forms.Editor)Phone.Screen.FindByName("SOText")).Text = "Meter says \"E1\"\nat C:\\box\tnow");

            var lines = Do("tap Submit");

            Assert.Contains(lines, l => l.StartsWith("alert: Success | ") && l.Contains("Service Order #:  5001."));
            var order = Assert.Single(Server.ServiceOrders);
            // The record is (account, type, comment, order number). The line break became a space,
            // while the quote, backslash and tab arrived as typed.
            Assert.Equal(("100101", "12", "Meter says \"E1\" at C:\\box\tnow", "5001"), order);
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }

        [Fact]
        public void SubmitWithoutATypeShowsTheErrorAndCreatesNoOrder()
        {
            SignIn();
            // Submitting without picking a type gets the generic error, and the server creates no
            // order.
            var lines = Do("tap Menu", "select MenuList 3", "tap Submit");

            Assert.Contains(lines, l => l.StartsWith("alert: Error | There was a problem processing your request."));
            Assert.Empty(Server.ServiceOrders);
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }
    }

    public class PaperlessTests : AppTest
    {
        /// <summary>
        /// Reads the flag stored for the account in App.Properties. Returns null when the key is
        /// missing or the value is not a string.
        /// </summary>
        string StoredPaperless(string account) =>
            Phone.Ui(() => Phone.App.Properties.TryGetValue("Paperless" + account, out var v) ? v as string : null);

        [Fact]
        public void PaperlessIsSetUpAndRememberedForThatAccountOnly()
        {
            SignIn();
            var lines = Do("tap Menu", "select MenuList 4", "switch Paperless on");

            Assert.Contains("alert: Alert | Your account has been setup for paperless billing! | Ok", lines);
            // Server.Paperless maps an account number to the status the server set for it.
            Assert.Equal("Active", Server.Paperless["100101"]);
            Assert.Equal("true", StoredPaperless("100101"));

            Do("ok");
            // After the alert is dismissed, no "busy" overlay remains.
            Assert.DoesNotContain("busy", Do("show"));

            // Opening the page again shows it on (and sets it up once more).
            Do("tap Menu", "select MenuList 0", "tap Menu", "select MenuList 4", "ok");
            Assert.Contains("switch Paperless (Paperless Billing): on", Do("show"));

            // Choosing the other account in Pay My Bill makes it the current one.
            Do("tap Menu", "select MenuList 1", "select News 1", "tap Cancel", "tap Menu", "select MenuList 4");
            // Selecting News 1 in Pay My Bill made 100103 the current account. It has never stored
            // a flag, so its switch is off.
            Assert.Equal("100103", Stored("Identifier0"));
            Assert.Contains("switch Paperless (Paperless Billing): off", Do("show"));
        }

        [Fact]
        public void AFailedRequestLeavesTheStoredFlagAsItWas()
        {
            SignIn();
            Do("tap Menu", "select MenuList 4", "switch Paperless on", "ok", "switch Paperless off");
            Assert.Equal("false", StoredPaperless("100101"));

            // Requests to the /down path fail, so the switch can be checked with the request
            // failing.
            VarCode.AppUrl = Server.BaseUrl + "/down";
            var lines = Do("switch Paperless on");

            Assert.StartsWith("alert: Alert | There was a problem processing your request.", Alert(lines));
            // The failed request leaves the flag at "false", not at the requested on.
            Assert.Equal("false", StoredPaperless("100101"));
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }

        [Fact]
        public async Task AnAccountTheServerDoesNotKnowIsNotSetUpAndStoredOff()
        {
            SignIn();
            // Makes the current account one that is not in the server's data.
            await Xamarin.Essentials.SecureStorage.SetAsync("Identifier0", "999999");

            var lines = Do("tap Menu", "select MenuList 4", "switch Paperless on");

            Assert.Contains("alert: Error | Your account has \"NOT\" been setup for paperless billing! | Ok", lines);
            // An account the server refuses is stored as "false", unlike a failed request, which
            // leaves the flag as it was.
            Assert.Equal("false", StoredPaperless("999999"));
            Assert.Empty(Server.Paperless);
            Do("ok", "tap Menu", "select MenuList 0", "tap Menu", "select MenuList 4");
            Assert.Contains("switch Paperless (Paperless Billing): off", Do("show"));
        }
    }

    public class NotificationSettingsTests : AppTest
    {
        [Fact]
        public void AccountSwitchSubscribesAndUnsubscribesTheAccountTopic()
        {
            SignIn();
            // A new account starts with account alerts off and energy alerts on, the energy
            // setting coming from accepting the sign-in prompt.
            var screen = Do("tap Menu", "select MenuList 5", "show");

            Assert.Contains("switch Topic1 (Account Notifications): off", screen);
            Assert.Contains("switch Topic2 (Energy Notifications): on", screen);
            Assert.Contains("subscribe: 100101", Do("switch Topic1 on"));
            Assert.Contains("unsubscribe: 100101", Do("switch Topic1 off"));
        }

        [Fact]
        public void SwitchesAreKeptPerAccount()
        {
            SignIn();
            Do("tap Menu", "select MenuList 5", "switch Topic1 on", "switch Topic2 off");
            // Another account, chosen in Pay My Bill: account alerts off, energy from the opt-in.
            Do("tap Menu", "select MenuList 1", "select News 1", "tap Cancel", "tap Menu", "select MenuList 5");
            var other = Do("show");
            Assert.Contains("switch Topic1 (Account Notifications): off", other);
            Assert.Contains("switch Topic2 (Energy Notifications): on", other);

            // Switching back to 100101 shows the switch values saved for it earlier, not those of
            // the other account.
            Do("tap Menu", "select MenuList 1", "select News 0", "tap Cancel", "tap Menu", "select MenuList 5");
            var first = Do("show");
            Assert.Contains("switch Topic1 (Account Notifications): on", first);
            Assert.Contains("switch Topic2 (Energy Notifications): off", first);
        }
    }

    public class NoEnergyTopicTests : AppTest
    {
        /// <summary>
        /// Sets the data's Url10 value to "false" for this class.
        /// </summary>
        public NoEnergyTopicTests() : base(data => data.Replace("\"Url10\": \"true\"", "\"Url10\": \"false\"")) { }

        [Fact]
        public void EnergySwitchIsOffAndDisabledWhenTheCooperativeHasNoEnergyTopic()
        {
            // Only one prompt is answered here, because the energy prompt is expected not to
            // appear.
            Do("type Email member@example.com", "type Password Secret123", "tap Sign In", "yes");
            var screen = Do("tap Menu", "select MenuList 5", "show");

            Assert.Contains("switch Topic2 (Energy Notifications): off, disabled", screen);
        }
    }

    public class PushMessageTests : AppTest
    {
        [Fact]
        public void MessageToASubscribedTopicShowsItsBody()
        {
            SignIn();

            // The "all" topic was subscribed at sign-in, so the message body shows up in an alert.
            Assert.Contains("alert: Alert | Storm warning | Ok", Do("notify all Storm warning"));
        }

        [Fact]
        public void OnlySubscribedTopicsAreDelivered()
        {
            // Blocking both prompts at sign-in leaves no topic subscribed.
            Do("type Email member@example.com", "type Password Secret123", "tap Sign In", "no", "no");
            // With both prompts refused, neither topic delivers anything.
            Assert.Empty(Do("notify all Storm warning"));
            Assert.Empty(Do("notify energy Peak today"));

            Do("tap Menu", "select MenuList 5");
            // The account topic 100101 is not subscribed until its switch is turned on.
            Assert.Empty(Do("notify 100101 Bill ready"));
            Do("switch Topic1 on");
            Assert.Contains("alert: Alert | Bill ready | Ok", Do("notify 100101 Bill ready"));
            Do("ok", "switch Topic1 off");
            // Turning the switch off unsubscribes again, so the same message is no longer
            // delivered.
            Assert.Empty(Do("notify 100101 Bill ready"));
        }
    }
}
