/*
 * Asks the user once, when the page is built, whether to allow notifications, then either
 * subscribes to a push topic and attaches notification handlers, or unsubscribes. In both cases it
 * records the choice and moves on to the next page. The constructor starts UpdateInfo, which shows
 * an Allow/Block alert on the main thread and calls OnSubmit or OnCancel depending on the answer.
 * Both read "TestorLive" from secure storage to pick the topic and write "OptIn". They then read
 * "EnergyOptIn" and "TopicEnergy" to decide whether EnergyPushPage or MenuPage comes next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObroZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushPage : ContentPage
    {
        /// <summary>
        /// These values are exposed to the XAML through BindingContext = this; nothing in this
        /// class assigns them.
        /// </summary>
        public string LabelText { get; set; }
        public string BodyText { get; set; }
        public string UserName { get; set; }
        public PushPage()
        {
            InitializeComponent();
            // UpdateInfo is async void, so the constructor does not wait for the prompt; the alert
            // only appears once the main thread runs the queued action.
            UpdateInfo();
            BindingContext = this;
        }


        /// <summary>
        /// Nothing here is awaited directly; it only queues the prompt, so callers cannot wait for
        /// the user's answer.
        /// </summary>
        async void UpdateInfo()
        {
            Device.BeginInvokeOnMainThread(async () => {
                // DisplayAlert returns true for the accept button "Allow" and false for "Block".
                // It is shown on Application.Current.MainPage rather than on this page.
                if (await Application.Current.MainPage.DisplayAlert("Notifications", "Allow notifications to get the most important updates about your co-op, alerts, and news...today!", "Allow", "Block"))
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
            // GetAsync yields null for a key that was never stored. Null fails the "test"
            // comparison below, so an unset value selects the "all" topic.
            var TestorLive = await SecureStorage.GetAsync("TestorLive");
            var TopicEnergy = await SecureStorage.GetAsync("TopicEnergy");

            if (TestorLive == "test")
            {
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe("test");
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) => {
                };

                // The handlers hang off the plugin's shared Current instance and show alerts
                // through Application.Current.MainPage, not this page. They can therefore still
                // fire after this page has left the stack.
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => {

                    try
                    {
                        // Only payloads carrying a "body" key raise an alert. The try/catch
                        // discards any exception thrown while reading the data.
                        if (p.Data.ContainsKey("body"))
                        {
                            var bodyText = $"{p.Data["body"]}";
                            Device.BeginInvokeOnMainThread(async () => {
                                await Application.Current.MainPage.DisplayAlert("Alert", bodyText, "Ok");
                            });
                        }
                    }
                    catch (Exception)
                    {  }
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) => {
                    foreach (KeyValuePair<string, object> data in p.Data)
                    {
                    }

                    // The order of checks decides what is shown. A non-empty Identifier wins.
                    // Otherwise, a "color" key queues an empty action and shows nothing. Only if
                    // neither is present is the "aps.alert.title" value shown.
                    if (!string.IsNullOrEmpty(p.Identifier))
                    {
                        var bodyText = $"{p.Identifier}";
                        Device.BeginInvokeOnMainThread(async () => {
                            await Application.Current.MainPage.DisplayAlert("Alert", bodyText, "Ok");
                        });
                    }
                    else
                    {
                        if (p.Data.ContainsKey("color"))
                        {
                            Device.BeginInvokeOnMainThread(() => {
                            });

                        }
                        else
                        {
                            if (p.Data.ContainsKey("aps.alert.title"))
                            {
                                var bodyText = $"{p.Data["aps.alert.title"]}";
                                Device.BeginInvokeOnMainThread(async () => {
                                    await Application.Current.MainPage.DisplayAlert("Alert", bodyText, "Ok");
                                });
                            }

                        }
                    }
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) => {

                };
            }
            else
            {
                // This branch repeats the test branch exactly, except that it subscribes to the
                // "all" topic.
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe("all");
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) => {

                };

                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => {

                    try
                    {
                        if (p.Data.ContainsKey("body"))
                        {
                            var bodyText = $"{p.Data["body"]}";
                            Device.BeginInvokeOnMainThread(async () => {
                                await Application.Current.MainPage.DisplayAlert("Alert", bodyText, "Ok");
                            });
                        }
                    }
                    catch (Exception)
                    {  }
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) => {
                    foreach (KeyValuePair<string, object> data in p.Data)
                    {
                    }

                    if (!string.IsNullOrEmpty(p.Identifier))
                    {
                        var bodyText = $"{p.Identifier}";
                        Device.BeginInvokeOnMainThread(async () => {
                            await Application.Current.MainPage.DisplayAlert("Alert", bodyText, "Ok");
                        });
                    }
                    else
                    {
                        if (p.Data.ContainsKey("color"))
                        {
                            Device.BeginInvokeOnMainThread(() => {
                            });

                        }
                        else
                        {
                            if (p.Data.ContainsKey("aps.alert.title"))
                            {
                                var bodyText = $"{p.Data["aps.alert.title"]}";
                                Device.BeginInvokeOnMainThread(async () => {
                                    await Application.Current.MainPage.DisplayAlert("Alert", bodyText, "Ok");
                                });
                            }

                        }
                    }
                };
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) => {

                };

            }
            
            // The choice is stored as the string "true"; OnCancel stores "false" under the same
            // key.
            await SecureStorage.SetAsync("OptIn", "true");
            var EnergyOptIn = await SecureStorage.GetAsync("EnergyOptIn");
            // Example: if EnergyOptIn is unset and TopicEnergy is "true", EnergyPushPage replaces
            // this page. If EnergyOptIn is "true", MenuPage follows whatever TopicEnergy holds.
            if(string.IsNullOrEmpty(EnergyOptIn) || EnergyOptIn == "false")
            {
                if(TopicEnergy == "true")
                {
                    await Navigation.PushAsync(new EnergyPushPage(), false);
                    // Removing this page after the push means going back does not return to the
                    // prompt.
                    Navigation.RemovePage(this);
                    return;
                }
            }
            await Navigation.PushAsync(new MenuPage(), false);

            // ToList takes a snapshot, so removing pages does not change the collection being
            // enumerated.
            foreach (var page in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(page);
            }

        }
        async void OnCancel()
        {
            var TestorLive = await SecureStorage.GetAsync("TestorLive");
            var TopicEnergy = await SecureStorage.GetAsync("TopicEnergy");

            // This picks the topic with the same "test"/"all" rule as OnSubmit. Handlers are
            // neither attached nor removed here.
            if(TestorLive == "test")
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Unsubscribe("test");
            else
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Unsubscribe("all");

            await SecureStorage.SetAsync("OptIn", "false");
            var EnergyOptIn = await SecureStorage.GetAsync("EnergyOptIn");
            // The navigation rule matches OnSubmit, so both answers lead to the same next page for
            // the same stored values.
            if (string.IsNullOrEmpty(EnergyOptIn) || EnergyOptIn == "false")
            {
                if (TopicEnergy == "true")
                {
                    await Navigation.PushAsync(new EnergyPushPage(), false);
                    Navigation.RemovePage(this);
                    return;
                }
            }
            await Navigation.PushAsync(new MenuPage(), false);

            foreach (var page in Navigation.NavigationStack.ToList())
            {
                Navigation.RemovePage(page);
            }
        }

    }
}
