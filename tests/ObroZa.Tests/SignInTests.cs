/*
 * Tests sign-in: field checks and a wrong password, the notification prompts and topic
 * subscriptions, the accounts kept after loading, a member with no active account, the remembered
 * login after sleep and resume, and maintenance mode. Results are read from the printed lines, the
 * screen name, secure storage, and LoadingPage1's static lists.
 */
using System.Linq;
using Xunit;

namespace ObroZa.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void SignInAsksForNotificationsAndReachesTheMenu()
        {
            var lines = SignIn();

            // The two yes answers in SignIn accept the prompts that subscribe to "all" and
            // "energy".
            Assert.Contains("subscribe: all", lines);
            Assert.Contains("subscribe: energy", lines);
            Assert.Equal("MenuPage/Messaging", Screen);
            Assert.Equal("1001", Stored("MemberNumber"));
        }

        [Fact]
        public void LoadingKeepsOnlyActiveAccountsAndElectricMetersForOutages()
        {
            SignIn();

            // The inactive 100102 is dropped from accounts. Of the rest, only 100101 is electric
            // with a meter, so only it is in OutageList.
            Assert.Equal(new[] { "100101", "100103" }, LoadingPage1.accounts);
            Assert.Equal(new[] { "100101" }, LoadingPage1.OutageList);
            // The first kept account becomes the current one.
            Assert.Equal("100101", Stored("Identifier0"));
            // The chain runs through UtilityList, so the cooperative's email is stored.
            Assert.Equal("memberservices@example.coop", Stored("UtilityEmail"));
        }

        [Fact]
        public void WrongPasswordAndEmptyFieldsAlertAndStayOnSignIn()
        {
            // Tapping Sign In with empty fields alerts and stays on MainPage.
            Assert.NotNull(Alert(Do("tap Sign In")));
            Assert.Equal("MainPage", Screen);

            var lines = Do("ok", "type Email member@example.com", "type Password wrong", "tap Sign In");
            Assert.NotNull(Alert(lines));
            Do("ok");
            Assert.Equal("MainPage", Screen);
            // A wrong password stores no member number.
            Assert.Null(Stored("MemberNumber"));
        }

        [Fact]
        public void MemberWithNoActiveAccountIsSentBackAndForgotten()
        {
            // The closed member's accounts are all inactive, and RememberMe is switched on so the
            // test can check that it gets cleared.
            var lines = Do("type Email closed@example.com", "type Password Secret123", "switch RememberMe on", "tap Sign In");

            Assert.Contains(lines, l => l.StartsWith("alert: Error | No active accounts"));
            Do("ok");
            Assert.Equal("MainPage", Screen);
            // The error removes the RememberMe value that had been set.
            Assert.Null(Stored("RememberMe"));
        }

        [Fact]
        public void RememberedLoginGoesOnByItselfAfterResume()
        {
            Do("switch RememberMe on");
            SignIn();

            var lines = Do("sleep");
            Assert.Contains("screen: LogoPage", lines);
            // With RememberMe on, resume signs in again by itself and shows no alerts, including
            // the notification prompts.
            lines = Do("resume");

            Assert.Equal("MenuPage/Messaging", Screen);
            Assert.DoesNotContain(lines, l => l.StartsWith("alert:"));
        }
    }

    public class MaintenanceTests : AppTest
    {
        /// <summary>
        /// Maintenance is switched on in the data, so sign-in stops with an alert and then opens
        /// SysMaintenance.
        /// </summary>
        public MaintenanceTests() : base(data => data.Replace("\"maintenance\": false", "\"maintenance\": true")) { }

        [Fact]
        public void MaintenanceEndsOnTheMaintenancePage()
        {
            var lines = Do("type Email member@example.com", "type Password Secret123", "tap Sign In");

            Assert.Contains(lines, l => l.StartsWith("alert: Error | Our servers are currently under maintenance"));
            Do("ok");
            Assert.Equal("SysMaintenance", Screen);
        }
    }
}
