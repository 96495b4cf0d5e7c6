/*
 * Hosts the app's menu as a flyout whose detail area shows one page at a time. The detail starts
 * on Messaging. Each pick in OnSelection builds a fresh page inside a new NavigationPage, which
 * replaces whatever the detail held, then clears the selection and closes the flyout.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : FlyoutPage
    {
        public MenuPage()
        {
            InitializeComponent();
            Detail = new NavigationPage(new Messaging());
        }

        /// <summary>
        /// Clearing the selection raises ItemSelected again with null, which is ignored.
        /// </summary>
        async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            Page page;
            // Items are matched by their label strings. A selected item that is not a string would
            // throw InvalidCastException here.
            switch ((string)e.SelectedItem)
            {
                case "News": page = new Messaging(); break;
                case "Pay My Bill": page = new PayAccounts(); break;
                case "Report an Outage": page = new OutageAccounts(); break;
                case "Service Request": page = new SOPage(); break;
                case "Paperless Billing": page = new SettingsPage(); break;
                case "Notifications": page = new NotificationPage(); break;
                case "My Account": page = new ManagementWebView(); break;
                // Any label not listed above falls through to this branch.
                default:
                    // Beat The Peak: NormalWebView loads the URL stored under LoadedURL.
                    await SecureStorage.SetAsync("LoadedURL", await SecureStorage.GetAsync("BeatPeak"));
                    page = new NormalWebView();
                    break;
            }

            // Without clearing, tapping the same entry again would not raise ItemSelected, because
            // the selection would not change.
            MenuList.SelectedItem = null;
            Detail = new NavigationPage(page);
            IsPresented = false;
        }
    }
}
