/*
 * Code-behind for a Xamarin.Forms XAML page whose view is bound to a new NewsViewModel and whose
 * handlers react to taps. The menu handler opens the enclosing flyout, the call handler sets a
 * DialogEnabled flag in secure storage before launching the contact number, and the home handler
 * pushes a MenuPage and then removes the pages of the navigation stack.
 */
using System;
using ObroZa.Helpers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Mail;
using Xamarin.Essentials;
using Microcharts;


namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Messaging : ContentPage
    {
        public string l;
        /// <summary>
        /// Needs the app's main page to be a NavigationPage whose current page is a FlyoutPage;
        /// otherwise an 'as' cast yields null and setting IsPresented throws.
        /// </summary>
        private async void OnMenu(object sender, EventArgs e)
        {

            FlyoutPage page = (Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage;
            page.IsPresented = true;
        }
        private async void OnCall(object sender, EventArgs e)
        {
            DayOfWeek day = DateTime.Today.DayOfWeek;
            // Every branch, weekday or weekend, inside or outside 08:00–17:00, stores the same
            // flag and opens the same number.
            if((day == DayOfWeek.Monday)|| (day == DayOfWeek.Tuesday)|| (day == DayOfWeek.Wednesday) || (day == DayOfWeek.Thursday) || (day == DayOfWeek.Friday))
            { 
            TimeSpan compareS = new TimeSpan(8, 0, 0);
            TimeSpan compareE = new TimeSpan(17, 0, 0);
            TimeSpan timeNow = DateTime.Now.TimeOfDay;
   
                if (timeNow > compareS && timeNow < compareE)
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
        private async void OnHome(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(), false);
            // ToList copies the stack first, so removing pages does not alter the collection being
            // enumerated.
            foreach (Page pg in Navigation.NavigationStack.ToList())
                Navigation.RemovePage(pg);
        }

        public string appid { get; set; }

        public bool result { get; set; }


        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }

        public Messaging()
        {
            InitializeComponent();
            BindingContext = new NewsViewModel();
        }
        void Cell_OnTapped(object sender, EventArgs e)
        {
            // The cast throws if the handler is attached to anything other than a ViewCell.
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.White;

            }
        }
    }

}
