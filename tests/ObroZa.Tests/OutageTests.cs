/*
 * Tests outage reporting: which accounts the outage list offers, sending a report and the number
 * the server gives it, and the error alert for an account the server no longer knows.
 * OutageRowsTests edits the sample data in its constructor so that a second account qualifies.
 * Every report is checked against the server's Outages record, which holds an (account, text,
 * outage number) tuple per report.
 */
using System;
using System.IO;
using System.Linq;
using ObroZa.Helpers;
using ObroZa.Stubs;
using Xunit;

namespace ObroZa.Tests
{
    public class OutageTests : AppTest
    {
        [Fact]
        public void OutageReportedFromTheListGetsItsNumber()
        {
            SignIn();
            Do("tap Menu", "select MenuList 2");

            // Only the active electric account with a meter is listed: not 100102 (inactive) nor 100103 (water).
            var rows = Do("show").SkipWhile(l => l != "list News:").Skip(1).TakeWhile(l => l.StartsWith("  ")).ToList();
            // A row is the account number, its address and its meter number, so the row is tied to
            // one meter.
            Assert.Equal(new[] { "  0: 100101 412 Walnut St   Meter Number M-88231" }, rows);

            // The row index selects the account. Row 0 is 100101, as the label on the next screen
            // confirms.
            Do("select News 0");
            Assert.Equal("MenuPage/ReportOutage", Screen);
            Assert.Contains("label: 100101", Do("show"));

            // The text contains a quote, a backslash and a tab. The server record below proves
            // that each one reaches the server unchanged.
            const string seen = "Pole down on \"Walnut\" \\ lines\tsparking";
            var lines = Do("type OutageText " + seen, "tap Submit");

            Assert.StartsWith("alert: Success | ** Your outage has been reported!", Alert(lines));
            Assert.Contains("Outage #:  9001.", Alert(lines));
            // 9001 is the outage number the server returned and the alert showed.
            Assert.Equal(new[] { ("100101", seen, "9001") }, Server.Outages);
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }

        [Fact]
        public void AccountTheServerNoLongerKnowsGetsTheErrorAlert()
        {
            SignIn();
            Do("tap Menu", "select MenuList 2", "select News 0", "type OutageText No power");

            // The account is closed on the server after sign-in: the app now talks to a server whose data lacks it.
            var data = Path.GetTempFileName();
            // Replacing the quoted "100101" renames that account throughout the copy, so the
            // second server has no account 100101.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")).Replace("\"100101\"", "\"100199\""));
            using var closed = new CoopServer(data);
            closed.Start();
            // Changing VarCode.AppUrl sends the app's next requests to the second server. The
            // first server only handled sign-in.
            VarCode.AppUrl = closed.BaseUrl + "/ats";

            var lines = Do("tap Submit");

            Assert.StartsWith("alert: Error | There was a problem processing your request.", Alert(lines));
            // The refused report leaves nothing in the second server's record.
            Assert.Empty(closed.Outages);
            Do("ok");
            Assert.EndsWith("MenuPage/Messaging", Screen);
        }
    }

    public class OutageRowsTests : AppTest
    {
        // 100102 becomes active (electric, meter M-70412) and 100103 electric, still without a meter.
        public OutageRowsTests() : base(data => data
            .Replace("\"accountStatus\": \"Inactive\", \"homeAreaCode\": \"620\", \"homePhone\": \"5550142\"",
                     "\"accountStatus\": \"Active\", \"homeAreaCode\": \"620\", \"homePhone\": \"5550142\"")
            .Replace("\"accountType\": \"Water\"", "\"accountType\": \"Electric\"")) { }

        /// <summary>
        /// Under the edited data, 100103 is electric but has no meter, so it still gets no row.
        /// </summary>
        [Fact]
        public void EachElectricAccountWithAMeterIsARowWithItsOwnAddressAndMeter()
        {
            SignIn();
            Do("tap Menu", "select MenuList 2");

            var rows = Do("show").SkipWhile(l => l != "list News:").Skip(1).TakeWhile(l => l.StartsWith("  ")).ToList();
            // Each row shows its own account's address and meter. Nothing from the first account
            // is reused for the second.
            Assert.Equal(new[]
            {
                "  0: 100101 412 Walnut St   Meter Number M-88231",
                "  1: 100102 9 County Road 40 Rd Barn Meter Number M-70412",
            }, rows);

            // Selecting row 1 opens the report for 100102, so row indexes follow the list order.
            Do("select News 1");
            Assert.Contains("label: 100102", Do("show"));
        }
    }
}
