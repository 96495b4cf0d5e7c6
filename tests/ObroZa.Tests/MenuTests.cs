/*
 * Tests the menu entries reached after sign-in: the news list and its order, the member portal and
 * Beat the Peak web views, the legal notice, and how the call button changes what sleep and resume
 * do. Each class inherits AppTest, so it gets its own server and a new phone. Most tests sign in
 * first, drive the phone with text commands, and then check the printed lines, the current screen
 * name, or what the server recorded.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using ObroZa.Helpers;
using Xunit;

namespace ObroZa.Tests
{
    public class NewsTests : AppTest
    {
        [Fact]
        public void NewsListsTheConfigMessagesNewestFirstAndHomeGivesAFreshMenu()
        {
            SignIn();
            // The news rows come right after the "list News:" header in the output of show.
            // Skipping up to and past the header leaves only the rows.
            var news = Do("show").SkipWhile(l => l != "list News:").Skip(1).ToList();

            Assert.Equal(3, news.Count);
            Assert.StartsWith("  0: Beat The Peak Hot days are ahead", news[0]);
            Assert.StartsWith("  1: Annual Meeting Join us", news[1]);
            Assert.StartsWith("  2: Spring Tree Trimming Crews", news[2]);

            // The page object before Home is kept so it can be compared with the page after Home.
            var before = Phone.Screen;
            Do("tap Home");
            Assert.EndsWith("MenuPage/Messaging", Screen);
            // NotSame compares references. Home must build a new MenuPage, not show the old
            // instance again.
            Assert.NotSame(before, Phone.Screen);
        }
    }

    public class PortalTests : AppTest
    {
        [Fact]
        public void MyAccountOpensThePortalWithTheLoginSessionAndHidesTheOverlay()
        {
            SignIn();
            var lines = Do("tap Menu", "select MenuList 6");

            var web = Assert.Single(lines, l => l.StartsWith("web: "));
            // The pattern requires a 36-character session made of hex digits and dashes, as a Guid
            // prints, plus account 100101. The load must also return 200.
            Assert.Matches("^web: " + Server.BaseUrl + @"/portal\?session=[0-9a-f-]{36}&accountno=100101 -> 200$", web);
            Assert.Equal("MenuPage/ManagementWebView", Screen);
            // No "busy" line after the page has loaded means the overlay was hidden.
            Assert.DoesNotContain("busy", Do("show"));

            using (var http = new HttpClient())
            {
                // A newly made Guid was never issued by the server. A Forbidden reply shows the
                // portal checks the session itself, not just its shape.
                var made = http.Send(new HttpRequestMessage(HttpMethod.Get, Server.BaseUrl + "/portal?session=" + Guid.NewGuid() + "&accountno=100101"));
                Assert.Equal(HttpStatusCode.Forbidden, made.StatusCode);
            }
        }
    }

    public class BeatPeakTests : AppTest
    {
        [Fact]
        public void BeatThePeakLoadsTheStoredUrlInNormalWebView()
        {
            SignIn();
            var lines = Do("tap Menu", "select MenuList 7");

            Assert.Contains("web: " + Server.BaseUrl + "/beatpeak -> 200", lines);
            Assert.Equal("MenuPage/NormalWebView", Screen);
            Assert.DoesNotContain("busy", Do("show"));
        }
    }

    public class LegalNoticeTests : AppTest
    {
        [Fact]
        public void LegalNoticeNamesTheCooperativeAndHomeReturnsToSignIn()
        {
            var lines = Do("tap Legal Notice", "show");

            Assert.Equal("LegalNotice", Screen);
            // The phrase has to contain the cooperative's name taken from VarCode.UtilityName, so
            // the label text is built from that value.
            Assert.Contains(lines, l => l.StartsWith("label: ") && l.Contains("members of " + VarCode.UtilityName + " (“the Cooperative”)"));
            Do("tap Home");
            Assert.Equal("MainPage", Screen);
        }
    }

    public class CallTests : AppTest
    {
        [Fact]
        public void SleepAfterACallKeepsTheScreenAndAPlainSleepReloadsToSignIn()
        {
            SignIn();
            Assert.Contains("launch: " + VarCode.ContactNumber, Do("tap Call"));
            // DialogEnabled follows the call: "1" after the dialer launches, "2" after the sleep
            // that follows, and "0" on resume. With that sequence, the screen stays on the menu.
            Assert.Equal("1", Stored("DialogEnabled"));

            Assert.Empty(Do("sleep"));
            Assert.Equal("2", Stored("DialogEnabled"));
            Assert.Empty(Do("resume"));
            Assert.Equal("0", Stored("DialogEnabled"));
            Assert.Equal("MenuPage/Messaging", Screen);

            // DialogEnabled is back at "0", so this is a plain sleep. It shows LogoPage, and the
            // resume after it returns to sign-in.
            Assert.Contains("screen: LogoPage", Do("sleep"));
            Do("resume");
            Assert.Equal("MainPage", Screen);
        }
    }
}
