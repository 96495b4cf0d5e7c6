/*
 * Backs a settings page with two notification switches whose state is kept in
 * Application.Current.Properties, under keys built from a prefix plus the Identifier0 value read
 * from SecureStorage. UpdateInfo runs from the constructor and sets the switches from those saved
 * strings; the Topic2 switch also depends on the TopicEnergy and EnergyOptIn flags. Each toggle
 * handler writes "true" or "false" back under the same key, saves the properties, and subscribes
 * to or unsubscribes from a Firebase topic. That topic is the Identifier0 value for the first
 * switch and the fixed name "energy" for the second. The remaining handlers open the flyout menu,
 * start a call and go back to the menu page.
 */
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using System.Linq;
using System.Threading.Tasks;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        public string l;
        public NotificationPage()
        {
            InitializeComponent();
            // InitializeComponent must come first because UpdateInfo writes to the Topic1 and
            // Topic2 controls. UpdateInfo is async void, so the constructor goes on after the
            // method's first await, and the switches are set later, once the SecureStorage reads
            // finish.
            UpdateInfo();
            // Making the page its own BindingContext lets XAML bind to its public properties, such
            // as appid and result.
            BindingContext = this;
        }

        public string appid { get; set; }
		public bool result { get; set; }

        /// <summary>
        /// Declares an asynchronous launch of a URI string, with a bool result that the implementer
        /// reports.
        /// </summary>
        public interface IAppHandler
        {
            Task<bool> LaunchApp(string uri);
        }

        /// <summary>
        /// Opens the flyout menu. The app's MainPage must be a NavigationPage whose current page is
        /// a FlyoutPage; otherwise one of the as casts yields null and setting IsPresented throws a
        /// NullReferenceException.
        /// </summary>
        async void OnMenu(object sender, EventArgs e)
        {
            ((Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage).IsPresented = true;
        }


        /// <summary>
        /// Restores both switches from saved state. Only the exact string "true" counts as on; a
        /// missing key or any other stored value leaves the switch off.
        /// </summary>
        async void UpdateInfo()
        {

            //Topic 1 value load
            var topic1Saved = "Topic1"+ await SecureStorage.GetAsync("Identifier0");
            if (Application.Current.Properties.ContainsKey(topic1Saved))
            {
                if ((Application.Current.Properties[topic1Saved] as string) == "true")
                {
                    Topic1.On = true;
                }
                else
                {
                    Topic1.On = false;
                }
            }
            else
            {
                Topic1.On = false;
            }

            //Topic2 Value loader


                if (await SecureStorage.GetAsync("TopicEnergy") == "true")
                {
                    // Reached only when TopicEnergy is exactly "true". Otherwise the else branch
                    // below disables the switch and turns it off, so the energy option cannot be
                    // toggled.
                    Topic2.IsEnabled = true;
                    var topic2Saved = "Topic2"+ await SecureStorage.GetAsync("Identifier0") ;
                    var Energy = await SecureStorage.GetAsync("EnergyOptIn");

                    // A saved choice wins over the opt-in. If the key exists, its value decides;
                    // EnergyOptIn == "true" turns the switch on only when nothing has been saved
                    // yet. For example, a saved "false" with EnergyOptIn "true" leaves the switch
                    // off.
                    if (Application.Current.Properties.ContainsKey(topic2Saved))
                     {
                         if ((Application.Current.Properties[topic2Saved] as string) == "true")
                         {
                             Topic2.On = true;
                         }
                         else
                         {
                             Topic2.On = false;
                         }
                     }
                         else if (Energy == "true") {
                         Topic2.On = true;

                     }
                    
                     else
                     {
                         Topic2.On = false;
                     }

          
                }
                else
                {
                    Topic2.IsEnabled = false;
                    Topic2.On = false;
                }
            
        }


        /// <summary>
        /// Runs when the first switch is toggled. Identifier0 is both the suffix of the storage key
        /// and the Firebase topic name, so the saved flag and the subscription follow the same
        /// identifier.
        /// </summary>
        async void Handle_OnChanged1(object sender, ToggledEventArgs e)
        {
            var Identifier0 = await SecureStorage.GetAsync("Identifier0");
            if (e.Value == true)
            {
                // The key comes from a second read of the same SecureStorage entry as Identifier0
                // above.
                var topic1Saved = "Topic1"+await SecureStorage.GetAsync("Identifier0");
                if (Application.Current.Properties.ContainsKey(topic1Saved))
                {
                    // Properties is a dictionary whose Add throws on an existing key, so the old
                    // entry is removed first; together the two calls overwrite the value.
                    Application.Current.Properties.Remove(topic1Saved);
                    Application.Current.Properties.Add(topic1Saved, "true");
                    // SavePropertiesAsync persists the dictionary so UpdateInfo finds the choice
                    // the next time the page is built. The subscription is made only after the
                    // save completes.
                    await Application.Current.SavePropertiesAsync();

                    // Subscribes to the topic named by the Identifier0 value, on the plugin's
                    // shared Current instance.
                    CrossFirebasePushNotification.Current.Subscribe(Identifier0);
                    // Attaches handlers to the plugin's shared events for token refresh and for
                    // received, opened and deleted notifications.
                    CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                    {
                    };
                    CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                    {
                        try
                        {
                            // Only messages whose data carries a "body" key are dispatched to the
                            // UI thread. Exceptions raised here are caught, so they do not leave
                            // the plugin's event.
                            if (p.Data.ContainsKey("body"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                });
                            }
                        }
                        catch (System.Exception ex)
                        {
                        }
                    };
                    CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
                    {
                        foreach (var data in p.Data)
                        {
                        }
                        // Opened notifications are sorted in this order: a non-empty Identifier
                        // first, then a "color" data key, then an "aps.alert.title" key. Any other
                        // payload falls through with no UI-thread dispatch.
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
                    CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                    {
                    };

                }
                else
                {

                    // No earlier entry exists on this path, so Add alone stores the value.
                    // Everything after it matches the branch above.
                    Application.Current.Properties.Add(topic1Saved, "true");
                    await Application.Current.SavePropertiesAsync();

                    CrossFirebasePushNotification.Current.Subscribe(Identifier0);
                    CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                    {
                    };
                    CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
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
                        catch (System.Exception ex)
                        {
                        }
                    };
                    CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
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
                    CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                    {
                    };
                }
            }
            else
            {
                // Turning the switch off stores "false" instead of deleting the key, so UpdateInfo
                // finds an explicit off value rather than a missing one.
                var topic1Saved = "Topic1"+ await SecureStorage.GetAsync("Identifier0");
                if (Application.Current.Properties.ContainsKey(topic1Saved))
                {
                    Application.Current.Properties.Remove(topic1Saved);
                    Application.Current.Properties.Add(topic1Saved, "false");
                    await Application.Current.SavePropertiesAsync();
                    // Leaves the same Identifier0 topic that the on branch joins.
                    CrossFirebasePushNotification.Current.Unsubscribe(Identifier0);
                }
                else
                {

                    Application.Current.Properties.Add(topic1Saved, "false");
                    await Application.Current.SavePropertiesAsync();
                    CrossFirebasePushNotification.Current.Unsubscribe(Identifier0);
                }

            }
        }


        /// <summary>
        /// Follows the same save-and-subscribe flow as Handle_OnChanged1. The storage key still
        /// ends in Identifier0, but the Firebase topic is the fixed name "energy", which is the
        /// same for every identifier.
        /// </summary>
        async void Handle_OnChanged2(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                var topic2Saved = "Topic2" + await SecureStorage.GetAsync("Identifier0");
                if (Application.Current.Properties.ContainsKey(topic2Saved))
                {
                    // Remove before Add for the same reason as in Handle_OnChanged1: Add throws on
                    // an existing key.
                    Application.Current.Properties.Remove(topic2Saved);
                    Application.Current.Properties.Add(topic2Saved, "true");
                    await Application.Current.SavePropertiesAsync();

                  
                        // The topic name is constant, so this subscription does not change with
                        // the identifier, while the saved flag does.
                        CrossFirebasePushNotification.Current.Subscribe("energy");

                    CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                        {
                        };
                        CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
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
                            catch (System.Exception ex)
                            {
                            }
                        };
                        CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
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
                        CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                        {
                        };

                }
                else
                {

                    // First save for this identifier; after this, UpdateInfo reads this key
                    // instead of falling back to EnergyOptIn.
                    Application.Current.Properties.Add(topic2Saved, "true");
                    await Application.Current.SavePropertiesAsync();

                
                        CrossFirebasePushNotification.Current.Subscribe("energy");

                        CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                        {
                        };
                        CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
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
                            catch (System.Exception ex)
                            {
                            }
                        };
                        CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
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
                        CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                        {
                        };

                }
            }
            else
            {
                // Storing "false" here means UpdateInfo keeps the switch off on later visits, even
                // when EnergyOptIn is "true".
                var topic2Saved = "Topic2" + await SecureStorage.GetAsync("Identifier0");
                if (Application.Current.Properties.ContainsKey(topic2Saved))
                {
                    Application.Current.Properties.Remove(topic2Saved);
                    Application.Current.Properties.Add(topic2Saved, "false");
                    await Application.Current.SavePropertiesAsync();
                    // Unsubscribes from "energy" whatever the identifier, because the on branch
                    // subscribes to that same fixed topic.
                    CrossFirebasePushNotification.Current.Unsubscribe("energy");
                }
                else
                {

                    Application.Current.Properties.Add(topic2Saved, "false");
                    await Application.Current.SavePropertiesAsync();
                    CrossFirebasePushNotification.Current.Unsubscribe("energy");
                }

            }
        }

        /// <summary>
        /// Starts a call to VarCode.ContactNumber through Launcher.TryOpenAsync, after setting
        /// DialogEnabled to "1" in SecureStorage. The weekday and office-hours checks choose among
        /// branches that each run these same two steps, so the call is attempted on any day and at
        /// any time.
        /// </summary>
        async void OnCall(object sender, EventArgs e)

        {


            var day = DateTime.Today.DayOfWeek;

            if (day == DayOfWeek.Monday || day == DayOfWeek.Tuesday
                 || day == DayOfWeek.Wednesday || day == DayOfWeek.Thursday
                 || day == DayOfWeek.Friday)

            {
                TimeSpan startTime = new TimeSpan(08, 00, 00);
                TimeSpan endTime = new TimeSpan(17, 00, 00);
                TimeSpan currentTime = DateTime.Now.TimeOfDay;

                // Both bounds are exclusive: exactly 08:00:00 or exactly 17:00:00 falls to the
                // else branch, as does 17:30 on a Friday.
                if (currentTime > startTime && currentTime < endTime)

                {
                    // DialogEnabled is written before the launcher is asked to open, so the flag
                    // is stored even if TryOpenAsync returns false.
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
        async void OnContact(object sender, EventArgs e)
        {


        }
        /// <summary>
        /// Goes back to the menu by pushing MenuPage without animation and then removing pages from
        /// the navigation stack.
        /// </summary>
        async void OnHome(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new MenuPage(), false);
            // ToList copies the stack before the loop, so the loop does not enumerate the
            // collection that RemovePage changes.
            foreach (Page pg in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(pg);
            }
        }

    }

}
