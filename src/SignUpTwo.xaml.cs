/*
 * The second step of a sign-up flow. It copies email, password and confirmation from entry fields
 * into static properties, validates them, and pushes SignUpThree only when every check passes.
 * Because the values are static, they outlive this page instance and are overwritten on each Next
 * tap. Cancel and Home both reset the navigation stack to MainPage, Back pops this page, and Call
 * opens the contact number.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpTwo : ContentPage
    {
        public string l;
        public string appid { get; set; }
        public bool result { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// These statics are shared by every instance and stay set after leaving the page; OnNext
        /// overwrites them even when validation fails.
        /// </summary>
        public static string UserEmail { get; set; }
        public static string UserPassword { get; set; }
        public static string ConfirmPassword { get; set; }
        public SignUpTwo()
        {
            InitializeComponent();
            // UpdateInfo contains no await, so it runs to completion synchronously and UserName is
            // set before BindingContext.
            UpdateInfo();
            BindingContext = this;
        }
        private async void UpdateInfo()
        {
            // The name comes from VarCode.UtilityName rather than from secure storage.
            UserName = VarCode.UtilityName;

        }
        async void OnNext(object sender, EventArgs e)
        {
            
            UserEmail = Email.Text;
            UserPassword = Password.Text;
            ConfirmPassword = Confirm.Text;
            // A null or empty email is rejected; a malformed address still passes this check.
            if (!string.IsNullOrEmpty(UserEmail))
            {
                // Both values must be non-null and equal, so a null confirmation never matches.
                if (UserPassword != null && UserPassword == ConfirmPassword)
                {
                    // The checks run in order: email, then password match, then '&'. For example,
                    // "a&b" with a matching confirmation shows the & alert and stays on this page.
                    if (UserPassword.Contains("&"))
                    {
                        await DisplayAlert("AlertMessage", "Our app does not support the & symbol at this time.  Please update your password accordingly.", "Ok");
                    }
                    else
                    {
                        await Navigation.PushAsync(new SignUpThree(), false);
                    }

                }
                else
                {
                    await DisplayAlert("AlertMessage", "Your passwords do not match!", "Ok");
                }
            }
            else
            {
                await DisplayAlert("AlertMessage", "There seems to be a problem with your email address!", "Ok");
            }


        }
        async void OnCancel(object sender, EventArgs e)
        {



            // Pushes MainPage first, then removes each page in a ToList snapshot of the stack;
            // OnHome repeats this sequence exactly.
            await Navigation.PushAsync(new MainPage(), false);
            foreach (Page p in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(p);
            }

        }
        async void OnBack(object sender, EventArgs e)
        {



            await Navigation.PopAsync();


        }
        async void OnCall(object sender, EventArgs e)
        {
            // No day or time check is made here, and the bool from TryOpenAsync is discarded, so a
            // failed launch shows nothing.
            await SecureStorage.SetAsync("DialogEnabled", "1");
            await Launcher.TryOpenAsync(VarCode.ContactNumber);

        }
        async void OnHome(object sender, EventArgs e)
        {


            await Navigation.PushAsync(new MainPage(), false);
            foreach (Page p in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(p);
            }


        }
        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }
    }
}
