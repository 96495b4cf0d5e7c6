/*
 * Loads a signed-in member's data before the main screens appear, using two chains of HTTP POST
 * requests whose current step is kept in SecureStorage. First a maintenance check and then an
 * account search go to VarCode.AppUrl, with "SoapAction" naming the step. The XML accounts are
 * split into per-field lists, filtered to active ones and copied to static lists. CallWebService
 * then runs the VarCode.FireUrl chain named by "UtilityList": contact details, then URL and ID
 * settings, then messages. Each handler stores the next step name and calls the selection method
 * again, and UpdateObjectValues finally picks the notification or menu page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;
using System.Net.Http;
using System.Net.NetworkInformation;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using ObroZa.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LoadingPage1 : ContentPage
    {
        //Temp Variables, when added to master list they need to be cleared
        public string tempAccounts;
        public string Accounts;
        /// <summary>
        /// Holds the most recent accountStatus text while CallaccountSearch reads it. The kept
        /// value, or emptyField when blank, is appended to accountStatusList, which the
        /// active-account filter reads later.
        /// </summary>
        public string accountStatusItem;
        /// <summary>
        /// These single-value fields hold the text of the element CallaccountSearch has just read,
        /// before it is normalized and appended to the matching temp list. Each one is overwritten
        /// by the next element of the same name, so only the lists carry data between records.
        /// </summary>
        public string tempAccountType;
        private string tempSvcStreetName;
        private string tempSvcStreetNumber;
        private string tempSvcStreetType;
        private string tempSvcAddressUnit;
        private string tempMeterNumber;
        private string tempMapNumber;
        private string tempDisconnectFlag;
        private string tempServicetype;
        private string tempFirstName;
        private string tempLastName;
        private string tempHomeAreaCode;
        private string tempHomePhone;
        private string tempBillStreetNumber;
        private string tempBillStreetName;
        private string tempBillStreetType;
        private string tempBillCity;
        private string tempBillState;
        private string tempBillZip;

        //global variables
        public string emptyField = " ";
        /// <summary>
        /// missingField, like emptyField, is a single space. emptyField fills a field whose element
        /// was present but blank, and missingField fills one whose element was absent from an
        /// account record. Because both are " ", later checks such as meterNumberList[i] != " "
        /// treat the two cases alike.
        /// </summary>
        public string missingField = " ";

        /// <summary>
        /// FireCallSelection sets these and FireConnection reads them to build the request body.
        /// FireID1 is the step name, and FireID2 is the index, which only the Utility step sends.
        /// </summary>
        private string FireID1;
        private string FireID2;
        /// <summary>
        /// ATSCallSelection fills ATSID1 to ATSID13, and ATSConnection sends them as ATSkey1 to
        /// ATSkey13. For the three steps handled here, only ATSID1 (the member number, for
        /// accountSearch only), ATSID12 (the action name) and ATSID13 (the TestorLive value) vary;
        /// the rest are "None".
        /// </summary>
        string ATSID1;
        string ATSID2;
        string ATSID3;
        string ATSID4;
        string ATSID5;
        string ATSID6;
        string ATSID7;
        string ATSID8;
        string ATSID9;
        string ATSID10;
        string ATSID11;
        string ATSID12;
        string ATSID13;

        //LIST OF TEMP VARIABLES
        public List<string> tempaccounts = new List<string>();
        /// <summary>
        /// accountStatusList and the temp lists below belong to this page instance and hold one
        /// entry per account record in response order. Entry i of each list belongs to
        /// tempaccounts[i] once the isPrePaidYN padding has run for that record.
        /// </summary>
        public List<string> accountStatusList = new List<string>();
        private List<string> tempaccountType = new List<string>();
        private List<string> tempsvcStreetName = new List<string>();
        private List<string> tempsvcStreetNumber = new List<string>();
        private List<string> tempsvcStreetType = new List<string>();
        private List<string> tempsvcAddressUnit = new List<string>();
        private List<string> tempmeterNumber = new List<string>();
        private List<string> tempmapNumber = new List<string>();
        /// <summary>
        /// mapNumberList receives the active accounts' map numbers. Unlike the other output lists
        /// it is an instance field, so it lasts only as long as this page.
        /// </summary>
        public List<string> mapNumberList = new List<string>();
        private List<string> tempdisconnectFlag = new List<string>();
        private List<string> tempservicetype = new List<string>();
        private List<string> tempfirstName = new List<string>();
        private List<string> templastName = new List<string>();
        private List<string> temphomeAreaCode = new List<string>();
        private List<string> temphomePhone = new List<string>();
        private List<string> tempbillStreetNumber = new List<string>();
        private List<string> tempbillStreetName = new List<string>();
        private List<string> tempbillStreetType = new List<string>();
        private List<string> tempbillCity = new List<string>();
        private List<string> tempbillState = new List<string>();
        private List<string> tempbillZip = new List<string>();

        //LIST OF GLOBAL VARIABLES

        public static List<string> accounts = new List<string>();
        /// <summary>
        /// The static lists hold only active accounts and are index-aligned with accounts, so entry
        /// i in every list describes accounts[i]. Because they are static they outlive this page,
        /// and the constructor clears them so each load starts empty.
        /// </summary>
        public static List<string> accountTypeList = new List<string>();
        public static List<string> svcStreetNameList = new List<string>();
        public static List<string> svcStreetNumberList = new List<string>();
        public static List<string> svcStreetTypeList = new List<string>();
        public static List<string> svcAddressUnitList = new List<string>();
        public static List<string> meterNumberList = new List<string>();
        public static List<string> disconnectFlagList = new List<string>();
        public static List<string> servicetypeList = new List<string>();
        /// <summary>
        /// completeAddressList, completeBillAddressList and completePhoneNumberList hold strings
        /// that CallaccountSearch joins from the separate field lists.
        /// </summary>
        public static List<string> completeAddressList = new List<string>();
        public static List<string> FirstNameList = new List<string>();
        public static List<string> LastNameList = new List<string>();
        public static List<string> HomeAreaCodeList = new List<string>();
        public static List<string> HomePhoneList = new List<string>();
        public static List<string> BillStreetNumberList = new List<string>();
        public static List<string> BillStreetNameList = new List<string>();
        public static List<string> BillStreetTypeList = new List<string>();
        public static List<string> BillCityList = new List<string>();
        public static List<string> BillStateList = new List<string>();
        public static List<string> BillZipList = new List<string>();
        public static List<string> completeBillAddressList = new List<string>();
        public static List<string> completePhoneNumberList = new List<string>();

        /// <summary>
        /// OutageList holds the active accounts whose type is "Electric" and that have a meter
        /// number. OutageIndexList holds, as a string, each such account's position in accounts and
        /// in the other static lists.
        /// </summary>
        public static List<string> OutageList = new List<string>();
        public static List<string> OutageIndexList = new List<string>();

        /// <summary>
        /// dict collects every top-level property of the messages reply, keyed by property name,
        /// with the value's JSON text. Dictionary.Add throws on a key already present, so the Clear
        /// in the constructor is needed before a second load on another page instance.
        /// </summary>
        public static Dictionary<string, string> dict = new Dictionary<string, string>();


        /// <summary>
        /// Clears every shared and per-instance list before the load begins, then hands off to
        /// UpdateInfo, which starts the request chain on the main thread.
        /// </summary>
        public LoadingPage1()
        {
            InitializeComponent();
            // The outage lists are static and only ever appended to, so without this step a
            // previous load's entries would still be in them.
            OutageList.Clear();
            OutageIndexList.Clear();

            //CLEAR TEMPORARY VARIABLES

            tempaccounts.Clear();
            // accounts and the other static lists are cleared together with the per-instance
            // lists, because CallaccountSearch only appends to them and never resets them itself.
            accounts.Clear();
            accountStatusList.Clear();
            tempaccountType.Clear();
            accountTypeList.Clear();
            tempsvcStreetName.Clear();
            svcStreetNameList.Clear();
            tempsvcStreetNumber.Clear();
            svcStreetNumberList.Clear();
            tempsvcStreetType.Clear();
            svcStreetTypeList.Clear();
            tempsvcAddressUnit.Clear();
            svcAddressUnitList.Clear();
            tempmeterNumber.Clear();
            meterNumberList.Clear();
            tempmapNumber.Clear();
            mapNumberList.Clear();
            disconnectFlagList.Clear();
            tempservicetype.Clear();
            servicetypeList.Clear();
            completeAddressList.Clear();
            tempfirstName.Clear();
            FirstNameList.Clear();
            templastName.Clear();
            LastNameList.Clear();
            temphomeAreaCode.Clear();
            HomeAreaCodeList.Clear();
            temphomePhone.Clear();
            HomePhoneList.Clear();
            tempbillStreetNumber.Clear();
            BillStreetNumberList.Clear();
            tempbillStreetName.Clear();
            BillStreetNameList.Clear();
            tempbillStreetType.Clear();
            BillStreetTypeList.Clear();
            tempbillCity.Clear();
            BillCityList.Clear();
            tempbillState.Clear();
            BillStateList.Clear();
            tempbillZip.Clear();
            BillZipList.Clear();
            completeBillAddressList.Clear();
            completeAddressList.Clear();
            completePhoneNumberList.Clear();
            dict.Clear();

            //Check to see if server is under maintenance
            UpdateInfo();
 
        }

        /// <summary>
        /// Starts the AppUrl chain. Storing "isMaint" as SoapAction makes ATSCallSelection send the
        /// maintenance check, and its handler CallisMaint then moves on to accountSearch.
        /// </summary>
        private async void UpdateInfo()
        {
            // The work runs on the main thread because the later steps show alerts and push pages.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The step name is awaited into storage before ATSCallSelection runs, because that
                // method reads SoapAction back from SecureStorage rather than taking it as an
                // argument.
                await SecureStorage.SetAsync("SoapAction", ("isMaint"));
                ATSCallSelection();
            });
        }

        /// <summary>
        /// Runs after the account search and chooses between returning to sign-in and starting the
        /// FireUrl chain. It reads only the static accounts list, so an empty reply, a reply with
        /// no active account and an XML parse failure all end in the first branch.
        /// </summary>
        private async void CallWebService()
        {
            //If no accounts were found with this username and password combo, send the user back to the sign-in page
            if(accounts == null || !accounts.Any())
            {
                // Each error path in this file removes the stored RememberMe entry before MainPage
                // is shown.
                SecureStorage.Remove("RememberMe");
                // The alert is awaited, so the navigation below waits until the user dismisses it.
                await DisplayAlert("Error", "No active accounts were found!  You must have at least one active account in order to use the mobile app.", "Ok");
                await Navigation.PushAsync(new MainPage(), false);
                // The loading page is removed after MainPage is pushed, so Back does not lead to
                // it.
                Navigation.RemovePage(this);
            }
            else
            {
                // DateTime.ToBinary packs the local time and its Kind into one long, which is
                // stored as decimal text. DateTime.FromBinary turns that text, once parsed, back
                // into the same moment.
                long LastLoad = DateTime.Now.ToBinary();
                await SecureStorage.SetAsync("LastLoad", (LastLoad.ToString()));
                // accounts[0] is the first active account in the order the search reply listed
                // them.
                await SecureStorage.SetAsync("Identifier0", accounts[0]);
                // When JustMessages is 0, the utility list and settings are loaded first and that
                // step then chains on to Messaging. Otherwise the settings are skipped and only
                // messages are fetched.
                if (MainPage.JustMessages == 0)
                {
                    // The SetAsync is awaited so FireCallSelection, which reads UtilityList from
                    // storage, sees the new step name.
                    await SecureStorage.SetAsync("UtilityList", ("UtilityList"));                    
                    FireCallSelection();                    
                }
                else
                {
                    await SecureStorage.SetAsync("UtilityList", ("Messaging"));                    
                    FireCallSelection();                    
                }
            }

        }
        
        //Check outage event list for this account
        private async void GetOutageValues()
        {
            // Selecting getActiveOutageCount makes ATSCallSelection send "None" for every key
            // apart from ATSkey12, the action, and ATSkey13, the TestorLive value.
            await SecureStorage.SetAsync("SoapAction", ("getActiveOutageCount"));
            ATSCallSelection();
        }


        /// <summary>
        /// Last step of the load, which chooses the next page from opt-in values in SecureStorage.
        /// OptIn missing, empty or "false" leads to PushPage. Otherwise EnergyPushPage is shown
        /// only when EnergyOptIn is missing, empty or "false" and TopicEnergy is exactly "true".
        /// Every other combination goes to MenuPage. Example: OptIn "true", EnergyOptIn null and
        /// TopicEnergy "true" give EnergyPushPage; the same values with TopicEnergy "false" give
        /// MenuPage.
        /// </summary>
        private async void UpdateObjectValues()
        {
            string OptIn = await SecureStorage.GetAsync("OptIn");
            string EnergyOptIn = await SecureStorage.GetAsync("EnergyOptIn");
            // CallUtility writes TopicEnergy from ApiList Url10. When only messages are loaded,
            // that step does not run, so a value stored by an earlier load is used. If nothing was
            // ever stored, the value is null and the energy page is not chosen.
            string TopicEnergy = await SecureStorage.GetAsync("TopicEnergy");
            
            //if values exist in offline storage, then go to Menu, otherwise go to the push notifications page
            if (string.IsNullOrEmpty(OptIn) || OptIn == "false")
            {
                await Navigation.PushAsync(new PushPage(), false);
                Navigation.RemovePage(this);
            }
            else
            {
                if ((string.IsNullOrEmpty(EnergyOptIn) || EnergyOptIn == "false") && TopicEnergy == "true")
                {
                    await Navigation.PushAsync(new EnergyPushPage(), false);
                    Navigation.RemovePage(this);
                }
                else
                {
                    await Navigation.PushAsync(new MenuPage(), false);
                    Navigation.RemovePage(this);
                }
            }
                    
        }
        
        /// <summary>
        /// Turns the step name stored under UtilityList into FireID1 and FireID2, then awaits
        /// FireConnection. Example: with UtilityList "Utility" and TestorLive "test", FireID1 is
        /// "Utility" and FireID2 is "0"; any other TestorLive value, null included, gives "1".
        /// </summary>
        private async void FireCallSelection()
        {
            string Utility = await SecureStorage.GetAsync("UtilityList");
            string TestorLive = await SecureStorage.GetAsync("TestorLive");
            switch (Utility)
            {
                case "UtilityList":
                    FireID1 = "UtilityList";
                    FireID2 = "None";
                    await FireConnection();
                    break;
                case "Utility":
                    FireID1 = "Utility";
                    if (TestorLive == "test")
                    {
                        FireID2 = "0";
                    }
                    else
                    {
                        FireID2 = "1";
                    }
                    await FireConnection();
                    break;
                case "Messaging":
                    FireID1 = "Messaging";
                    FireID2 = "None";
                    await FireConnection();
                    break;
                default:
                    // A stored value other than the three step names, null included, ends the load
                    // and returns to MainPage.
                    SecureStorage.Remove("RememberMe");
                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MainPage(), false);
                    Navigation.RemovePage(this);
                    break;
            }

        }


        /// <summary>
        /// Posts one JSON request to VarCode.FireUrl and passes the reply text to the handler for
        /// the current step, which stores the result and starts the next step. The step is read
        /// again from UtilityList here, so that value must not change between FireCallSelection and
        /// this read.
        /// </summary>
        private async Task<string> FireConnection()
        {
            string Url = VarCode.FireUrl;
            string json1 = " ";
            string Utility = await SecureStorage.GetAsync("UtilityList");
            string Action;
            string content = null;
            Action = Utility;
            if (Action == ("UtilityList"))
            {
                // Example bodies are {"search":"UtilityList"}, {"search":"Utility","index":"1"}
                // and {"search":"Messaging"}. The step names themselves come from FireID1.
                json1 = "{\"search\":\"" + FireID1 + "\"}";
            }
            else if (Action == ("Utility"))
            {
                json1 = "{\"search\":\"" + FireID1 + "\",\"index\":\"" + FireID2 + "\"}";
            }
            else if (Action == ("Messaging"))
            {
                json1 = "{\"search\":\"" + FireID1 + "\"}";
            }

            using (var httpClient = new System.Net.Http.HttpClient())
            {

                try
                {
                    HttpResponseMessage response = await httpClient.PostAsync(Url, new StringContent(json1, Encoding.UTF8, "application/json"));
                    // EnsureSuccessStatusCode throws on a status outside the 2xx range, which
                    // sends the flow to the catch block below.
                    response.EnsureSuccessStatusCode();
                    // Utility is reused to hold the body text. The switch uses Action, which still
                    // holds the step name read before the request.
                    Utility = await response.Content.ReadAsStringAsync();
                    content = Utility;
                    // The handlers are async void and are not awaited, so this method can return
                    // before they finish. The catch below covers only the request and the reading
                    // of the body.
                    switch (Action)
                    {
                        case "UtilityList":
                            CallUtilityList(content);
                            httpClient.Dispose();
                            break;
                        case "Utility":
                            CallUtility(content);
                            httpClient.Dispose();
                            break;
                        case "Messaging":
                            CallMessages(content);
                            httpClient.Dispose();
                            break;
                        default:
                            SecureStorage.Remove("RememberMe");
                            await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                            await Navigation.PushAsync(new MainPage(), false);
                            Navigation.RemovePage(this);
                            break;
                    }
                }
                catch (Exception)
                {
                    SecureStorage.Remove("RememberMe");
                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MainPage(), false);
                    Navigation.RemovePage(this);
                    content = null;
                    httpClient.Dispose();
                }
            }
                

            // IsBusy is the page's busy flag, and it is cleared on both the success and the error
            // path.
            IsBusy = false;
            return content;
        }

        /// <summary>
        /// Reads the utility's contact entries from the reply, found under the VarCode.CoopState
        /// key and then the VarCode.CoopTitle key. It stores the five values and sets the step to
        /// Utility. If the state key is absent, parsedObject[CompanyState] is null and the next
        /// index throws; the same happens one level down for a missing title key.
        /// </summary>
        private async void CallUtilityList(string content)
        {
            string CompanyState = VarCode.CoopState;
            string CompanyTitle = VarCode.CoopTitle;
            var parsedObject = JObject.Parse(content);
            await SecureStorage.SetAsync("UtilityPhone", (string)parsedObject[CompanyState][CompanyTitle]["UtilityPhone"]);
            await SecureStorage.SetAsync("UtilityNumber", (string)parsedObject[CompanyState][CompanyTitle]["UtilityNumber"]);
            await SecureStorage.SetAsync("UtilityOptionCount", (string)parsedObject[CompanyState][CompanyTitle]["UtilityOptionCount"]);
            await SecureStorage.SetAsync("UtilityEmail", (string)parsedObject[CompanyState][CompanyTitle]["UtilityEmail"]);
            await SecureStorage.SetAsync("UtilityVersion", (string)parsedObject[CompanyState][CompanyTitle]["UtilityVersion"]);
            // Storing "Utility" before calling FireCallSelection makes the next request the
            // settings request, because FireCallSelection reads this value back from storage.
            await SecureStorage.SetAsync("UtilityList", ("Utility"));
            FireCallSelection();
            content = null;

        }

        /// <summary>
        /// Copies settings from the ApiList and ApiId objects of the reply into SecureStorage under
        /// the app's own key names, then moves to the Messaging step. Only the listed UrlN and IdN
        /// entries are read; any other entries in the reply are left unused.
        /// </summary>
        private async void CallUtility(string content)
        {
            var parsedObject = JObject.Parse(content);

            //ApiList 
            await SecureStorage.SetAsync("UserURL", (string)parsedObject["ApiList"]["Url2"]);
            await SecureStorage.SetAsync("CompanyLocation1", (string)parsedObject["ApiList"]["Url3"]);
            await SecureStorage.SetAsync("CompanyLocation2", (string)parsedObject["ApiList"]["Url4"]);
            await SecureStorage.SetAsync("EnergySubscribe", (string)parsedObject["ApiList"]["Url7"]);
            await SecureStorage.SetAsync("EnergyUser", (string)parsedObject["ApiList"]["Url8"]);
            await SecureStorage.SetAsync("EnergyCred", (string)parsedObject["ApiList"]["Url9"]);
            // The TopicEnergy value stored here is what UpdateObjectValues compares with "true"
            // when deciding on the energy notification page.
            await SecureStorage.SetAsync("TopicEnergy", (string)parsedObject["ApiList"]["Url10"]);
            await SecureStorage.SetAsync("CompanyFacebook", (string)parsedObject["ApiList"]["Url12"]);
            await SecureStorage.SetAsync("CompanyChat", (string)parsedObject["ApiList"]["Url13"]);
            await SecureStorage.SetAsync("CompanySocial", (string)parsedObject["ApiList"]["Url14"]);
            await SecureStorage.SetAsync("BeatPeak", (string)parsedObject["ApiList"]["Url15"]);
            await SecureStorage.SetAsync("EnergyUnsubscribe", (string)parsedObject["ApiList"]["Url20"]);
            await SecureStorage.SetAsync("PostData", (string)parsedObject["ApiList"]["Url22"]);
            await SecureStorage.SetAsync("Action1", (string)parsedObject["ApiList"]["Url23"]);

            //ApiId  
            await SecureStorage.SetAsync("EnablePay", (string)parsedObject["ApiId"]["Id1"]);
            await SecureStorage.SetAsync("CompanyName", (string)parsedObject["ApiId"]["Id7"]);
            await SecureStorage.SetAsync("CompanyPhone1", (string)parsedObject["ApiId"]["Id8"]);
            await SecureStorage.SetAsync("CompanyPhone2", (string)parsedObject["ApiId"]["Id9"]);
            await SecureStorage.SetAsync("EmaillAddress", (string)parsedObject["ApiId"]["Id11"]);
            await SecureStorage.SetAsync("PaymentAddress", (string)parsedObject["ApiId"]["Id12"]);
            await SecureStorage.SetAsync("PayID1", (string)parsedObject["ApiId"]["Id14"]);
            await SecureStorage.SetAsync("PayID2", (string)parsedObject["ApiId"]["Id15"]);
            await SecureStorage.SetAsync("PaymentProcessor", (string)parsedObject["ApiId"]["Id16"]);
            await SecureStorage.SetAsync("Fee", (string)parsedObject["ApiId"]["Id17"]);
            await SecureStorage.SetAsync("ProductID", (string)parsedObject["ApiId"]["Id18"]);
            await SecureStorage.SetAsync("MerchantID", (string)parsedObject["ApiId"]["Id19"]);
            await SecureStorage.SetAsync("ApplicationID", (string)parsedObject["ApiId"]["Id20"]);

            // Making the call to get the firebase messages
            await SecureStorage.SetAsync("UtilityList", ("Messaging"));
            FireCallSelection();
            content = null;
        }

        /// <summary>
        /// Final request handler. It adds the reply's top-level properties to dict and then hands
        /// over to UpdateObjectValues. An empty or null reply skips parsing and goes straight to
        /// page selection. A reply that is not a JSON object makes JObject.Parse throw before
        /// UpdateObjectValues is reached.
        /// </summary>
        private async void CallMessages(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                content = null;
                UpdateObjectValues();
            }
            else
            {
            

                var messages = JObject.Parse(content);
                  if (messages.Count > 0)
                  {
                      // iterate through each element in the object
                      foreach (var prop in messages)
                      {
                          // prop.Value.ToString() gives the value's text for a plain value and its
                          // JSON text for an object or array. For example, {"m1":"Hello"} adds the
                          // key "m1" with the value "Hello".
                          dict.Add(prop.Key, prop.Value.ToString());
                      }

                  }

                content = null;
                UpdateObjectValues();
            }
        }


        //This method fires off the webservice call, based whichever number is currently stored in Soap Action.  That way only one method has to be called
        private async void ATSCallSelection()
        {


            // Reads the member number, the step stored under SoapAction and TestorLive, fills the
            // ATSID fields for that step and awaits ATSConnection. The three steps differ only in
            // ATSID1, which is the member number for accountSearch and "None" for the other two;
            // in every case ATSID12 repeats the step name.
            string MemberActNumber = await SecureStorage.GetAsync("MemberNumber");
            string Action = await SecureStorage.GetAsync("SoapAction");
            string TestorLive = await SecureStorage.GetAsync("TestorLive");

            switch (Action)
            {
                case "accountSearch":
                    ATSID1 = MemberActNumber;
                    ATSID2 = "None";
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
                    break;
                case "isMaint":
                    ATSID1 = "None";
                    ATSID2 = "None";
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
                    break;
                case "getActiveOutageCount":
                    ATSID1 = "None";
                    ATSID2 = "None";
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
                    break;
                default:
                    SecureStorage.Remove("RememberMe");
                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MainPage(), false);
                    // ToList copies the navigation stack so pages can be removed while the loop
                    // runs over the copy.
                    foreach (Page page in Navigation.NavigationStack.ToList())
                    {
                        Navigation.RemovePage(page);
                    }
                    break;
            }
        }

        //Post json data using HttpClient and then upload the returned xml or json to the action method for that call.
        private async Task<string> ATSConnection()
        {
            // Builds the body by string concatenation. Example for the maintenance check with
            // TestorLive "live": {"ATSkey1":"None", …
            // ,"ATSkey11":"None","ATSkey12":"isMaint","ATSkey13":"live"}. A null field is
            // concatenated as empty text, so a missing MemberNumber gives "ATSkey1":"".
            var json = "{\"ATSkey1\":\"" + ATSID1 + "\",\"ATSkey2\":\"" + ATSID2 + "\",\"ATSkey3\":\"" + ATSID3 + "\",\"ATSkey4\":\"" + ATSID4 + "\",\"ATSkey5\":\"" + ATSID5 + "\",\"ATSkey6\":\"" + ATSID6 + "\",\"ATSkey7\":\"" + ATSID7 + "\",\"ATSkey8\":\"" + ATSID8 + "\",\"ATSkey9\":\"" + ATSID9 + "\",\"ATSkey10\":\"" + ATSID10 + "\",\"ATSkey11\":\"" + ATSID11 + "\",\"ATSkey12\":\"" + ATSID12 + "\",\"ATSkey13\":\"" + ATSID13 + "\"}";
            string Url = VarCode.AppUrl;
            // SoapAction is read again to choose the handler, so it must still hold the value
            // ATSCallSelection used to fill the fields.
            string Action = await SecureStorage.GetAsync("SoapAction");
            string content = null;

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await httpClient.PostAsync(Url, new StringContent(json, Encoding.UTF8, "application/json"));
                    response.EnsureSuccessStatusCode();
                    content = await response.Content.ReadAsStringAsync();
                    // CallaccountSearch and CallisMaint are async void and are not awaited, so
                    // this method can finish while they run. Each of them starts the next step
                    // itself.
                    switch (Action)
                    {
                        case "accountSearch":
                            CallaccountSearch(content);
                            httpClient.Dispose();
                            break;
                        case "isMaint":
                            CallisMaint(content);
                            httpClient.Dispose();
                            break;
                        case "getActiveOutageCount":
                            httpClient.Dispose();
                            break;
                        default:
                            SecureStorage.Remove("RememberMe");
                            await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                            await Navigation.PushAsync(new MainPage(), false);
                            foreach (Page page in Navigation.NavigationStack.ToList())
                            {
                                Navigation.RemovePage(page);
                            }
                            httpClient.Dispose();
                            content = null;
                            break;
                    }
                }
                catch (Exception)
                {
                    // A failed request or a status outside 2xx ends the load here, with the same
                    // alert and return to MainPage as the default branch.
                    SecureStorage.Remove("RememberMe");
                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MainPage(), false);
                    foreach (Page page in Navigation.NavigationStack.ToList())
                    {
                        Navigation.RemovePage(page);
                    }
                    content = null;
                    httpClient.Dispose();
                }
            }

            IsBusy = false;
            return content;
        }

        //Check whether the server is under maintenance, and if not, search for the member's accounts
        private async void CallisMaint(string content)
        {
            // The chain continues only when the reply's first isMaint element holds exactly
            // "FALSE". Example: "FALSE" moves on to accountSearch, while "TRUE", "false" or no
            // such element at all shows the maintenance message and opens SysMaintenance.
            try
            {
                // The reader stops at the first isMaint element; any later ones are ignored. A
                // value stored by an earlier run is dropped first.
                SecureStorage.Remove("isMaint");
                XmlReader xreader = XmlReader.Create(new StringReader(content));

                while (xreader.Read())
                {
                    // Element names are compared case-sensitively. ReadString returns the
                    // element's text, and the loop breaks right after, so no later node is read.
                    if (xreader.Name.Equals("isMaint") && xreader.NodeType == XmlNodeType.Element)
                    {
                        await SecureStorage.SetAsync("isMaint", (xreader.ReadString()));
                        break;
                    }
                    else if (xreader.EOF == true)
                    {
                        break;
                    }

                }
                // The value is read back from storage rather than from the reader. If the response
                // had no isMaint element, it is missing and counts as maintenance.
                string maintCheck = await SecureStorage.GetAsync("isMaint");
                if (string.IsNullOrEmpty(maintCheck) || maintCheck != "FALSE")
                {
                    content = null;
                    await DisplayAlert("Error", "Our servers are currently under maintenance!  Please try logging into the app again in a few minutes.", "Ok");
                    await Navigation.PushAsync(new SysMaintenance(), false);
                    foreach (Page page in Navigation.NavigationStack.ToList())
                    {
                        Navigation.RemovePage(page);
                    }
                }
                else
                {
                    content = null;
                    // Storing accountSearch before calling ATSCallSelection makes the next request
                    // the account search for the stored member number.
                    await SecureStorage.SetAsync("SoapAction", ("accountSearch"));
                    ATSCallSelection();
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML is handled the same way as a reply that reports maintenance.
                content = null;
                await DisplayAlert("Error", "Our servers are currently under maintenance!  Please try logging into the app again in a few minutes.", "Ok");
                await Navigation.PushAsync(new SysMaintenance(), false);
                foreach (Page page in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(page);
                }
            }


        }


        /// <summary>
        /// Parses the account search XML into the per-instance lists, one entry per account record
        /// in response order. It then keeps the active accounts in the static lists, marks electric
        /// accounts for outage checks and calls CallWebService, which either starts the FireUrl
        /// chain or reports that no active account was found. Every branch, the XML error branch
        /// included, ends in CallWebService.
        /// </summary>
        private async void CallaccountSearch(string content)
        {
            try
            {
                XmlReader xreader = XmlReader.Create(new StringReader(content));
                // ReadElementContentAsString already leaves the reader on the node after the
                // element, so no extra Read follows it. An extra Read there would skip an element
                // that comes straight after.
                while (!xreader.EOF)
                {
                    if (xreader.NodeType == XmlNodeType.Element)
                    {
                        switch (xreader.Name)
                        {
                            case ("accountNumber"):
                                // accountNumber starts a record: tempaccounts grows by one here,
                                // and the isPrePaidYN padding measures every other list against
                                // its count.
                                tempAccounts = xreader.ReadElementContentAsString();
                                tempaccounts.Add(tempAccounts);
                                break;
                            case ("firstName"):
                                tempFirstName = xreader.ReadElementContentAsString();
                                if (tempFirstName == "" || tempFirstName == null)
                                {
                                    // A blank value is stored as emptyField (" ") rather than "", so
                                    // later string joins and the outage check see a single space
                                    // for a missing field.
                                    tempfirstName.Add(emptyField);
                                }
                                else
                                {
                                    // An & in the text becomes a space, so "A&B" is kept as "A B".
                                    // Only firstName, lastName, billStreetName, billStreetType and
                                    // svcStreetName get this replacement.
                                    if (tempFirstName.Contains("&"))
                                    {
                                        string theData = tempFirstName.Replace("&", " ");
                                        tempfirstName.Add(theData);
                                    }
                                    else
                                    {
                                        tempfirstName.Add(tempFirstName);
                                    }
                                }
                                break;
                            case ("lastName"):
                                tempLastName = xreader.ReadElementContentAsString();
                                if (tempLastName == "" || tempLastName == null)
                                {
                                    templastName.Add(emptyField);
                                }
                                else
                                {
                                    if (tempLastName.Contains("&"))
                                    {
                                        string theData = tempLastName.Replace("&", " ");
                                        templastName.Add(theData);
                                    }
                                    else
                                    {
                                        templastName.Add(tempLastName);
                                    }
                                }
                                break;
                            case ("accountType"):
                                tempAccountType = xreader.ReadElementContentAsString();
                                if (tempAccountType == "" || tempAccountType == null)
                                {
                                    tempaccountType.Add(emptyField);
                                }
                                else
                                {
                                    tempaccountType.Add(tempAccountType);
                                }
                                break;
                            case ("accountStatus"):
                                // The status text is kept exactly as sent, because the active
                                // filter below compares it exactly, case and spaces included.
                                accountStatusItem = xreader.ReadElementContentAsString();
                                if (accountStatusItem == "" || accountStatusItem == null)
                                {
                                    accountStatusList.Add(emptyField);
                                }
                                else
                                {
                                    accountStatusList.Add(accountStatusItem);
                                }
                                break;
                            case ("homeAreaCode"):
                                tempHomeAreaCode = xreader.ReadElementContentAsString();
                                if (tempHomeAreaCode == "" || tempHomeAreaCode == null)
                                {
                                    temphomeAreaCode.Add(emptyField);
                                }
                                else
                                {
                                    temphomeAreaCode.Add(tempHomeAreaCode);
                                }
                                break;
                            case ("homePhone"):
                                tempHomePhone = xreader.ReadElementContentAsString();
                                if (tempHomePhone == "" || tempHomePhone == null)
                                {
                                    temphomePhone.Add(emptyField);
                                }
                                else
                                {
                                    temphomePhone.Add(tempHomePhone);
                                }
                                break;
                            case ("billStreetNumber"):
                                tempBillStreetNumber = xreader.ReadElementContentAsString();
                                if (tempBillStreetNumber == "" || tempBillStreetNumber == null)
                                {
                                    tempbillStreetNumber.Add(emptyField);
                                }
                                else
                                {
                                    tempbillStreetNumber.Add(tempBillStreetNumber);
                                }
                                break;
                            case ("billStreetName"):
                                tempBillStreetName = xreader.ReadElementContentAsString();
                                if (tempBillStreetName == "" || tempBillStreetName == null)
                                {
                                    tempbillStreetName.Add(emptyField);
                                }
                                else
                                {
                                    if (tempBillStreetName.Contains("&"))
                                    {
                                        string theData = tempBillStreetName.Replace("&", " ");
                                        tempbillStreetName.Add(theData);
                                    }
                                    else
                                    {
                                        tempbillStreetName.Add(tempBillStreetName);
                                    }
                                }
                                break;
                            case ("billStreetType"):
                                tempBillStreetType = xreader.ReadElementContentAsString();
                                if (tempBillStreetType == "" || tempBillStreetType == null)
                                {
                                    tempbillStreetType.Add(emptyField);
                                }
                                else
                                {
                                    if (tempBillStreetType.Contains("&"))
                                    {
                                        string theData = tempBillStreetType.Replace("&", " ");
                                        tempbillStreetType.Add(theData);
                                    }
                                    else
                                    {
                                        tempbillStreetType.Add(tempBillStreetType);
                                    }
                                }
                                break;
                        case ("billCity"):
                            tempBillCity = xreader.ReadElementContentAsString();
                            if (tempBillCity == "" || tempBillCity == null)
                            {
                                tempbillCity.Add(emptyField);
                            }
                            else
                            {
                                tempbillCity.Add(tempBillCity);
                            }
                            break;
                            case ("billState"):
                                tempBillState = xreader.ReadElementContentAsString();
                                if (tempBillState == "" || tempBillState == null)
                                {
                                    tempbillState.Add(emptyField);
                                }
                                else
                                {
                                    tempbillState.Add(tempBillState);
                                }
                                break;
                            case ("billZip"):
                                tempBillZip = xreader.ReadElementContentAsString();
                                if (tempBillZip == "" || tempBillZip == null)
                                {
                                    tempbillZip.Add(emptyField);
                                }
                                else
                                {
                                    tempbillZip.Add(tempBillZip);
                                }
                                break;
                            case ("svcStreetNumber"):
                                tempSvcStreetNumber = xreader.ReadElementContentAsString();
                                if (tempSvcStreetNumber == "" || tempSvcStreetNumber == null)
                                {
                                    tempsvcStreetNumber.Add(emptyField);
                                }
                                else
                                {
                                    tempsvcStreetNumber.Add(tempSvcStreetNumber);
                                }
                                break;
                            case ("svcStreetName"):
                                tempSvcStreetName = xreader.ReadElementContentAsString();
                                if (tempSvcStreetName == "" || tempSvcStreetName == null)
                                {
                                    tempsvcStreetName.Add(emptyField);
                                }
                                else
                                {
                                    if (tempSvcStreetName.Contains("&"))
                                    {
                                        string theData = tempSvcStreetName.Replace("&", " ");
                                        tempsvcStreetName.Add(theData);
                                    }
                                    else
                                    {
                                        tempsvcStreetName.Add(tempSvcStreetName);
                                    }
                                }
                                break;
                            case ("svcStreetType"):
                                tempSvcStreetType = xreader.ReadElementContentAsString();
                                if (tempSvcStreetType == "" || tempSvcStreetType == null)
                                {
                                    tempsvcStreetType.Add(emptyField);
                                }
                                else
                                {
                                    tempsvcStreetType.Add(tempSvcStreetType);
                                }
                                break;
                            case ("svcAddressUnit"):
                                tempSvcAddressUnit = xreader.ReadElementContentAsString();
                                if (tempSvcAddressUnit == "" || tempSvcAddressUnit == null)
                                {
                                    tempsvcAddressUnit.Add(emptyField);
                                }
                                else
                                {
                                    tempsvcAddressUnit.Add(tempSvcAddressUnit);
                                }
                                break;
                            case ("meterNumber"):
                                tempMeterNumber = xreader.ReadElementContentAsString();
                                if (tempMeterNumber == "" || tempMeterNumber == null)
                                {
                                    tempmeterNumber.Add(emptyField);
                                }
                                else
                                {
                                    tempmeterNumber.Add(tempMeterNumber);
                                }
                                break;
                            // The XML element is mapNo, and its value goes to tempmapNumber and
                            // later to mapNumberList.
                            case ("mapNo"):
                                tempMapNumber = xreader.ReadElementContentAsString();
                                if (tempMapNumber == "" || tempMapNumber == null)
                                {
                                    tempmapNumber.Add(emptyField);
                                }
                                else
                                {
                                    tempmapNumber.Add(tempMapNumber);
                                }
                                break;
                            case ("disconnectFlag"):
                                tempDisconnectFlag = xreader.ReadElementContentAsString();
                                if (tempDisconnectFlag == "" || tempDisconnectFlag == null)
                                {
                                    tempdisconnectFlag.Add(emptyField);
                                }
                                else
                                {
                                    tempdisconnectFlag.Add(tempDisconnectFlag);
                                }
                                break;
                            case ("servicetype"):
                                tempServicetype = xreader.ReadElementContentAsString();
                                if (tempServicetype == "" || tempServicetype == null)
                                {
                                    tempservicetype.Add(emptyField);
                                }
                                else
                                {
                                    tempservicetype.Add(tempServicetype);
                                }
                                break;
                            case ("isPrePaidYN"):
                                // "isPrePaidYN" is treated as the end of one account record. Any
                                // list still shorter than tempaccounts gets missingField appended, so
                                // every list reaches the same count before the next account
                                // begins. For example, if the second account has no homePhone
                                // element, temphomePhone holds 1 entry while tempaccounts holds 2,
                                // so one " " is added for it. If a new field list is added, it
                                // needs the same padding step here.
                                if (tempfirstName.Count < tempaccounts.Count)
                                {
                                    tempfirstName.Add(missingField);
                                }
                                if (templastName.Count < tempaccounts.Count)
                                {
                                    templastName.Add(missingField);
                                }
                                if (tempaccountType.Count < tempaccounts.Count)
                                {
                                    tempaccountType.Add(missingField);
                                }
                                if (accountStatusList.Count < tempaccounts.Count)
                                {
                                    accountStatusList.Add(missingField);
                                }
                                if (temphomeAreaCode.Count < tempaccounts.Count)
                                {
                                    temphomeAreaCode.Add(missingField);
                                }
                                if (temphomePhone.Count < tempaccounts.Count)
                                {
                                    temphomePhone.Add(missingField);
                                }
                                if (tempbillStreetNumber.Count < tempaccounts.Count)
                                {
                                    tempbillStreetNumber.Add(missingField);
                                }
                                if (tempbillStreetName.Count < tempaccounts.Count)
                                {
                                    tempbillStreetName.Add(missingField);
                                }
                                if (tempbillStreetType.Count < tempaccounts.Count)
                                {
                                    tempbillStreetType.Add(missingField);
                                }
                                if (tempbillCity.Count < tempaccounts.Count)
                                {
                                    tempbillCity.Add(missingField);
                                }
                                if (tempbillState.Count < tempaccounts.Count)
                                {
                                    tempbillState.Add(missingField);
                                }
                                if (tempbillZip.Count < tempaccounts.Count)
                                {
                                    tempbillZip.Add(missingField);
                                }
                                if (tempsvcStreetNumber.Count < tempaccounts.Count)
                                {
                                    tempsvcStreetNumber.Add(missingField);
                                }
                                if (tempsvcStreetName.Count < tempaccounts.Count)
                                {
                                    tempsvcStreetName.Add(missingField);
                                }
                                if (tempsvcStreetType.Count < tempaccounts.Count)
                                {
                                    tempsvcStreetType.Add(missingField);
                                }
                                if (tempsvcAddressUnit.Count < tempaccounts.Count)
                                {
                                    tempsvcAddressUnit.Add(missingField);
                                }
                                if (tempmeterNumber.Count < tempaccounts.Count)
                                {
                                    tempmeterNumber.Add(missingField);
                                }
                                if (tempmapNumber.Count < tempaccounts.Count)
                                {
                                    tempmapNumber.Add(missingField);
                                }
                                if (tempdisconnectFlag.Count < tempaccounts.Count)
                                {
                                    tempdisconnectFlag.Add(missingField);
                                }
                                if (tempservicetype.Count < tempaccounts.Count)
                                {
                                    tempservicetype.Add(missingField);
                                }
                                // This case reads no content, so the reader must be advanced
                                // explicitly. Otherwise the loop would see the same element again
                                // and never reach EOF.
                                xreader.Read();
                                break;
                            default:
                                // Elements that are not listed are skipped one node at a time. The
                                // cases above advance through ReadElementContentAsString instead,
                                // which consumes the element, an empty one such as <homePhone/> too.
                                xreader.Read();
                                break;
                        }
                    }
                    else
                    {
                        // Nodes that are not elements, such as whitespace, text and end tags, are
                        // stepped over one at a time.
                        xreader.Read();
                    }
                }

                //CHECK TO SEE IF THE ACCOUNTS COMING BACK FROM ATSConnection are null, and if so run CallWebService()
                if (tempaccounts == null || !tempaccounts.Any())
                {
                    content = null;
                    // With no accountNumber element in the reply, nothing is added to accounts, so
                    // CallWebService finds it as the constructor left it and returns the user to
                    // MainPage.
                    CallWebService();
                }
                else
                {
                // The loop indexes every temp list with i, so each list must hold at least
                // tempaccounts.Count entries. The isPrePaidYN padding provides that when each
                // record ends with that element. Example: tempaccounts [A, B, C] with statuses
                // [Active, Closed, Active Not Billed] gives accounts [A, C].
                for (int i = 0; i <= tempaccounts.Count - 1; i++)
                {
                    //Only add the accounts to the Accounts list that are Active
                    if ((accountStatusList[i] == "Active" || accountStatusList[i] == "Active Not Billed" || accountStatusList[i] == "Active Not Final"))
                    {
                        accounts.Add(tempaccounts[i]);
                        FirstNameList.Add(tempfirstName[i]);
                        LastNameList.Add(templastName[i]);
                        HomeAreaCodeList.Add(temphomeAreaCode[i]);
                        HomePhoneList.Add(temphomePhone[i]);
                        BillStreetNumberList.Add(tempbillStreetNumber[i]);
                        BillStreetNameList.Add(tempbillStreetName[i]);
                        BillStreetTypeList.Add(tempbillStreetType[i]);
                        BillCityList.Add(tempbillCity[i]);
                        BillStateList.Add(tempbillState[i]);
                        BillZipList.Add(tempbillZip[i]);
                        accountTypeList.Add(tempaccountType[i]);
                        svcStreetNameList.Add(tempsvcStreetName[i]);
                        svcStreetNumberList.Add(tempsvcStreetNumber[i]);
                        svcStreetTypeList.Add(tempsvcStreetType[i]);
                        svcAddressUnitList.Add(tempsvcAddressUnit[i]);
                        meterNumberList.Add(tempmeterNumber[i]);
                        mapNumberList.Add(tempmapNumber[i]);
                        disconnectFlagList.Add(tempdisconnectFlag[i]);
                        servicetypeList.Add(tempservicetype[i]);
                        // Example: number "n", name "x", type "t" and a blank unit give "n x t"
                        // followed by two spaces, because the blank unit is stored as " " and a
                        // separator is added before it.
                        completeAddressList.Add(tempsvcStreetNumber[i] + " " + tempsvcStreetName[i] + " " + tempsvcStreetType[i] + " " + tempsvcAddressUnit[i]);
                        // The billing address joins only the number, name and type; city, state
                        // and zip stay in their own lists.
                        completeBillAddressList.Add(tempbillStreetNumber[i] + " " + tempbillStreetName[i] + " " + tempbillStreetType[i]);
                        // Example: area code "123" and phone "4567890" give "(123) 4567890". When
                        // both parts are missing, each is stored as " ", so the result is "( )"
                        // followed by two spaces.
                        completePhoneNumberList.Add("(" + temphomeAreaCode[i] + ") " + temphomePhone[i]);
                    }
                }

                // This loop runs over the filtered lists, so i is a position in accounts, not in
                // the reply. Example: with accounts [A, C], where only C is Electric and has a
                // meter number, OutageList gets C and OutageIndexList gets "1".
                for (int i = 0; i <= accounts.Count-1; i++)
                {
                    //Check to see if there is an electric meter number
                    if (meterNumberList[i] != " " && accountTypeList[i] == "Electric")
                    {

                        OutageList.Add(accounts[i]);
                        OutageIndexList.Add(i.ToString());

                    }
                }
                    //CLEAR TEMPORARY VARIABLES
                    tempaccounts.Clear();
                // The temp lists are emptied once their values have been copied; accountStatusList
                // is not cleared here.
                tempaccountType.Clear();
                tempsvcStreetName.Clear();
                tempsvcStreetNumber.Clear();
                tempsvcStreetType.Clear();
                tempsvcAddressUnit.Clear();
                tempmeterNumber.Clear();
                tempmapNumber.Clear();
                tempdisconnectFlag.Clear();
                tempservicetype.Clear();
                tempfirstName.Clear();
                templastName.Clear();
                temphomeAreaCode.Clear();
                temphomePhone.Clear();
                tempbillStreetNumber.Clear();
                tempbillStreetName.Clear();
                tempbillStreetType.Clear();
                tempbillCity.Clear();
                tempbillState.Clear();
                tempbillZip.Clear();
                    content = null;
                    // CallWebService now sees the filtered static accounts list and either
                    // continues to the FireUrl chain or returns to sign-in.
                    CallWebService();
                }
            }
            catch (XmlException)
            {
                // A malformed reply stops parsing early. Nothing has been copied to accounts in
                // this call, so CallWebService goes by what accounts held before, which the
                // constructor leaves empty.
                content = null;
                CallWebService();
            }

        }

        //Convert account date formats to MM/DD/YYYY
        private string dateFormatter(string inputString)
        {
            // Takes characters 0–3 as the year, 5–6 as the month and 8–9 as the day, so
            // "yyyy-mm-dd" becomes "mm/dd/yyyy". Characters 4 and 7 are never checked, and any
            // text after position 9 is dropped. An input shorter than 10 characters makes
            // Substring throw ArgumentOutOfRangeException, and a null input throws
            // NullReferenceException.
            string year = inputString.Substring(0, 4);
            string month = inputString.Substring(5, 2);
            string day = inputString.Substring(8, 2);

            return month + "/" + day + "/" + year;
        }
    }

}
