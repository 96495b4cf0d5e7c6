/*
 * Keeps a per-account paperless-billing flag. The flag is shown on the Paperless switch and stored
 * as "true" or "false" in Application.Current.Properties under "Paperless" plus the Identifier0
 * value. Turning the switch off only writes "false" locally. Turning it on stores
 * "setAccountPaperless" under SoapAction and calls ATSCallSelection, which fills the thirteen
 * ATSID fields for ATSConnection to POST as JSON. CallsetAccountPaperless reads the reply's
 * success element and writes the final flag, while a failed request puts back the value saved in
 * paperlessBefore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObroZa
{
    public partial class SettingsPage : ContentPage
    {
        public string l;

        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }

        string ATSID1, ATSID2, ATSID3, ATSID4, ATSID5, ATSID6, ATSID7, ATSID8, ATSID9, ATSID10, ATSID11, ATSID12, ATSID13;

        // The paperless flag as it was before the switch saved "true", put back if the request fails.
        string paperlessBefore;

        public string appid { get; set; }
        public bool result { get; set; }

        public SettingsPage()
        {
            InitializeComponent();
            UpdateInfo();
            BindingContext = this;
        }

        async void OnMenu(object sender, EventArgs e)
        {
            FlyoutPage flyoutPage = (Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage;
            flyoutPage.IsPresented = true;
        }

        /// <summary>
        /// A missing key, or any stored value other than "true", leaves the switch off.
        /// </summary>
        async void UpdateInfo()
        {
            var customer = "Paperless" + await SecureStorage.GetAsync("Identifier0");

            if (Application.Current.Properties.ContainsKey(customer))
            {
                if (Application.Current.Properties[customer].ToString() == "true")
                {
                    Paperless.On = true;
                }
                else
                {
                    Paperless.On = false;
                }
            }
            else
            {
                Paperless.On = false;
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

        /// <summary>
        /// Turning on over an existing entry saves the old value and writes "true" before asking
        /// the server. With no entry yet, nothing is written until the reply arrives, so a failure
        /// leaves no entry behind. Turning off never contacts the server.
        /// </summary>
        async void Handle_OnChanged(object sender, ToggledEventArgs e)
            {
                if (e.Value)
                {
                    var identifier1 = await SecureStorage.GetAsync("Identifier0");
                    var Key = "Paperless" + identifier1;

                    if (Application.Current.Properties.ContainsKey(Key))
                    {

                        paperlessBefore = Application.Current.Properties[Key].ToString();
                        // Remove followed by Add replaces the value. Add alone would throw,
                        // because the key already exists.
                        Application.Current.Properties.Remove(Key);
                        Application.Current.Properties.Add(Key, "true");
                        popupActivityView.IsVisible = true;
                        activityIndicator.IsVisible = true;
                        // SavePropertiesAsync persists the dictionary, so the flag survives an app
                        // restart.
                        await Application.Current.SavePropertiesAsync();

                        await SecureStorage.SetAsync("SoapAction", "setAccountPaperless");
                        // Not awaited. The "true" saved just above is overwritten with "false" if
                        // the reply says no, and with its earlier value if the request fails.
                        ATSCallSelection();
                    }
                    else
                    {
                        popupActivityView.IsVisible = true;
                        activityIndicator.IsVisible = true;
                        await SecureStorage.SetAsync("SoapAction", "setAccountPaperless");
                        // Not awaited, so the handler returns before the reply is handled.
                        ATSCallSelection();
                    }
                }
                else
                {
                    var identifier1 = await SecureStorage.GetAsync("Identifier0");
                    var Key = "Paperless" + identifier1;
                    if (Application.Current.Properties.ContainsKey(Key))
                    {

                        Application.Current.Properties.Remove(Key);
                        Application.Current.Properties.Add(Key, "false");
                        await Application.Current.SavePropertiesAsync();
                    }
                    else
                    {
                        // There is no old entry here, so Add alone is enough.
                        Application.Current.Properties.Add(Key, "false");
                        await Application.Current.SavePropertiesAsync();
                    }
                }
            }

        /// <summary>
        /// For this action, ATSID2 is "Active" and slots 3 to 11 are "None". ATSID1 also serves the
        /// catch in ATSConnection, which rebuilds the flag key from it.
        /// </summary>
        async void ATSCallSelection()
        {
            var Action = await SecureStorage.GetAsync("SoapAction");

            var TestorLive = await SecureStorage.GetAsync("TestorLive");

            var identifier1 = await SecureStorage.GetAsync("Identifier0");

            if (Action == "setAccountPaperless")
            {
                ATSID1 = identifier1;
                ATSID2 = "Active";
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
                await ATSConnection();
            }
            else
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;

                await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                await Navigation.PushAsync(new MenuPage(), false);

                foreach (Page item in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(item);
                }
            }
        }

        async Task<string> ATSConnection()
        {
            // Each ATSID value is concatenated in as it is, and a null becomes an empty string.
            string json = "{\"ATSkey1\":\"" + ATSID1 + "\",\"ATSkey2\":\"" + ATSID2 + "\",\"ATSkey3\":\"" + ATSID3 + "\",\"ATSkey4\":\"" + ATSID4 + "\",\"ATSkey5\":\"" + ATSID5 + "\",\"ATSkey6\":\"" + ATSID6 + "\",\"ATSkey7\":\"" + ATSID7 + "\",\"ATSkey8\":\"" + ATSID8 + "\",\"ATSkey9\":\"" + ATSID9 + "\",\"ATSkey10\":\"" + ATSID10 + "\",\"ATSkey11\":\"" + ATSID11 + "\",\"ATSkey12\":\"" + ATSID12 + "\",\"ATSkey13\":\"" + ATSID13 + "\"}";

            string Url = VarCode.AppUrl;

            var Action = await SecureStorage.GetAsync("SoapAction");

            string content = null;

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // A non-2xx status throws here, so it is handled by the catch below together
                    // with network failures.
                    var response = await httpClient.PostAsync(Url, new StringContent(json, Encoding.UTF8, "application/json"));
                    response.EnsureSuccessStatusCode();
                    content = await response.Content.ReadAsStringAsync();

                    if (Action == "setAccountPaperless")
                    {
                        CallsetAccountPaperless(content);
                    }
                    else
                    {
                        await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                        await Navigation.PushAsync(new MenuPage(), false);

                        foreach (Page item in Navigation.NavigationStack.ToList())
                        {
                            Navigation.RemovePage(item);
                        }

                        content = null;
                    }

                    httpClient.Dispose();
                }
                catch (Exception)
                {
                    // paperlessBefore is set only when the switch was turned on over an existing
                    // entry, so a first-time request has nothing to restore. ATSID1 holds the same
                    // Identifier0 value the toggle handler used, so the rebuilt key matches.
                    if (paperlessBefore != null)
                    {
                        Application.Current.Properties["Paperless" + ATSID1] = paperlessBefore;
                        await Application.Current.SavePropertiesAsync();
                    }
                    popupActivityView.IsVisible = false;
                    activityIndicator.IsVisible = false;

                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MenuPage(), false);

                    foreach (Page item in Navigation.NavigationStack.ToList())
                    {
                        Navigation.RemovePage(item);
                    }

                    httpClient.Dispose();
                    content = null;
                }
            }
            IsBusy = false;
            return content;
        }

        /// <summary>
        /// Takes the text of the first element named exactly success. A missing element, empty text
        /// or "N" counts as refusal and stores "false"; any other text, such as "Y", stores "true".
        /// The overlay is hidden here because ATSConnection's success path leaves it up.
        /// </summary>
        async void CallsetAccountPaperless(string content)
        {
            XmlReader xReader = XmlReader.Create(new StringReader(content));
            string status = "";
            while (xReader.Read())
            {
                if ((xReader.Name.Equals("success")) && (xReader.NodeType == XmlNodeType.Element))
                {
                    status = xReader.ReadString();
                    break;
                }
                else if (xReader.EOF)
                    break;
            }
            content = null;
            popupActivityView.IsVisible = false;
            activityIndicator.IsVisible = false;

            var identifier1 = await SecureStorage.GetAsync("Identifier0");
            var Key = "Paperless" + identifier1;

            if (string.IsNullOrEmpty(status) || status == "N")
            {
                // Indexer assignment adds or replaces the entry, so no ContainsKey check is
                // needed.
                Application.Current.Properties[Key] = "false";
                await Application.Current.SavePropertiesAsync();

                await DisplayAlert("Error", "Your account has \"NOT\" been setup for paperless billing!", "Ok");
            }
            else
            {
                Application.Current.Properties[Key] = "true";
                await Application.Current.SavePropertiesAsync();

                await DisplayAlert("Alert", "Your account has been setup for paperless billing!", "Ok");
            }
        }

        /// <summary>
        /// As on the service-order page, all three branches store "1" under DialogEnabled and open
        /// VarCode.ContactNumber.
        /// </summary>
        async void OnCall(object sender, EventArgs e)
        {
            var today = DateTime.Today.DayOfWeek;

            if (today == DayOfWeek.Monday || today == DayOfWeek.Tuesday || today == DayOfWeek.Wednesday || today == DayOfWeek.Thursday || today == DayOfWeek.Friday)
            {
                TimeSpan Start = new TimeSpan(8, 0, 0); //08:00 AM
                TimeSpan End = new TimeSpan(17, 0, 0); //05:00 PM
                TimeSpan Now = DateTime.Now.TimeOfDay;

                if (Now > Start && Now < End)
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

        async void OnContact(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pushes a new MenuPage, then removes pages using a snapshot of the stack, as OnCancel
        /// does.
        /// </summary>
        async void OnHome(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            foreach (Page item in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(item);
            }
        }

    }
}
