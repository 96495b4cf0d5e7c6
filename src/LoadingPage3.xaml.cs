/*
 * Runs a two-step web exchange when the page opens: a maintenance query first and, only when the
 * service answers FALSE, an account-details query whose XML reply is parsed into public static
 * fields before moving on to PayNow0. The current step is kept in SecureStorage under SoapAction.
 * ATSCallSelection reads it to fill the thirteen ATSID fields, and ATSConnection reads it again to
 * choose which parser gets the reply. CallisMaint calls MaintReturn to switch to the second step,
 * and CallaccountDetails ends in UpdateObjectValues. Each failure path shows an alert, pushes
 * MenuPage, then removes each page in a snapshot of the navigation stack.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Forms = Xamarin.Forms;
using Xamarin.Essentials;

namespace ObroZa
{
    public partial class LoadingPage3 : Forms.ContentPage
    {
        public static string statuscode = "";

        //define the static variables for all of the values in the response that is going to be received from the web request. 
        public static string Balance, DueDate, PaymentDate, LastPayment, CODate;
        /// <summary>
        /// These public static fields keep the last parsed account values after this page is
        /// removed. CallaccountDetails nulls them at the start of each parse, so they only hold
        /// values from the latest accountDetails reply.
        /// </summary>
        public static string PrepaidBalance, PastDueAmount, TotalAmount, IsPrepaid;
        public static string disconnectFlag;
        public static string disconnectFlagYN;
        public static string sessionGuid;
        public static string delinquentFlag;
        public StringBuilder sb;
        public static string callId;
        public static decimal PastDueValue;
        public static decimal BalanceValue;
        public static string timeExtensionEligibleYN;
        public static string AllowIVRCutoffPayment;
        public static string cutoffListYN;
        /// <summary>
        /// cutOffAmountDEC, reconnectFeeDEC, reconnectTotalFeeDEC and minPrepayPaymentAmountDEC
        /// hold the raw element text without any number parsing. prepaidBalanceDEC holds the same
        /// two-decimal text as PrepaidBalance.
        /// </summary>
        public static string reconnectTotalFeeDEC, reconnectFeeDEC, isPrepaidYN, prepaidBalanceDEC, cutOffAmountDEC, LastFourOfssn, echecksYN, minPrepayPaymentAmountDEC;
        /// <summary>
        /// Instance fields that ATSCallSelection sets and ATSConnection copies into the request
        /// body in order, so they must be set before each ATSConnection call. ATSID12 carries the
        /// SoapAction step and ATSID13 the TestorLive setting.
        /// </summary>
        string ATSID1, ATSID2, ATSID3, ATSID4, ATSID5, ATSID6, ATSID7, ATSID8, ATSID9, ATSID10, ATSID11, ATSID12, ATSID13;
        public string temp1 = " ";
        public string temp2 = " ";
        // The service sends US amounts such as "$1,234.50", whatever the phone's own culture.
        static readonly CultureInfo usAmounts = new CultureInfo("en-US");
        /// <summary>
        /// The constructor only starts the exchange. The requests, parsing and navigation all
        /// happen later in the queued main-thread callback.
        /// </summary>
        public LoadingPage3()
        {
            InitializeComponent();

            //the maintenance check runs first on the main thread; once it passes, the account details web service is called.
            Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // ATSCallSelection reads SoapAction back from storage, so this write must finish
                // first. Awaiting it here keeps that order.
                await SecureStorage.SetAsync("SoapAction", "isMaint");
                ATSCallSelection();
            });
        }

        /// <summary>
        /// Reached only from CallisMaint after the reply's isMaint text is exactly FALSE. It
        /// switches the stored step to accountDetails and goes through ATSCallSelection again, so
        /// the second request is sent from the same page instance.
        /// </summary>
        async void MaintReturn()
        {
            // ATSConnection reads SoapAction again after posting, so this value also chooses
            // CallaccountDetails as the parser for the next reply.
            await SecureStorage.SetAsync("SoapAction", "accountDetails");
            ATSCallSelection();
        }

        /// <summary>
        /// this function sends the user to the set up payment page after the web service call is completed
        /// </summary>
        async void UpdateObjectValues()
        {
            // An empty total means neither pastDueAmount nor a prepaid balance has set it in this
            // load, and it is treated as a failed request.
            if (String.IsNullOrEmpty(TotalAmount))
            {
                await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                await Navigation.PushAsync(new MenuPage(), false);
                // ToList takes a copy of the stack before any RemovePage call, so the loop walks a
                // fixed sequence while pages are being removed.
                foreach (var p in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(p);
                }
                return;
            }
            // The new page is pushed before this one is removed, so the stack is never empty, and
            // going back from PayNow0 skips this loading page.
            await Navigation.PushAsync(new PayNow0(), false);
            Navigation.RemovePage(this);
        }

        async void ATSCallSelection()
        {
            // A missing key gives null here. switch on a null string matches no case and falls to
            // default, which shows the error alert.
            string Action = await SecureStorage.GetAsync("SoapAction");
            string TestorLive = await SecureStorage.GetAsync("TestorLive");
            //retrieves the account chosen on PayAccounts
            var account = await SecureStorage.GetAsync("Identifier0");

            switch (Action)
            {
                case "accountDetails":
                    ATSID1 = account;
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
                    // Both branches send the step name in the twelfth slot and the test-or-live
                    // value in the thirteenth. The remaining slots differ only in ATSID1, which is
                    // the account for accountDetails and "None" for isMaint.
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
                default:
                    {
                        await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                        await Navigation.PushAsync(new MenuPage(), false);
                        foreach (var p in Navigation.NavigationStack.ToList())
                        {
                            Navigation.RemovePage(p);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Posts the ATSID values as JSON and hands the reply text to the parser for the current
        /// step. It returns the text, or null after any failure. The parsers are async void, so
        /// this method continues and returns while they may still be awaiting storage, alerts or
        /// navigation.
        /// </summary>
        async Task<string> ATSConnection()
        {
            //Create the JSON object to call the web service
            var Parameters = new string[13];
            Parameters[0] = ATSID1;
            Parameters[1] = ATSID2;
            Parameters[2] = ATSID3;
            Parameters[3] = ATSID4;
            Parameters[4] = ATSID5;
            Parameters[5] = ATSID6;
            Parameters[6] = ATSID7;
            Parameters[7] = ATSID8;
            Parameters[8] = ATSID9;
            Parameters[9] = ATSID10;
            Parameters[10] = ATSID11;
            Parameters[11] = ATSID12;
            Parameters[12] = ATSID13; //This value dictates whether or not the app is pointed to the test or live site
            // Built by plain concatenation: ATSkey1 to ATSkey13 take Parameters[0] to
            // Parameters[12]. For the maintenance step the body is eleven "None" values followed
            // by "isMaint" and the TestorLive value. A null value adds nothing, which leaves an
            // empty JSON string.
            string json = "{\"ATSkey1\":\"" + Parameters[0] +
                "\",\"ATSkey2\":\"" + Parameters[1] +
                "\",\"ATSkey3\":\"" + Parameters[2] +
                "\",\"ATSkey4\":\"" + Parameters[3] +
                "\",\"ATSkey5\":\"" + Parameters[4] +
                "\",\"ATSkey6\":\"" + Parameters[5] +
                "\",\"ATSkey7\":\"" + Parameters[6] +
                "\",\"ATSkey8\":\"" + Parameters[7] +
                "\",\"ATSkey9\":\"" + Parameters[8] +
                "\",\"ATSkey10\":\"" + Parameters[9] +
                "\",\"ATSkey11\":\"" + Parameters[10] +
                "\",\"ATSkey12\":\"" + Parameters[11] +
                "\",\"ATSkey13\":\"" + Parameters[12] + "\"}";
            var Url = ObroZa.Helpers.VarCode.AppUrl;
            // The step is read from storage again rather than reused from ATSCallSelection. It
            // must not change between the two reads, or the reply goes to the wrong parser.
            string Action = await SecureStorage.GetAsync("SoapAction");
            //variable that will eventually hold the web service response string
            string content = null;

            //post the request, create a new response object to recieve the web request, 
            //and get the content from that response and set it to the variable bellow.
            using (var httpClient = new HttpClient())
            {
                try
                {
                    var response = await httpClient.PostAsync(Url, new StringContent(json, Encoding.UTF8, "application/json"));
                    // A non-success status throws HttpRequestException here. The catch below turns
                    // it into the same alert and MenuPage reset as a network failure.
                    response.EnsureSuccessStatusCode();
                    content = await response.Content.ReadAsStringAsync();
                    // Only the two known steps have parsers. Any other stored value is treated
                    // like a failed request even though the post succeeded.
                    switch (Action)
                    {
                        case "accountDetails":
                            CallaccountDetails(content);
                            httpClient.Dispose();
                            break;
                        case "isMaint":
                            CallisMaint(content);
                            httpClient.Dispose();
                            break;
                        default:
                            {
                                await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                                await Navigation.PushAsync(new MenuPage(), false);
                                foreach (var p in Navigation.NavigationStack.ToList())
                                {
                                    Navigation.RemovePage(p);
                                }
                                httpClient.Dispose();
                                content = null;
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                    //Exception Messaging
                    await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                    await Navigation.PushAsync(new MenuPage(), false);
                    foreach (var p in Navigation.NavigationStack.ToList())
                    {
                        Navigation.RemovePage(p);
                    }
                    httpClient.Dispose();
                    content = null;

                }
            }
            // Reached on both success and failure, after the dispatch or error handling above.
            IsBusy = false;
            return content;
        }


        /// <summary>
        /// Reads the maintenance flag from the reply and only continues to the account-details step
        /// when that flag is the exact text FALSE. Any other text, including "false" or "TRUE", an
        /// empty value, a missing element or malformed XML, shows the maintenance message and
        /// resets to MenuPage.
        /// </summary>
        private async void CallisMaint(string content)
        {
            try
            {
                // ReadString consumes the element's text and leaves the reader on the end tag, so
                // the next Read moves on to the following node. A value stored by an earlier run
                // is dropped first.
                SecureStorage.Remove("isMaint");
                // The reader walks the reply node by node. The loop below stops at the first
                // isMaint start tag or at the end of input.
                XmlReader reader = XmlReader.Create(new StringReader(content));
                while (reader.Read())
                {
                    // The NodeType check matters because the end tag has the same Name. Without
                    // it, ReadString would also be tried on the closing node.
                    if (reader.Name.Equals("isMaint"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Only the first isMaint element is stored. If the reply has none, the
                            // read-back below finds nothing.
                            await SecureStorage.SetAsync("isMaint", reader.ReadString());
                            break;
                        }
                    }
                    if (reader.EOF)
                    {
                        break;
                    }
                }
                //if maintenance is on or its state is unknown, the user is sent back to the menu page
                var ReturnString = await SecureStorage.GetAsync("isMaint");
                // A null result means no isMaint element was found, either because the reply had
                // none or because the removal above cleared an earlier value.
                if (string.IsNullOrEmpty(ReturnString))
                {
                    content = null;
                    await DisplayAlert("Error", "Our servers are currently under maintenance!  Please try logging into the app again in a few minutes.", "Ok");
                    await Navigation.PushAsync(new MenuPage(), false);
                    foreach (var p in Navigation.NavigationStack.ToList())
                    {
                        Navigation.RemovePage(p);
                    }
                    return;
                }
                else
                {
                    // The comparison is ordinal and case-sensitive, so only the exact text FALSE
                    // lets the flow continue.
                    if (ReturnString != "FALSE")
                    {
                        content = null;
                        await DisplayAlert("Error", "Our servers are currently under maintenance!  Please try logging into the app again in a few minutes.", "Ok");
                        await Navigation.PushAsync(new MenuPage(), false);
                        foreach (var p in Navigation.NavigationStack.ToList())
                        {
                            Navigation.RemovePage(p);
                        }
                        return;
                    }
                    else
                    {
                        content = null;
                        // MaintReturn is async void, so this parser finishes while the second
                        // request is still being made.
                        MaintReturn();
                    }
                }
            }
            catch (XmlException)
            {
                //Exception Messaging
                content = null;
                // An XmlException from malformed reply text gets the maintenance wording here, not
                // the network wording used elsewhere.
                await DisplayAlert("Error", "Our servers are currently under maintenance!  Please try logging into the app again in a few minutes.", "Ok");
                await Navigation.PushAsync(new MenuPage(), false);
                foreach (var p in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(p);
                }
            }
        }

        /// <summary>
        /// Scans the whole reply once, matching element names and copying their text into the
        /// static fields. Afterwards it replaces empty text fields with a single space and calls
        /// UpdateObjectValues. Some fields depend on element order in the reply: TotalAmount needs
        /// balance before pastDueAmount, and isPrepaidYN before prepaidBalance. Malformed XML or an
        /// amount that cannot be parsed ends in the error alert and a MenuPage reset.
        /// </summary>
        private async void CallaccountDetails(string content)
        {
            //this loops through the response XML from the call to the webservice and gets all of the necessary values, 
            //which are then set to the global variables above for use in the rest of the app.
            try
            {
                XmlReader reader = XmlReader.Create(new StringReader(content));
                // The static fields are cleared before parsing, so an element missing from this
                // response leaves no value from an earlier load in place.
                AllowIVRCutoffPayment = disconnectFlag = disconnectFlagYN = delinquentFlag = cutoffListYN = Balance = PastDueAmount = TotalAmount = null;
                DueDate = LastPayment = PaymentDate = CODate = IsPrepaid = isPrepaidYN = PrepaidBalance = prepaidBalanceDEC = timeExtensionEligibleYN = null;
                LastFourOfssn = minPrepayPaymentAmountDEC = cutOffAmountDEC = reconnectFeeDEC = reconnectTotalFeeDEC = echecksYN = null;
                // Resetting to 0 means a reply without a balance element compares pastDueAmount
                // against zero.
                BalanceValue = PastDueValue = 0;
                while (reader.Read())
                {
                    // Each check stands alone rather than using else-if. After ReadString the
                    // reader sits on the matching end tag, so the later checks in the same pass
                    // see that end tag and skip it through their NodeType guard.
                    if (reader.Name.Equals("AllowIVRCutoffPayment"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            AllowIVRCutoffPayment = reader.ReadString();
                        }
                    }
                    // Both names receive the same text. Only disconnectFlag is blank-filled after
                    // the loop, so disconnectFlagYN stays null when the element is missing.
                    if (reader.Name.Equals("disconnectFlag"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            disconnectFlag = reader.ReadString();
                            disconnectFlagYN = disconnectFlag;
                        }
                    }
                    if (reader.Name.Equals("delinquentFlag"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            delinquentFlag = reader.ReadString();
                        }
                    }
                    if (reader.Name.Equals("cutoffListFlag"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            cutoffListYN = reader.ReadString();
                        }
                    }
                    if (reader.Name.Equals("balance"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // NumberStyles.Currency parses with US settings, so a symbol and group
                            // separators such as "$1,234.50" are accepted. A FormatException here
                            // goes to the same handler as an XmlException.
                            BalanceValue = decimal.Parse(reader.ReadString(), NumberStyles.Currency, usAmounts);
                            // The "0.00" pattern gives two fixed decimals and no group separator,
                            // so "$1,234.5" is stored as "1234.50". With NumberStyles.Currency a
                            // value in parentheses parses as negative.
                            Balance = String.Format(usAmounts, "{0:0.00}", BalanceValue);
                        }
                    }
                    if (reader.Name.Equals("pastDueAmount"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // TotalAmount is settled here, using BalanceValue from the balance
                            // element read earlier in the same loop, so balance must come before
                            // pastDueAmount in the response; otherwise BalanceValue is still 0.
                            // Example: balance 120.50 and past due 120.50 give 120.50; balance 0.00
                            // and past due 35.00 give 35.00; balance 80.00 and past due 20.00 give
                            // 80.00.
                            PastDueValue = decimal.Parse(reader.ReadString(), NumberStyles.Currency, usAmounts);
                            // Balance is compared as text below, so both strings use the same
                            // two-decimal pattern: a balance of 0 formats as "0.00" and matches
                            // the literal.
                            PastDueAmount = String.Format(usAmounts, "{0:0.00}", PastDueValue);

                            //set the TotalAmount variable to the correct amount in case the amount info is only provided in one of the pastDueAmount or Balance values
                            if (BalanceValue == PastDueValue)
                            {
                                TotalAmount = PastDueValue.ToString("0.00", usAmounts);
                            }
                            else if (Balance == "0.00" && PastDueAmount != "0.00")
                            {
                                TotalAmount = PastDueValue.ToString("0.00", usAmounts);
                            }
                            else
                            {
                                // Any other pair keeps the balance. For example, balance 50.00
                                // with past due 70.00 gives a total of 50.00.
                                TotalAmount = Balance;
                            }
                        }
                    }
                    if (reader.Name.Equals("lastBillDueDate"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            DueDate = reader.ReadString();
                            // Dates reach the fields already rearranged by dateFormatter. Text
                            // shorter than ten characters is stored unchanged.
                            DueDate = dateFormatter(DueDate);
                        }
                    }
                    if (reader.Name.Equals("lastPaymentAmount"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Parsed and reformatted the same way as balance, so "$75" becomes
                            // "75.00". Text that is not a number throws FormatException and the
                            // whole load fails.
                            LastPayment = decimal.Parse(reader.ReadString(), NumberStyles.Currency, usAmounts).ToString("0.00", usAmounts);
                        }
                    }
                    if (reader.Name.Equals("lastPaymentDate"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            PaymentDate = reader.ReadString();
                            PaymentDate = dateFormatter(PaymentDate);
                        }
                    }
                    if (reader.Name.Equals("PotentialCutoffDate"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            CODate = reader.ReadString();
                            CODate = dateFormatter(CODate);
                        }
                    }
                    if (reader.Name.Equals("isPrepaidYN"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            IsPrepaid = reader.ReadString();
                            isPrepaidYN = IsPrepaid;
                        }
                    }
                    if (reader.Name.Equals("prepaidBalance"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // With isPrepaidYN equal to Y, the prepaid balance replaces any total
                            // set from pastDueAmount, whether it was read earlier or later in the
                            // reply.
                            PrepaidBalance = decimal.Parse(reader.ReadString(), NumberStyles.Currency, usAmounts).ToString("0.00", usAmounts);
                            prepaidBalanceDEC = PrepaidBalance;
                            // This replaces the total only when isPrepaidYN was read before this
                            // element; with the opposite order IsPrepaid is still empty.
                            if (IsPrepaid == "Y")
                            {
                                // A total set here also satisfies the non-empty check in
                                // UpdateObjectValues, even when no pastDueAmount element was
                                // present.
                                TotalAmount = PrepaidBalance;
                            }
                        }
                    }
                    if (reader.Name.Equals("timeExtensionEligibleYN"))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            timeExtensionEligibleYN = reader.ReadString();
                        }
                    }
                    if ((reader.Name.Equals("ssn")))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // The text is stored exactly as received. No digits are cut or checked
                            // here.
                            LastFourOfssn = reader.ReadString();
                        }
                    }
                    if ((reader.Name.Equals("minPrepayPaymentAmount")))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            minPrepayPaymentAmountDEC = reader.ReadString();
                        }
                    }
                    if ((reader.Name.Equals("CutoffAmount")))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            cutOffAmountDEC = reader.ReadString();
                        }
                    }
                    if ((reader.Name.Equals("reconnectFee")))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            reconnectFeeDEC = reader.ReadString();
                        }
                    }
                    if ((reader.Name.Equals("reconnectTotal")))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            reconnectTotalFeeDEC = reader.ReadString();
                        }
                    }
                    if ((reader.Name.Equals("NoMoreChecks")))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            echecksYN = reader.ReadString();
                        }
                    }
                    // Read also returns false at the end of input, so the loop ends either way.
                    if (reader.EOF)
                    {
                        break;
                    }
                }
                // Each listed field that is still null or empty becomes a single space, so later
                // readers get " " rather than null. TotalAmount, PastDueAmount, PrepaidBalance,
                // prepaidBalanceDEC and disconnectFlagYN are not in this list and stay null when
                // their element is missing.
                if (string.IsNullOrEmpty(AllowIVRCutoffPayment))
                {
                    AllowIVRCutoffPayment = " ";
                }
                if (string.IsNullOrEmpty(disconnectFlag))
                {
                    disconnectFlag = " ";
                }
                if (string.IsNullOrEmpty(delinquentFlag))
                {
                    delinquentFlag = " ";
                }
                if (string.IsNullOrEmpty(cutoffListYN))
                {
                    cutoffListYN = " ";
                }
                if (string.IsNullOrEmpty(Balance))
                {
                    Balance = " ";
                }
                if (string.IsNullOrEmpty(DueDate))
                {
                    DueDate = " ";
                }
                if (string.IsNullOrEmpty(LastPayment))
                {
                    LastPayment = " ";
                }
                if (string.IsNullOrEmpty(PaymentDate))
                {
                    PaymentDate = " ";
                }
                if (string.IsNullOrEmpty(CODate))
                {
                    CODate = " ";
                }
                // The two prepaid flags are blanked together, but only when isPrepaidYN is empty.
                if (string.IsNullOrEmpty(isPrepaidYN))
                {
                    isPrepaidYN = " ";
                    IsPrepaid = " ";
                }
                if (string.IsNullOrEmpty(timeExtensionEligibleYN))
                {
                    timeExtensionEligibleYN = " ";
                }
                if (string.IsNullOrEmpty(LastFourOfssn))
                {
                    LastFourOfssn = " ";
                }
                if (string.IsNullOrEmpty(minPrepayPaymentAmountDEC))
                {
                    minPrepayPaymentAmountDEC = " ";
                }
                if (string.IsNullOrEmpty(cutOffAmountDEC))
                {
                    cutOffAmountDEC = " ";
                }
                if (string.IsNullOrEmpty(reconnectFeeDEC))
                {
                    reconnectFeeDEC = " ";
                }
                if (string.IsNullOrEmpty(reconnectTotalFeeDEC))
                {
                    reconnectTotalFeeDEC = " ";
                }
                if (string.IsNullOrEmpty(echecksYN))
                {
                    echecksYN = " ";
                }

                // Runs only after a successful scan and the blank-filling above, so the
                // TotalAmount it checks comes from this reply alone.
                UpdateObjectValues();
                content = null;
            }
            catch (Exception xmlex) when (xmlex is XmlException || xmlex is FormatException)
            {
                //Exception Messaging
                content = null;
                // Reached for malformed XML or an amount that cannot be parsed. Other exception
                // types are not caught here.
                await DisplayAlert("Alert", "There was a problem processing your request. Please check your network connection and try your request again", "Ok");
                await Navigation.PushAsync(new MenuPage(), false);
                foreach (var p in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(p);
                }
            }
        }

        //overall dateformatter function to turn the YYYY-MM-DD returned from the webservice into the MM/DD/YYYY format desired by ALVEDOR
        string dateFormatter(string inputString)
        {
            // The input is read by fixed positions: year from characters 0 to 3, month from 5 to
            // 6, day from 8 to 9. For example, "yyyy-mm-dd" gives "mm/dd/yyyy", and anything after
            // the tenth character, such as a time part, is dropped. The separator characters are
            // not checked. Null, empty or shorter text comes back unchanged, and an empty result
            // later becomes " " in the blank-filling step.
            if (string.IsNullOrEmpty(inputString) || inputString.Length < 10)
            {
                return inputString;
            }
            var newYear = inputString.Substring(0, 4);
            var newMonth = inputString.Substring(5, 2);
            var newDay = inputString.Substring(8, 2);
            return newMonth + "/" + newDay + "/" + newYear;
        }
    }
}
