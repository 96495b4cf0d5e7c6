/*
 * Signs a member in against the account service and decides which page comes next. The constructor
 * sends a remembered login straight to LoadingPage1. Otherwise OnSignIn fills the thirteen ATSID
 * slots, ATSConnection posts them as JSON, and the XML reply is scanned for memberNumber. On
 * success the credentials, member number and the live flag go into SecureStorage for later pages,
 * and LoadingPage1 is pushed. The slots are fields that OnSignIn and ATSConnection share, so they
 * must be filled before each post.
 */
using System;
using System.IO;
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
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Read by LoadingPage1: 0 loads the utility settings before the messages.
        /// </summary>
        public static int JustMessages = 0;

        /// <summary>
        /// OnSignIn fills these and ATSConnection sends them as ATSkey1 to ATSkey13. For sign-in
        /// only slots 1 and 2 carry user input; slots 12 and 13 hold the fixed strings set there,
        /// and the rest hold "None".
        /// </summary>
        string ATSID1, ATSID2, ATSID3, ATSID4, ATSID5, ATSID6, ATSID7, ATSID8, ATSID9, ATSID10, ATSID11, ATSID12, ATSID13;

        public MainPage()
        {
            InitializeComponent();

            // A remembered login goes on to LoadingPage1 without the form.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Any other value, including null when nothing was ever stored, leaves the sign-in
                // form on screen.
                if (await SecureStorage.GetAsync("RememberMe") == "true")
                {
                    await Navigation.PushAsync(new LoadingPage1(), false);
                }
            });
        }

        async void OnSignIn(object sender, EventArgs e)
        {
            // Only null or empty text is rejected, so a field holding only spaces still goes to
            // the service.
            if (string.IsNullOrEmpty(Email.Text) || string.IsNullOrEmpty(Password.Text))
            {
                await DisplayAlert("Alert", "Please enter your email address and password.", "Ok");
                return;
            }

            // The spinner covers the request and is hidden again on both the failure path and the
            // success path below.
            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;

            ATSID1 = Email.Text.Replace("&", "&amp;");
            ATSID2 = Password.Text;
            ATSID3 = "None";
            ATSID4 = "None";
            ATSID5 = "None";
            ATSID6 = "None";
            ATSID7 = "None";
            ATSID8 = "None";
            ATSID9 = "None";
            ATSID10 = "None";
            ATSID11 = "None";
            ATSID12 = "validateOALogin";
            ATSID13 = "live";

            // This stays null if the reply has no memberNumber element. If the reply has several,
            // the last one read wins.
            string memberNumber = null;
            try
            {
                // A malformed reply makes XmlReader throw inside the try, so it shows the same
                // network alert rather than crashing the handler.
                XmlReader reader = XmlReader.Create(new StringReader(await ATSConnection()));
                while (reader.Read())
                {
                    if (reader.Name.Equals("memberNumber") && reader.NodeType == XmlNodeType.Element)
                    {
                        memberNumber = reader.ReadString();
                    }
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

            // An empty memberNumber is the service's answer to a wrong email or password.
            if (string.IsNullOrEmpty(memberNumber))
            {
                await DisplayAlert("Alert", "Invalid email or password. Please check them and try again.", "Ok");
                return;
            }

            // ReportOutage later sends the stored TestorLive value as its slot 13.
            await SecureStorage.SetAsync("UserName", Email.Text);
            await SecureStorage.SetAsync("PassWord", Password.Text);
            await SecureStorage.SetAsync("MemberNumber", memberNumber);
            await SecureStorage.SetAsync("TestorLive", "live");
            // Turning the switch off removes the key, so a login remembered earlier is forgotten
            // and the form shows on the next start.
            if (RememberMe.IsToggled)
            {
                await SecureStorage.SetAsync("RememberMe", "true");
            }
            else
            {
                SecureStorage.Remove("RememberMe");
            }

            await Navigation.PushAsync(new LoadingPage1(), false);
        }

        /// <summary>
        /// Posts the thirteen slots to the account service and returns the XML reply; a network
        /// failure or a non-2xx status throws.
        /// </summary>
        async Task<string> ATSConnection()
        {
            // JsonConvert.ToString quotes and escapes each value, so a password typed as pa"ss is
            // sent as "pa\"ss" and cannot break the JSON body.
            string json = "{" +
                "\"ATSkey1\":" + JsonConvert.ToString(ATSID1) + "," +
                "\"ATSkey2\":" + JsonConvert.ToString(ATSID2) + "," +
                "\"ATSkey3\":" + JsonConvert.ToString(ATSID3) + "," +
                "\"ATSkey4\":" + JsonConvert.ToString(ATSID4) + "," +
                "\"ATSkey5\":" + JsonConvert.ToString(ATSID5) + "," +
                "\"ATSkey6\":" + JsonConvert.ToString(ATSID6) + "," +
                "\"ATSkey7\":" + JsonConvert.ToString(ATSID7) + "," +
                "\"ATSkey8\":" + JsonConvert.ToString(ATSID8) + "," +
                "\"ATSkey9\":" + JsonConvert.ToString(ATSID9) + "," +
                "\"ATSkey10\":" + JsonConvert.ToString(ATSID10) + "," +
                "\"ATSkey11\":" + JsonConvert.ToString(ATSID11) + "," +
                "\"ATSkey12\":" + JsonConvert.ToString(ATSID12) + "," +
                "\"ATSkey13\":" + JsonConvert.ToString(ATSID13) +
                "}";

            // Each call makes its own client and disposes it once the reply body has been read.
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.PostAsync(VarCode.AppUrl, new StringContent(json, Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        async void OnSignUp(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SignUpOne(), false);
        }

        async void OnLegalNotice(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LegalNotice(), false);
        }
    }
}
