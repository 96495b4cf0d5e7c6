/*
 * Opens a web portal after signing in behind the scenes. The constructor starts UpdateInfo, which
 * stores the "validateOALogin" action in SecureStorage and calls ATSCallSelection.
 * ATSCallSelection reads the stored credentials into the thirteen ATSID fields and awaits
 * ATSConnection, which posts them as JSON and hands the response to CallvalidateOALogin. That
 * method pulls a sessionGuid out of the response, builds the portal URL and loads it into
 * WebContent, and Handle_Navigated hides the busy overlay once the page loads. When the action is
 * not "validateOALogin", when an exception is caught, or when no sessionGuid is found, the overlay
 * is hidden, the same alert is shown and this page is replaced by MenuPage.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManagementWebView : ContentPage
    {
        public bool NotVisible { get; set; }
        public string appid { get; set; }
        public bool result { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }

        public string URL { get; set; }
        /// <summary>
        /// Filled only by CallvalidateOALogin from the response; a null or empty value after
        /// parsing sends that method to its error path.
        /// </summary>
        public string sessionGuid;
        /// <summary>
        /// Positional request values, copied in order into ATSkey1 to ATSkey13 by ATSConnection;
        /// for the login action 1 is the escaped user name, 2 the password, 3 to 11 "None", 12 the
        /// action and 13 the stored TestorLive value.
        /// </summary>
        string ATSID1, ATSID2, ATSID3, ATSID4, ATSID5, ATSID6, ATSID7, ATSID8, ATSID9, ATSID10, ATSID11, ATSID12, ATSID13;
        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }
        public ManagementWebView()
        {

            InitializeComponent();
            // UpdateInfo is async void, so the constructor returns before the login finishes; it
            // must run after InitializeComponent because it uses the overlay controls.
            UpdateInfo();

            this.BindingContext = this;
        }

        private async void UpdateInfo()
        {
            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;
            // Both ATSCallSelection and ATSConnection read this key back, so it has to be written
            // before the call; any other stored value sends them to the error alert.
            await SecureStorage.SetAsync("SoapAction", "validateOALogin");

            ATSCallSelection();
        }
        /// <summary>
        /// Runs when the web view finishes a navigation, which ends the busy overlay shown since
        /// the constructor.
        /// </summary>
        private void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            popupActivityView.IsVisible = false;
            activityIndicator.IsVisible = false;
        }

        private async void OnMenu(object sender, EventArgs e)
        {
            // Requires the main page to be a NavigationPage whose current page is a FlyoutPage;
            // otherwise a cast yields null and the next access throws.
            var mainPage = Application.Current.MainPage as NavigationPage;
            var parentpage = mainPage.CurrentPage as FlyoutPage;

            parentpage.IsPresented = true;
        }
        /// <summary>
        /// Every branch does the same thing: it sets DialogEnabled to "1" and opens
        /// VarCode.ContactNumber with Launcher. For example, Saturday at 10:00 takes the outer else
        /// and Tuesday at 09:00 the inner if, with the same effect.
        /// </summary>
        private async void OnCall(object sender, EventArgs e)
        {
            DayOfWeek today = DateTime.Today.DayOfWeek;
            if (today == DayOfWeek.Monday || today == DayOfWeek.Tuesday || today == DayOfWeek.Wednesday || today == DayOfWeek.Thursday || today == DayOfWeek.Friday)
            {
                var start = new TimeSpan(8, 0, 0); //8AM
                var end = new TimeSpan(17, 0, 0); //5PM
                var now = DateTime.Now.TimeOfDay;

                // Strict comparisons, so exactly 08:00 or 17:00 falls into the else branch.
                if ((now > start) && (now < end))
                {
                    await SecureStorage.SetAsync("DialogEnabled", "1");
                    await Launcher.TryOpenAsync(VarCode.ContactNumber);
                }
                else
                {
                    await SecureStorage.SetAsync("DialogEnabled", "1");
                    await Launcher.TryOpenAsync(VarCode.ContactNumber);
                }
            }
            else
            {
                await SecureStorage.SetAsync("DialogEnabled", "1");
                await Launcher.TryOpenAsync(VarCode.ContactNumber);
            }
        }

        private async void OnHome(object sender, EventArgs e)
        {
            // A missing or empty MemberNumber leads to simply popping back to the previous page.
            var token = await SecureStorage.GetAsync("MemberNumber");
            if (string.IsNullOrEmpty(token))
            {
                await Navigation.PopAsync();
            }
            else
            {
                await this.Navigation.PushAsync(new MenuPage(), false);

                // ToList takes a snapshot of the stack after MenuPage was pushed, so RemovePage
                // does not change the collection being enumerated.
                foreach (var view in Navigation.NavigationStack.ToList())
                {
                    this.Navigation.RemovePage(view);
                }
            }
        }
        private async void ATSCallSelection()
        {

            try
            {
                string Email_Token, PWord_Token, TestorLive;
                string Action;

                Email_Token = await SecureStorage.GetAsync("UserName");
                PWord_Token = await SecureStorage.GetAsync("PassWord");
                Action = await SecureStorage.GetAsync("SoapAction");
                TestorLive = await SecureStorage.GetAsync("TestorLive");

                // Ampersands are escaped before sending, so "a&b@x" becomes "a&amp;b@x". If
                // UserName was never stored, Email_Token is null, Contains throws, and the catch
                // below handles it.
                if (Email_Token.Contains("&"))
                {
                    EmailAddress = Email_Token.Replace("&", "&amp;");
                }
                else
                {
                    EmailAddress = Email_Token;
                }

                if (Action == "validateOALogin")
                {
                    ATSID1 = EmailAddress;
                    ATSID2 = PWord_Token;
                    ATSID3 = "None";
                    ATSID4 = "None";
                    ATSID5 = "None";
                    ATSID6 = "None";
                    ATSID7 = "None";
                    ATSID8 = "None";
                    ATSID9 = "None";
                    ATSID10 = "None";
                    ATSID11 = "None";
                    ATSID12 = Action;
                    ATSID13 = TestorLive;
                    // The returned string is discarded; ATSConnection handles both the success and
                    // failure navigation itself.
                    await ATSConnection();
                }
                else
                {
                    popupActivityView.IsVisible = false;
                    activityIndicator.IsVisible = false;
                    await DisplayAlert("Alert", $"There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await this.Navigation.PushAsync(new MenuPage(), false);
                    this.Navigation.RemovePage(this);
                }
            }
            catch (Exception)
            {
                // Catches failures from SecureStorage reads and anything thrown out of
                // ATSConnection; here the alert is shown before the overlay is hidden.
                await DisplayAlert("Alert", $"There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await this.Navigation.PushAsync(new MenuPage(), false);
                this.Navigation.RemovePage(this);
            }

        }

        /// <summary>
        /// Produces a quoted, escaped JSON string literal, so a"b becomes "a\"b"; null is sent as
        /// "" rather than JSON null.
        /// </summary>
        private static string JsonValue(string value)
        {
            return JsonConvert.ToString(value ?? string.Empty);
        }

        private async Task<string> ATSConnection()
        {

            // The JSON object is assembled by hand with a fixed key order; JsonValue escapes each
            // value, so quotes or backslashes in the password cannot break the structure.
            var json = "{\"ATSkey1\":" + JsonValue(ATSID1) +
                    ",\"ATSkey2\":" + JsonValue(ATSID2) +
                    ",\"ATSkey3\":" + JsonValue(ATSID3) +
                    ",\"ATSkey4\":" + JsonValue(ATSID4) +
                    ",\"ATSkey5\":" + JsonValue(ATSID5) +
                    ",\"ATSkey6\":" + JsonValue(ATSID6) +
                    ",\"ATSkey7\":" + JsonValue(ATSID7) +
                    ",\"ATSkey8\":" + JsonValue(ATSID8) +
                    ",\"ATSkey9\":" + JsonValue(ATSID9) +
                    ",\"ATSkey10\":" + JsonValue(ATSID10) +
                    ",\"ATSkey11\":" + JsonValue(ATSID11) +
                    ",\"ATSkey12\":" + JsonValue(ATSID12) +
                    ",\"ATSkey13\":" + JsonValue(ATSID13) + "}";

            string Url = VarCode.AppUrl;
            // The action is read again from storage rather than taken from ATSID12, though the
            // login path sets both from the same key.
            string Action = await SecureStorage.GetAsync("SoapAction");

            string content = null;
            using (var httpClient = new HttpClient())
            {
                try
                {

                    var httpResponse = await httpClient.PostAsync(Url, new StringContent(json, Encoding.UTF8, "application/json"));
                    // Network failures and non-success statuses both end up in the catch below.
                    httpResponse.EnsureSuccessStatusCode(); // throws if not 200-299
                    content = await httpResponse.Content.ReadAsStringAsync();
                    if (Action == "validateOALogin")
                    {
                        // Not awaited because the method is async void; parsing runs on its own
                        // while ATSConnection goes on to return the raw content.
                        CallvalidateOALogin(content);
                        httpClient.Dispose();
                    }
                    else
                    {
                        popupActivityView.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        await DisplayAlert("Alert", $"There was a problem processing your request. Please check your network connection and try your request again", "Ok");

                        await this.Navigation.PushAsync(new MenuPage(), false);
                        this.Navigation.RemovePage(this);
                        httpClient.Dispose();
                        content = null;
                    }
                }
                catch (Exception)
                {
                    popupActivityView.IsVisible = false;
                    activityIndicator.IsVisible = false;
                    await DisplayAlert("Alert", $"There was a problem processing your request. Please check your network connection and try your request again", "Ok");

                    await this.Navigation.PushAsync(new MenuPage(), false);
                    this.Navigation.RemovePage(this);
                    httpClient.Dispose();
                    content = null;
                }
            }
            // On success, content holds the response body; every failure path leaves it null.
            IsBusy = false;
            return content;
        }
        private async void CallvalidateOALogin(String content)
        {
            try
            {
                // Appended to the portal URL as the accountno parameter.
                string accountNumber = await SecureStorage.GetAsync("Identifier0");
                await SecureStorage.GetAsync("UserURL");

                // The response is read as XML even though the request was JSON. Only the text of
                // the last sessionGuid element is kept; a body that is not well-formed XML lands in
                // the XmlException handler.
                XmlReader reader = XmlReader.Create(new System.IO.StringReader(content));
                while (reader.Read())
                {
                    if ((reader.Name.Equals("sessionGuid")) && (reader.NodeType == XmlNodeType.Element))
                    {
                        await SecureStorage.GetAsync("DialogEnabled");
                        // ReadString returns the element's text and moves the reader past it; if
                        // several elements match, the last one wins.
                        sessionGuid = reader.ReadString();
                    }
                    if (reader.EOF)
                        break;
                }

                // Covers both a response with no sessionGuid element and an element with empty
                // text.
                if (string.IsNullOrEmpty(sessionGuid))
                {
                    popupActivityView.IsVisible = false;
                    activityIndicator.IsVisible = false;
                    await DisplayAlert("Alert", $"There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await this.Navigation.PushAsync(new MenuPage(), false);
                    this.Navigation.RemovePage(this);
                    content = null;
                }
                else
                {
                    // For example, a guid of "abc" and account "123" give VarCode.AccountURL
                    // followed by "abc&accountno=123".
                    var portalUrl = VarCode.AccountURL + sessionGuid + "&accountno=" + accountNumber;

                    {
                        await SecureStorage.SetAsync("DialogEnabled", "1");
                        // The URL is saved under LoadedURL, read back into URL, then assigned to
                        // WebContent.Source; that starts the navigation whose completion hides the
                        // overlay in Handle_Navigated.
                        await SecureStorage.SetAsync("LoadedURL", portalUrl);
                        URL = await SecureStorage.GetAsync("LoadedURL");
                        WebContent.Source = URL;
                        content = null;
                    }
                }
            }
            catch (XmlException)
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await DisplayAlert("Alert", $"There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                await this.Navigation.PushAsync(new MenuPage(), false);
                this.Navigation.RemovePage(this);
                content = null;
            }

        }
    }
}
