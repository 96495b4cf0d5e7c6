/*
 * Reports an outage for the stored account with an optional comment. OnSubmit escapes the comment,
 * fills the thirteen ATSID slots, and ATSConnection posts them as a JSON string built by
 * concatenation. The outageNo in the XML reply is the report's number. On success or failure, an
 * alert naming the stored CompanyPhone1 number follows, and the app returns to a new MenuPage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportOutage : ContentPage
    {
        string ATSID1, ATSID2, ATSID3, ATSID4, ATSID5, ATSID6, ATSID7, ATSID8, ATSID9, ATSID10, ATSID11, ATSID12, ATSID13;

        /// <summary>
        /// UpdateInfo sets this once storage answers, and OnSubmit sends it as slot 1.
        /// </summary>
        public string Account { get; set; }
        public string OutageComment { get; set; }
        public string outageNo { get; set; }

        public ReportOutage()
        {
            InitializeComponent();
            // UpdateInfo is async void, so Account can still be null just after the constructor
            // returns. OnSubmit only reads it later, when the user taps.
            UpdateInfo();
            BindingContext = this;
        }

        /// <summary>
        /// OutageAccounts stores the chosen account under Identifier0 before opening this page.
        /// </summary>
        async void UpdateInfo()
        {
            Account = await SecureStorage.GetAsync("Identifier0");
        }

        async void OnSubmit(object sender, EventArgs e)
        {
            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;

            // Escaped as SOPage does, because the JSON body below is built without escaping:
            // backslashes are doubled before quotes, line breaks and tabs are escaped.
            StringBuilder stringBuilder = new StringBuilder(OutageText.Text);
            // Platform line breaks become a space first. With NewLine "\r\n", "line1\r\nline2"
            // becomes "line1 line2". Any stray "\r" or "\n" left over is escaped on the next line.
            stringBuilder = stringBuilder.Replace(System.Environment.NewLine, " ");
            // Backslashes are doubled first; otherwise the backslashes added by the later escapes
            // would be doubled too. For example, say "hi" becomes say \"hi\".
            stringBuilder = stringBuilder.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            OutageComment = stringBuilder.ToString();

            // A null Text gives an empty builder, so a null comment and an empty comment are both
            // sent as "None".
            if (string.IsNullOrEmpty(OutageComment))
            {
                OutageComment = "None";
            }

            ATSID1 = Account;
            ATSID2 = OutageComment;
            ATSID3 = "None";
            ATSID4 = "None";
            ATSID5 = "None";
            ATSID6 = "None";
            ATSID7 = "None";
            ATSID8 = "None";
            ATSID9 = "None";
            ATSID10 = "None";
            ATSID11 = "None";
            ATSID12 = "reportOutage";
            // MainPage stored this value at sign-in.
            ATSID13 = await SecureStorage.GetAsync("TestorLive");

            // Cleared before each attempt, so a number from an earlier submit can never be shown.
            outageNo = null;
            try
            {
                XmlReader xReader = XmlReader.Create(new StringReader(await ATSConnection()));
                while (xReader.Read())
                {
                    if (xReader.Name.Equals("outageNo") && xReader.NodeType == XmlNodeType.Element)
                    {
                        outageNo = xReader.ReadString();
                    }
                }
            }
            catch (Exception)
            {
                // Network, status and XML failures all end as a null outageNo, which selects the
                // error alert below.
                outageNo = null;
            }

            popupActivityView.IsVisible = false;
            activityIndicator.IsVisible = false;

            // If nothing is stored under this key, both alerts simply show no number.
            string ContactNum = await SecureStorage.GetAsync("CompanyPhone1");

            // An unknown account gets a reply without outageNo and shows the error alert.
            if (!string.IsNullOrEmpty(outageNo))
            {
                await DisplayAlert("Success", "** Your outage has been reported!  Thank you for using " + VarCode.AppName + ".  Please refer to Outage #:  " + outageNo + ". If you see downed lines or another emergency, please call " + ContactNum + " IMMEDIATELY. **", "Ok");
            }
            else
            {
                await DisplayAlert("Error", "There was a problem processing your request. Please check your network connection and try reporting your outage again in a few minutes.  HOWEVER, if you have an emergency, please call " + ContactNum + " IMMEDIATELY. **", "Ok");
            }

            // Either alert is followed by the same jump back to the menu.
            await Navigation.PushAsync(new MenuPage(), false);
            foreach (Page item in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(item);
            }
        }

        /// <summary>
        /// Posts the thirteen slots as SOPage does (values concatenated as they are) and returns
        /// the XML reply; a network failure or a non-2xx status throws.
        /// </summary>
        async Task<string> ATSConnection()
        {
            // For a live sign-in this produces
            // {"ATSkey1":"<account>",…,"ATSkey12":"reportOutage","ATSkey13":"live"}.
            string json = "{\"ATSkey1\":\"" + ATSID1 + "\",\"ATSkey2\":\"" + ATSID2 + "\",\"ATSkey3\":\"" + ATSID3 + "\",\"ATSkey4\":\"" + ATSID4 + "\",\"ATSkey5\":\"" + ATSID5 + "\",\"ATSkey6\":\"" + ATSID6 + "\",\"ATSkey7\":\"" + ATSID7 + "\",\"ATSkey8\":\"" + ATSID8 + "\",\"ATSkey9\":\"" + ATSID9 + "\",\"ATSkey10\":\"" + ATSID10 + "\",\"ATSkey11\":\"" + ATSID11 + "\",\"ATSkey12\":\"" + ATSID12 + "\",\"ATSkey13\":\"" + ATSID13 + "\"}";

            // A new client is made for each report and disposed after the reply is read.
            using (HttpClient httpClient = new HttpClient())
            {
                var response = await httpClient.PostAsync(VarCode.AppUrl, new StringContent(json, Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            foreach (Page item in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(item);
            }
        }

        async void OnCall(object sender, EventArgs e)
        {
            // DialogEnabled is set before the dialer opens, the same way the payment pages do.
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync(VarCode.ContactNumber);
        }
    }
}
