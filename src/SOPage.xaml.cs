/*
 * Collects a service-order type and a free-text description, sends them as a JSON POST to
 * VarCode.AppUrl, and reports the order number read back from the XML reply. The picker handler
 * sets SOType and SOId. Submitting escapes the text into SOComment, stores "createServiceOrder"
 * under the SecureStorage key "SoapAction", and calls ATSCallSelection, which copies the values
 * into the thirteen ATSID fields that ATSConnection turns into the request body. A successful
 * reply goes to CallcreateServiceOrder and then CreateServiceOrderReturn. Every outcome of a
 * submit ends by pushing a fresh MenuPage and clearing the navigation stack.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using System.Text;
using ObroZa.Helpers;
using Xamarin.Essentials;
using System.Net.Http;
using System.Collections.Generic;

namespace ObroZa
{
    public partial class SOPage : ContentPage
    {
        public string l;

        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }

        /// <summary>
        /// Thirteen request slots that ATSCallSelection fills and ATSConnection reads. ATSIDn
        /// becomes the JSON value of ATSkeyn, and these fields are the only channel between those
        /// two methods.
        /// </summary>
        string ATSID1, ATSID2, ATSID3, ATSID4, ATSID5, ATSID6, ATSID7, ATSID8, ATSID9, ATSID10, ATSID11, ATSID12, ATSID13;

        /// <summary>
        /// Type ID chosen in the picker. It stays null until a selection is made, and a null here
        /// reaches the JSON as an empty string.
        /// </summary>
        public string SOId { get; set; }
        /// <summary>
        /// Description after newline replacement and JSON escaping, or "None" when the box was
        /// empty.
        /// </summary>
        public string SOComment { get; set; }
        /// <summary>
        /// Order number taken from the reply's soNo element. CreateServiceOrderReturn treats null
        /// as failure.
        /// </summary>
        public string soNo { get; set; }

        public int SOIndex { get; set; }

        public string SOType { get; set; }
        public string appid { get; set; }
        public bool result { get; set; }

        public string UserName { get; set; }
        public string Account { get; set; }

        /// <summary>
        /// Labels shown in the picker. Entry i must match entry i of SOIDLists, because the
        /// selection handler pairs the two lists by position.
        /// </summary>
        public List<string> SOLabels
        {
            get { return VarCode.SOLabel; }
        }

        public List<string> SOIDLists
        {
            get { return VarCode.SOIDList; }
        }

        /// <summary>
        /// UpdateInfo is async void, so it returns at its first await, and Account is filled in
        /// only after the constructor has finished.
        /// </summary>
        public SOPage()
        {
            InitializeComponent();
            UpdateInfo();
            BindingContext = this;
        }
        async void UpdateInfo()
        {
            Account = await SecureStorage.GetAsync("Identifier0");
        }
        /// <summary>
        /// Opens the side menu. This expects the main page to be a NavigationPage whose current
        /// page is a FlyoutPage; otherwise a cast yields null and the assignment throws.
        /// </summary>
        async void OnMenu(object sender, EventArgs e)
        {
            FlyoutPage flyoutPage = (Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage;
            flyoutPage.IsPresented = true;
        }

        void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            SOIndex = picker.SelectedIndex;

            // The picker reports -1 when nothing is selected, and this guard keeps that value from
            // indexing the lists. For example, index 2 sets SOType to the third label and SOId to
            // the third ID.
            if (SOIndex != -1)
            {
                SOType = picker.Items[SOIndex];
                SOId = SOIDLists[SOIndex];
            }
        }

        /// <summary>
        /// Pushes a new MenuPage without animation, then removes pages using a ToList snapshot,
        /// because removing pages while enumerating NavigationStack itself would change the
        /// collection mid-loop.
        /// </summary>
        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            foreach (Page item in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(item);
            }
        }

        async void Clicked()
        {
            // The overlay stays up until CreateServiceOrderReturn or an error path hides it.
            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;

            StringBuilder stringBuilder = new StringBuilder(SOText.Text);
            // Only the platform's NewLine sequence becomes a space; a lone '\n' or '\r' of a
            // different style stays in the text, escaped below.
            stringBuilder = stringBuilder.Replace(System.Environment.NewLine, " ");
            // Backslashes must be doubled before quotes are escaped. If the order were reversed,
            // the backslash added before each quote would be doubled too and the JSON string would
            // break. Carriage returns, line feeds and tabs are escaped too, as JSON requires.
            stringBuilder = stringBuilder.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            SOComment = stringBuilder.ToString();

            // A null Text gives an empty StringBuilder, so both null and empty input become
            // "None", the same placeholder used for unused request slots.
            if (string.IsNullOrEmpty(SOComment))
            {
                SOComment = "None";
            }

            // The action name travels through SecureStorage rather than as an argument.
            // ATSCallSelection and ATSConnection each read it back and take their error path if it
            // differs.
            await SecureStorage.SetAsync("SoapAction", "createServiceOrder");
            // Not awaited, so the handler returns while the request is still running.
            ATSCallSelection();
        }

        async void OnSubmit(object sender, EventArgs e)
        {
            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;

            StringBuilder stringBuilder = new StringBuilder(SOText.Text);
            stringBuilder = stringBuilder.Replace(System.Environment.NewLine, " ");
            // For example, the text say "hi" \ ok becomes say \"hi\" \\ ok, which fits inside a
            // JSON string literal.
            stringBuilder = stringBuilder.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            SOComment = stringBuilder.ToString();

            if (string.IsNullOrEmpty(SOComment))
            {
                SOComment = "None";
            }

            await SecureStorage.SetAsync("SoapAction", "createServiceOrder");
            ATSCallSelection();
        }

        async void OnCall(object sender, EventArgs e)
        {
            // Every branch below does the same two steps: it stores "1" under DialogEnabled and
            // opens VarCode.ContactNumber. The weekday check and the 08:00–17:00 check (both
            // bounds exclusive) do not change the outcome.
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

        async void OnHome(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            foreach (Page item in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(item);
            }
        }

        /// <summary>
        /// Hides the overlay and reads CompanyPhone1 for the alert text. It shows success with soNo
        /// when soNo is set and an error otherwise, then resets navigation. Only null is tested, so
        /// an empty soNo still counts as success.
        /// </summary>
        async void CreateServiceOrderReturn()
        {
            if (soNo != null)
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;

                string ContactNum = await SecureStorage.GetAsync("CompanyPhone1");

                await DisplayAlert("Success", "** Your service order has been created!  Thank you for using " + VarCode.AppName + ".  Please refer to Service Order #:  " + soNo + ". Someone will respond to your inquiry within 24 business hours.  HOWEVER, if you have a power outage or other emergency, please call " + ContactNum + " IMMEDIATELY. Your safety is our top priority and this communication channel isn’t monitored afterhours or on the weekend. **", "Ok");
                await Navigation.PushAsync(new MenuPage(), false);

                foreach (Page item in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(item);
                }
            }
            else
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;

                string ContactNum = await SecureStorage.GetAsync("CompanyPhone1");

                await DisplayAlert("Error", "There was a problem processing your request. Please check your network connection and try submitting a Service Order again in a few minutes.  HOWEVER, if you have a power outage or other emergency, please call " + ContactNum + " IMMEDIATELY. Your safety is our top priority and this communication channel isn’t monitored afterhours or on the weekend. **", "Ok");
                await Navigation.PushAsync(new MenuPage(), false);

                foreach (Page item in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(item);
                }
            }
        }

        /// <summary>
        /// Fills the request slots as follows: the account identifier, the type ID, the escaped
        /// description, "None" for slots 4 to 11, the action name, and the TestorLive setting. Any
        /// other stored action shows an alert and resets navigation without sending anything.
        /// </summary>
        async void ATSCallSelection()
        {
            var Action = await SecureStorage.GetAsync("SoapAction");

            var TestorLive = await SecureStorage.GetAsync("TestorLive");

            var identifier1 = await SecureStorage.GetAsync("Identifier0");

            if (Action == "createServiceOrder")
            {
                ATSID1 = identifier1;
                ATSID2 = SOId;
                ATSID3 = SOComment;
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
            // Built by concatenation, so each ATSID value must already be JSON-safe. A null field
            // becomes an empty string; for example, no picker choice gives "ATSkey2":"".
            string json = "{\"ATSkey1\":\"" + ATSID1 + "\",\"ATSkey2\":\"" + ATSID2 + "\",\"ATSkey3\":\"" + ATSID3 + "\",\"ATSkey4\":\"" + ATSID4 + "\",\"ATSkey5\":\"" + ATSID5 + "\",\"ATSkey6\":\"" + ATSID6 + "\",\"ATSkey7\":\"" + ATSID7 + "\",\"ATSkey8\":\"" + ATSID8 + "\",\"ATSkey9\":\"" + ATSID9 + "\",\"ATSkey10\":\"" + ATSID10 + "\",\"ATSkey11\":\"" + ATSID11 + "\",\"ATSkey12\":\"" + ATSID12 + "\",\"ATSkey13\":\"" + ATSID13 + "\"}";

            string Url = VarCode.AppUrl;

            var Action = await SecureStorage.GetAsync("SoapAction");

            string content = null;

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // EnsureSuccessStatusCode throws on a non-2xx status, so server errors,
                    // network failures and timeouts all land in the catch below.
                    var response = await httpClient.PostAsync(Url, new StringContent(json, Encoding.UTF8, "application/json"));
                    response.EnsureSuccessStatusCode();
                    content = await response.Content.ReadAsStringAsync();

                    if (Action == "createServiceOrder")
                    {
                        // Runs synchronously and starts CreateServiceOrderReturn, which shows the
                        // result and resets navigation.
                        CallcreateServiceOrder(content);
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

                        content = null;
                    }

                    httpClient.Dispose();
                }
                catch (Exception)
                {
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
            // Returns the raw reply, or null if the action did not match or the request failed.
            // ATSCallSelection awaits this but ignores the value.
            IsBusy = false;
            return content;
        }

        /// <summary>
        /// Scans for the first element whose qualified name is exactly soNo and takes its text. For
        /// example, &lt;soNo&gt;1234&lt;/soNo&gt; sets soNo to "1234". If no such element exists,
        /// soNo keeps its earlier value, which is null on a new page. Malformed XML sets soNo to
        /// null, so the error alert is shown.
        /// </summary>
        void CallcreateServiceOrder(string content)
        {

            try
            {
                XmlReader xReader = XmlReader.Create(new StringReader(content));

                while (xReader.Read())
                {
                    if ((xReader.Name.Equals("soNo")) && (xReader.NodeType == XmlNodeType.Element))
                    {
                        soNo = xReader.ReadString();
                        break;
                    }
                    else if (xReader.EOF)
                        break;
                }
                content = null;
                CreateServiceOrderReturn();
            }
            catch (XmlException)
            {
                content = null;
                soNo = null;
                CreateServiceOrderReturn();
            }
        }

    }
}
