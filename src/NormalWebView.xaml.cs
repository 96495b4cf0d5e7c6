/*
 * A page that loads a web address kept in secure storage into a WebView and covers it with a busy
 * overlay until navigation completes. The constructor starts UpdateInfo without awaiting it, then
 * makes the page its own binding context; UserName and URL are assigned only after their awaits
 * and raise no change notification. The toolbar handlers open the flyout menu, dial a contact
 * number, or go home. Going home either pops this page or resets the stack to a menu page,
 * depending on whether a member number is stored.
 */
using System;
using System.Linq;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NormalWebView : ContentPage
    {
        public string l;
        public string appid { get; set; }
        public bool result { get; set; }

        public string UserName { get; set; }

        public bool NotVisible { get; set; }
        public string URL { get; set; }

        public NormalWebView()
        {
            InitializeComponent();

            // UpdateInfo is async void and returns at its first await, so BindingContext below is
            // set before URL has been read.
            UpdateInfo();

            BindingContext = this;
        }
        private async void UpdateInfo()
        {



            UserName = await SecureStorage.GetAsync("UserName");

            URL = await SecureStorage.GetAsync("LoadedURL");

            // The overlay is shown before Source is set, and Handle_Navigated hides it again.
            popupActivityView.IsVisible = true;
            activityIndicator.IsVisible = true;
            WebContent.Source = URL;
        }
        private void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
           

            // The navigation result in e is not inspected, so the overlay is hidden after failed
            // loads as well as successful ones.
            popupActivityView.IsVisible = false;
            activityIndicator.IsVisible = false;


        }

        async void OnMenu(object sender, EventArgs e)
        {
           
            // This requires the app's MainPage to be a NavigationPage whose current page is a
            // FlyoutPage; otherwise an as-cast yields null and a dereference throws.
            var mainPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
            var flyoutPage = mainPage.CurrentPage as FlyoutPage;
            flyoutPage.IsPresented = true;

        }

        async void OnCall(object sender, EventArgs e)
        {
            // The weekday and 08:00–17:00 checks choose among three branches, but each branch
            // stores DialogEnabled = "1" and opens VarCode.ContactNumber the same way. For
            // example, Saturday at 10:00 takes the outer else and still dials.
            DayOfWeek day = DateTime.Today.DayOfWeek;
            if (day == DayOfWeek.Monday || day == DayOfWeek.Tuesday ||
                day == DayOfWeek.Wednesday || day == DayOfWeek.Thursday ||
                day == DayOfWeek.Friday)
            {

                TimeSpan startTime = new TimeSpan(08, 00, 00);
                TimeSpan endTime = new TimeSpan(17, 00, 00);
                TimeSpan nowTime = DateTime.Now.TimeOfDay;

                // Both bounds are exclusive: exactly 08:00:00 or 17:00:00 falls to the else
                // branch.
                if ((nowTime > startTime) && (nowTime < endTime))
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

        async void OnHome(object sender, EventArgs e)
        {

            // A null or empty MemberNumber only pops this page; any stored value pushes MenuPage
            // and clears the stack instead.
            if (string.IsNullOrEmpty(await SecureStorage.GetAsync("MemberNumber")))
            {
                await Navigation.PopAsync();
            }

            else
            {
                await Navigation.PushAsync(new MenuPage(), false);
                // ToList snapshots the stack, so pages can be removed while iterating.
                foreach (Page p in Navigation.NavigationStack.ToList())
                {
                    Navigation.RemovePage(p);

                }

            }
           

        }
        public interface IAppHandler
        {
            System.Threading.Tasks.Task<bool> LaunchApp(string uri);
        }
    }
}
