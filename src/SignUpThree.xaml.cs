/*
 * Collects a secret question and answer as the last sign-up step, then registers the account with
 * a remote service and reports the outcome. Submitting saves the action name and mode in
 * SecureStorage and starts ATSCallSelection, which combines this page's answer with values from
 * SignUpOne and SignUpTwo. ATSConnection posts them as JSON, and CallregisterOAUser reads the XML
 * reply into SecureStorage. RegisterOAUserReturn then reads the outcome back. Every path that ends
 * the request, success or failure, hides the spinner, shows an alert and resets navigation to a
 * fresh MainPage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ObroZa.MainPage;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpThree : ContentPage
    {
        public interface IAppHandler
        {
            Task<bool> LaunchApp(String uri);
        }

        public string l;

        public string appid { get; set; }
        /// <summary>
        /// Holds the thirteen request values from ATSCallSelection until ATSConnection sends them;
        /// ATSIDn is sent under the key "ATSkeyn".
        /// </summary>
        private string ATSID1;
        private string ATSID2;
        private string ATSID3;
        private string ATSID4;
        private string ATSID5;
        private string ATSID6;
        private string ATSID7;
        private string ATSID8;
        private string ATSID9;
        private string ATSID10;
        private string ATSID11;
        private string ATSID12;
        private string ATSID13;
        public bool result { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// These statics are shared by every instance. The picker sets Question and secretAnswerId,
        /// and RegisterOAUserReturn copies Status and StatusMsg from SecureStorage.
        /// </summary>
        public static string Question { get; set; }
        public static string Answer { get; set; }
        public static string secretAnswerId { get; set; }

        public static string Status { get; set; }

        public static string StatusMsg { get; set; }

        public string EmailAddress { get; set; }

        public SignUpThree()
        {
            // A new page starts with no question picked, whatever an earlier page picked.
            Question = null;
            secretAnswerId = null;
            InitializeComponent();
            // UserName is filled before BindingContext is set, so the bindings read it when the
            // context is attached; the property raises no change notification of its own.
            UpdateInfo();
            BindingContext = this;
        }

        async void UpdateInfo()
        {
            UserName = Helpers.VarCode.UtilityName;
        }

        async void Clicked()
        {
            if (secretAnswerId != null && Question != null && !string.IsNullOrEmpty(Secret.Text))
            {
                popupActivityView.IsVisible = true;
                activityIndicator.IsVisible = true;
                await SecureStorage.SetAsync("TestorLive", "live");
                await SecureStorage.SetAsync("SoapAction", "registerOAUser");
                ATSCallSelection();
            }
            else
            {
                await DisplayAlert("Alert", "Please Make Sure That You Have Selected A Secret Question And Provided An Answer In Order To Proceed!", "Ok");
            }
        }

        private async void OnSubmit(object sender, EventArgs e)
        {
            // Submitting needs a picker choice, which the constructor clears, and a non-empty
            // answer; an answer of only spaces still passes this check.
            if (secretAnswerId != null && Question != null && !string.IsNullOrEmpty(Secret.Text))
            {
                popupActivityView.IsVisible = true;
                activityIndicator.IsVisible = true;
                // ATSCallSelection reads these two values back, and ATSConnection reads SoapAction
                // again to decide what to do with the reply.
                await SecureStorage.SetAsync("TestorLive", "live");
                await SecureStorage.SetAsync("SoapAction", "registerOAUser");
                // ATSCallSelection is async void and is not awaited, so this handler returns at
                // once; the spinner stays visible until a later step hides it.
                ATSCallSelection();

            }
            else
            {
                await DisplayAlert("Alert", "Please Make Sure That You Have Selected A Secret Question And Provided An Answer In Order To Proceed!", "Ok");
            }


        }

        private async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage(), false);
            // The loop runs over a copy of the stack, so removing pages does not change the
            // collection being enumerated.
            foreach (Page page in Navigation.NavigationStack.ToList())
                Navigation.RemovePage(page);

        }

        

        private async void RegisterOAUserReturn()
        {
            // These are the values CallregisterOAUser just stored. It removes any old Status
            // first, so a reply without a status element leaves Status null and takes the failure
            // branch.
            Status = await SecureStorage.GetAsync("Status");
            StatusMsg = await SecureStorage.GetAsync("StatusMsg");

            if (Status == "Failed" || string.IsNullOrEmpty(Status))
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await DisplayAlert("Error", "Registration Failed! Please check your information and try your registration again.", "Ok");
                await Navigation.PushAsync(new MainPage(), false);
                foreach (Page page in Navigation.NavigationStack.ToList())
                    Navigation.RemovePage(page);
                
                Status = null;
                StatusMsg = null;

            }
            else if (Status != "Failed")
            {
                // Any non-empty status other than "Failed" counts as success, for example
                // "Success".
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await DisplayAlert("Thank You", "You have successfully registered to use our new app!  Please check your email for confirmaiton and follow any additional steps as required.", "Ok");
                await Navigation.PushAsync(new MainPage(), false);
                foreach (Page page in Navigation.NavigationStack.ToList())
                    Navigation.RemovePage(page);
                // The statics are cleared after navigating, so a later registration does not see
                // this result.
                Status = null;
                StatusMsg = null;


            }
            else
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await DisplayAlert("Error", "Registration Failed! Please check your information and try your registration again.", "Ok");
                await Navigation.PushAsync(new MainPage(), false);
                foreach (Page page in Navigation.NavigationStack.ToList())
                    Navigation.RemovePage(page);
                Status = null;
                StatusMsg = null;
            }
        }

        private async void ATSCallSelection()
        {
            string Action = await SecureStorage.GetAsync("SoapAction");
            string TestOrLive = await SecureStorage.GetAsync("TestorLive");

            if(SignUpTwo.UserEmail.Contains("&"))
            {
                EmailAddress = SignUpTwo.UserEmail.Replace("&", "&amp;");
            }
            else
            {
                EmailAddress = SignUpTwo.UserEmail;
            }




            // Only the action stored by OnSubmit is handled; any other value shows a network alert
            // and returns to MainPage.
            if (Action == "registerOAUser")
            {

                /* ATS ATSID Variables */
                ATSID1 = SignUpOne.AccountNumber;
                // The order fixes the keys: account number, verification number, answer text,
                // question id, email and password become keys 1 through 6.
                ATSID2 = SignUpOne.VerificationNumber;
                ATSID3 = Secret.Text;
                ATSID4 = secretAnswerId;
                ATSID5 = EmailAddress;
                ATSID6 = SignUpTwo.UserPassword;

                // Keys 7 to 11 are sent as the literal text "None", so every key is present in the
                // body.
                ATSID7 = "None";
                ATSID8 = "None";
                ATSID9 = "None";
                ATSID10 = "None";
                ATSID11 = "None";

                // The action name and the test or live mode also travel in the body, as keys 12
                // and 13.
                ATSID12 = Action;
                ATSID13 = TestOrLive;

                await ATSConnection();
            }
            else
            {
                popupActivityView.IsVisible = false;
                activityIndicator.IsVisible = false;
                await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                await Navigation.PushAsync(new MainPage(), false);
                foreach (Page page in Navigation.NavigationStack.ToList())
                    Navigation.RemovePage(page);
            }
        }

        /// <summary>
        /// Builds the JSON by hand from the ATSID fields and posts it to the configured URL.
        /// JsonConvert.ToString adds the quotes and escapes each value, so a value such as ab"c is
        /// written as "ab\"c", and a null value is written as null. The method returns the reply
        /// text on success and null on an unhandled action or any exception.
        /// </summary>
        async Task<string> ATSConnection()
        {
            // create a JSON object with the values from the text fields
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

            // specify the URL for the service
            string Url = Helpers.VarCode.AppUrl;
            // SoapAction is read again here to choose how the reply is handled.
            string Action = await SecureStorage.GetAsync("SoapAction");

            string content = null;


            using (var httpClient = new HttpClient())
            {
                // A network failure, or a non-2xx status raised by EnsureSuccessStatusCode, ends
                // up in the catch block. That block shows the alert, resets navigation and makes
                // the method return null.
                try
                {
                    // send the POST request to the service
                    HttpResponseMessage response = await httpClient.PostAsync(Url, new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
                    // ensure that the request was successful
                    response.EnsureSuccessStatusCode();

                    // get the response content as a string
                    content = await response.Content.ReadAsStringAsync();


                    if (Action == "registerOAUser")
                    {
                        // CallregisterOAUser is async void and is not awaited, so the reply is
                        // parsed and the result shown after this method has already returned.
                        CallregisterOAUser(content);
                        httpClient.Dispose();
                    }
                    else
                    {
                        popupActivityView.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                        await Navigation.PushAsync(new MainPage(), false);
                        foreach (Page page in Navigation.NavigationStack.ToList())
                            Navigation.RemovePage(page);
                        httpClient.Dispose();
                        content = null;
                    }
                }
                catch (Exception)
                {
                    popupActivityView.IsVisible = false;
                    activityIndicator.IsVisible = false;
                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MainPage(), false);
                    foreach (Page page in Navigation.NavigationStack.ToList())
                        Navigation.RemovePage(page);
                    httpClient.Dispose();
                    content = null;
                }
            }
            // IsBusy is the Page property; it is reset on every path that reaches here.
            IsBusy = false;
            return content;
        }

        /// <summary>
        /// Reads the XML reply and stores the text of the status and statusMsg elements in
        /// SecureStorage. If an element appears more than once, the last value is kept. It then
        /// hands over to RegisterOAUserReturn, which reads those values back.
        /// </summary>
        private async void CallregisterOAUser(string content)
        {
            try
            {
                // A status stored by an earlier registration is dropped first.
                SecureStorage.Remove("Status");
                // content comes from a successful read of the response, so here it is the full
                // reply body.
                XmlReader xmlReader = XmlReader.Create(new StringReader(content));
                while (xmlReader.Read())
                {

                    // Name is the qualified name, so a prefixed element such as ns:status does not
                    // match.
                    if ((xmlReader.Name.Equals("status")) && (xmlReader.NodeType == XmlNodeType.Element))
                    {
                        // ReadString returns the element's text content and moves the reader past
                        // it.
                        await SecureStorage.SetAsync("Status", xmlReader.ReadString());
                    }
                    if ((xmlReader.Name.Equals("statusMsg")) && (xmlReader.NodeType == XmlNodeType.Element))
                    {
                        await SecureStorage.SetAsync("StatusMsg", xmlReader.ReadString());
                    }


                    if (xmlReader.EOF)
                        break;
                }
                content = null;
                // This runs only after every SetAsync in the loop has been awaited, so
                // RegisterOAUserReturn sees the stored values.
                RegisterOAUserReturn();
            }
            catch (XmlException)
            {
                // A malformed reply is recorded as "Failed", so the user sees the
                // registration-failed alert instead of an unhandled error.
                await SecureStorage.SetAsync("Status", "Failed");
                content = null;
                RegisterOAUserReturn();
            }
        }
        private async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void OnCall(object sender, EventArgs e)
        {
            // The flag is stored before the dialer opens; TryOpenAsync returns false instead of
            // throwing when no app can handle the number, and that result is ignored.
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync(Helpers.VarCode.ContactNumber);
        }
        private async void OnHome(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage(), false);
            foreach (Page page in Navigation.NavigationStack.ToList())
                Navigation.RemovePage(page);
        }


        /// <summary>
        /// The question id is the one-based picker position, so choosing the third item (index 2)
        /// sets secretAnswerId to "3".
        /// </summary>
        private void OnPickerSelectedIndexChanged(object sender, EventArgs args)
        {
            // Event handler for selection changed
            Question = Picker.Items[Picker.SelectedIndex];
            secretAnswerId = (Picker.SelectedIndex + 1).ToString();
        }
    }
}
