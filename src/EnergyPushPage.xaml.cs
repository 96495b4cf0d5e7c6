/*
 * Asks the user, through an alert posted from the constructor, whether to allow peak-usage
 * notifications, and then either subscribes to a push topic or unsubscribes from one. On "Allow",
 * OnSubmit reads the "TestorLive" value from secure storage to pick the "test" or "energy" topic
 * and attaches handlers for token refresh and for notifications received, opened and deleted. On
 * "Block", OnCancel unsubscribes from "energy". Both paths store the choice under "EnergyOptIn",
 * push MenuPage and remove this page from the navigation stack.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObroZa
{
    public partial class EnergyPushPage : ContentPage
    {
        /// <summary>
        /// Plain auto-properties with no change notification, so bindings only see the values they
        /// hold when BindingContext is assigned.
        /// </summary>
        public string LabelText { get; set; }
        public string BodyText { get; set; }
        public string UserName { get; set; }

        public EnergyPushPage()
        {
            InitializeComponent();
            // UpdateInfo is async void and only queues work on the main thread, so the constructor
            // finishes and BindingContext is set before the alert appears.
            UpdateInfo();
            BindingContext = this;
        }

        /// <summary>
        /// Shows the alert on Application.Current.MainPage rather than on this page, and hands the
        /// answer to OnSubmit or OnCancel.
        /// </summary>
        async void UpdateInfo()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // DisplayAlert yields true for the accept button ("Allow") and false for the
                // cancel button ("Block").
                var answer = await Application.Current.MainPage.DisplayAlert("Beat The Peak", "Beat The Peak notifications alert members of upcoming peak usage periods when people are using the most electricity all at one time. These peaks typically occur during weekdays on hot summer afternoons and cold winter mornings.", "Allow", "Block");

                if (answer)
                {
                    OnSubmit();
                }
                else
                {
                    OnCancel();
                }
            });
        }

        async void OnSubmit()
        {
            // SecureStorage.GetAsync returns null for a missing key, and null is not equal to
            // "test", so an unset value takes the "energy" branch.
            string TestorLive = await SecureStorage.GetAsync("TestorLive");
            if (TestorLive == "test")
            {
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe("test");
                // Handlers are attached with +=, so each run of this method adds another set
                // beside any that are already registered.
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                {
                    // Any exception thrown while inspecting the payload is caught and dropped, so
                    // it does not reach the plugin's event source.
                    try
                    {
                        if (p.Data.ContainsKey("body"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                        }
                    }
                    catch (System.Exception e)
                    {
                    }
                };

                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
                {
                    foreach (var data in p.Data)
                    {
                    }

                    // The checks run in order: a non-empty Identifier wins; otherwise "color" is
                    // checked before "aps.alert.title". For example, a payload with no identifier
                    // that holds both "color" and "aps.alert.title" takes only the "color" branch.
                    if (!string.IsNullOrEmpty(p.Identifier))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        });
                    }
                    else
                    {
                        if (p.Data.ContainsKey("color"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                        }
                        else if (p.Data.ContainsKey("aps.alert.title"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                        }
                    }
                };

                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                {
                };
            }
            else
            {
                // This branch handles "live" and any other value, including null, and subscribes
                // to the "energy" topic.
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe("energy");
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                {
                    try
                    {
                        if (p.Data.ContainsKey("body"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                        }
                    }
                    catch (System.Exception e)
                    {
                    }
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
                {
                    foreach (var data in p.Data)
                    {
                    }

                    if (!string.IsNullOrEmpty(p.Identifier))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        });
                    }
                    else
                    {
                        if (p.Data.ContainsKey("color"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                        }
                        else if (p.Data.ContainsKey("aps.alert.title"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                            });
                        }
                    }
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                {
                };
            }
            // The opt-in flag is written only after the subscription calls, so navigation happens
            // after both the flag and the topic are set.
            await SecureStorage.SetAsync("EnergyOptIn", "true");

            // The push is not animated, and this page is removed afterwards so that going back
            // from the menu cannot return to the prompt.
            await Navigation.PushAsync(new MenuPage(), false);
            Navigation.RemovePage(this);
        }
        /// <summary>
        /// Runs when the user picks "Block", which is also the button that dismisses the alert.
        /// </summary>
        async void OnCancel()
        {
            string TestorLive = await SecureStorage.GetAsync("TestorLive");
            if (TestorLive == "test")
            {
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Unsubscribe("energy");
            }
            else
            {
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Unsubscribe("energy");
            }

            // Stores the string "false", matching the "true" that OnSubmit stores under the same
            // key.
            await SecureStorage.SetAsync("EnergyOptIn", "false");

            await Navigation.PushAsync(new MenuPage(), false);
            Navigation.RemovePage(this);
        }
    }
}
