/*
 * Sets up a navigation stack rooted at MainPage, shows incoming push notification bodies as
 * alerts, and uses the SecureStorage value "DialogEnabled" to control what happens on sleep and
 * resume. A value of "1" at sleep becomes "2" and skips the cover page, and "2" at resume becomes
 * "0" and skips the rebuild.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public string DialogEnabled { get; set; }
        public App()
        {
            InitializeComponent();

            // The NavigationPage wrapper gives MainPage.Navigation the stack that OnSleep and
            // OnResume push and pop.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                try
                {
                    #region Snippet_ReceivedNotification_CurrentAPI
                    // Notifications without a "body" key are ignored, and any exception is
                    // swallowed by the empty catch.
                    if (p.Data.ContainsKey("body"))
                    {
                        String body = string.Format("{0}", p.Data["body"]);
                        // The alert is marshalled to the UI thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", body, "Ok");
                        });
                    }
                    #endregion
                }
                catch (Exception)
                { }
            };
        }
        protected override async void OnSleep()
        {
            string check = await SecureStorage.GetAsync("DialogEnabled");
            if(check == "1")
            {
                await SecureStorage.SetAsync("DialogEnabled", "2");
            }
            else
            {
                await SavePropertiesAsync();
                // LogoPage covers the content while the app is in the background.
                await MainPage.Navigation.PushAsync(new LogoPage(),false);
            }         
        }
        protected override async void OnResume()
        {
            string check = await SecureStorage.GetAsync("DialogEnabled");
            if(check == "2")
            {
                await SecureStorage.SetAsync("DialogEnabled", "0");
            }
            else
            {
                var navigation = MainPage.Navigation;
                // Popping to root removes LogoPage, then a fresh MainPage is pushed above the
                // original root.
                await navigation.PopToRootAsync(false);
                await navigation.PushAsync(new MainPage(),false);
            }
        }
        public static string AppTheme { get; set; }
    }
}
