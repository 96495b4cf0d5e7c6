/*
 * Shows a legal and privacy notice with the utility's name spliced in, under a title taken from
 * the helper's CoopTitle. The constructor fills NoticeText and UserName before BindingContext is
 * set, so the view binds to the finished text. OnCall stores a "DialogEnabled" flag and then
 * launches the contact number. OnHome pushes MainPage and clears the stack it copied.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObroZa
{
    public partial class LegalNotice : ContentPage
    {
        public string l;

        public string NoticeText { get; set; }
        public string UserName { get; set; }
        public string appid { get; set; }

        public bool result { get; set; }

        public LegalNotice()
        {
            InitializeComponent();
            // UtilityName is inserted once, where the notice names the Cooperative; the rest of
            // the text refers to it generically.
            string Coop = Helpers.VarCode.UtilityName;
            // UpdateInfo contains no await, so although it is async void it runs to completion
            // here and UserName is set before BindingContext.
            UpdateInfo();
            NoticeText = "This mobile application has been prepared solely for the purpose of providing information to the members of " + Coop + " (“the Cooperative”). This mobile application has been compiled in good faith by the Cooperative. The Cooperative strives to ensure that the information contained in this mobile application is complete, accurate and reliable. However, errors may sometimes occur or information may have become outdated. Therefore, the Cooperative disclaims any warranty of any kind, whether express or implied, as to any matters whatsoever relating to this mobile application. The Cooperative also expressly disclaims any obligation to correct or update information posted on this mobile application. The Cooperative may from time to time revise the information, services, and/or resources contained in this mobile application. The Cooperative reserves the right to make such changes without any obligation to notify past, current or prospective users. In no event shall the Cooperative be liable for any direct, indirect, general, special, incidental or consequential damages arising out of any use of the information contained herein. The Cooperative makes no representations about the opinions of any third party identified on its mobile application. The Cooperative neither regularly monitors nor has any control over the content of third parties’ statements, web sites or mobile applications. The Cooperative does not endorse or accept any responsibility for the content or use of such firms’ Web sites or mobile applications. The Cooperative respects your privacy and is committed to protecting you. We may, at times, collect personally sensitive information when you visit this mobile application. However, the Cooperative does not sell or share your personally identifiable information with external parties, unless bound to do so by the Service Rules & Regulations. When payments are made utilizing this mobile application, your personal payment data is secure during transmission as it is encrypted. If you experience an issue with a credit card payment, please contact us immediately. Refunds of payments will be handled on a case-by-case basis and are dependent on the individual situation.";
            // Set after the properties are filled so bindings read the final values; NoticeText
            // and UserName raise no change notice, so later assignments would not reach the view.
            BindingContext = this;
        }

        async void UpdateInfo()
        {
            UserName = Helpers.VarCode.CoopTitle;
        }

        /// <summary>
        /// The flag is saved before launching, so it is stored even when no handler accepts the
        /// number.
        /// </summary>
        async void OnCall(object sender, System.EventArgs e)
        {
            await SecureStorage.SetAsync("DialogEnabled", "1");
            // TryOpenAsync returns false when no app can open the URI; that result is not checked
            // here.
            await Launcher.TryOpenAsync(Helpers.VarCode.ContactNumber);
        }

        async void OnHome(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new MainPage(), false);
            // ToList takes a snapshot of the stack, which includes the MainPage just pushed, so
            // removing pages does not change the collection being enumerated.
            foreach (var item in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(item);
            }
        }
        /// <summary>
        /// A contract for opening another app from a URI string, reporting success as a bool
        /// through a Task.
        /// </summary>
        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }
    }
}
