// Stand-in for the phone: it runs the app on the UI thread stand-in, plays the platform's part
// (pages enabled, alerts shown and answered, web views loaded, lifecycle events) and takes typed
// commands. The shell (Program.cs) and the tests drive the app through this one class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using ObroZa.Helpers;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObroZa.Stubs
{
    public sealed class Phone : IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        static bool platformReady;

        readonly List<string> events = new List<string>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly HashSet<WebView> webViews = new HashSet<WebView>();
        string lastScreen;

        public CoopServer Server { get; }
        public App App { get; private set; }

        public Phone(CoopServer server)
        {
            Server = server;
            VarCode.AppUrl = server.BaseUrl + "/ats";
            VarCode.FireUrl = server.BaseUrl + "/fire";
            VarCode.AccountURL = server.BaseUrl + "/portal?session=";
            if (!platformReady)
            {
                Device.PlatformServices = new PlatformServices();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IDeserializer, PropertiesStore>();
                platformReady = true;
            }
            // A fresh install: empty keychain, app properties and push topics.
            SecureStorage.RemoveAll();
            lock (Launcher.Opened) Launcher.Opened.Clear();
            lock (PropertiesStore.Saved) PropertiesStore.Saved.Clear();
            CrossFirebasePushNotification.Current.Reset();
            CrossFirebasePushNotification.Current.SubscriptionChanged += OnSubscription;
            UiThread.Instance.ResetOperations();
            UiThread.Instance.Crashed += OnCrash;
            // Page.DisplayAlert publishes under AlertSignalName. A device would show a dialog;
            // here the alert is queued and printed, and its task stays pending until a yes, ok or
            // no command answers it.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            Ui(() =>
            {
                App = new App();
                Application.Current = App;
                App.DescendantAdded += (s, e) => Attach(e.Element);
                Attach(App.MainPage);
                App.SendStart();
                return 0;
            });
            WaitIdle();
        }

        public T Ui<T>(Func<T> func) => UiThread.Instance.Invoke(func);

        void Emit(string line)
        {
            lock (events) events.Add(line);
        }

        void OnSubscription(string topic, bool on) => Emit((on ? "subscribe: " : "unsubscribe: ") + topic);

        void OnCrash(Exception e) => Emit("crash: " + e.GetType().Name + ": " + e.Message);

        void OnAlert(Page page, AlertArguments args)
        {
            lock (alerts) alerts.Add(args);
            Emit("alert: " + args.Title + " | " + args.Message + " | " + (args.Accept == null ? args.Cancel : args.Accept + "/" + args.Cancel));
        }

        public int OpenAlerts
        {
            get { lock (alerts) return alerts.Count; }
        }

        /// <summary>The platform enables each page as it is shown and loads each web view's source.</summary>
        void Attach(Element element)
        {
            // Only IsPlatformEnabled is set. No native view or renderer is created, so no layout
            // or drawing ever happens.
            if (element is Page page) ((IVisualElementController)page).IsPlatformEnabled = true;
            if (element is WebView web && webViews.Add(web))
            {
                web.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName) Load(web);
                };
                Load(web);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Attach(child);
        }

        async void Load(WebView web)
        {
            // Only a UrlWebViewSource with a URL is fetched. An HTML source, which a real web view
            // would display, is ignored.
            if (!(web.Source is UrlWebViewSource source) || string.IsNullOrEmpty(source.Url)) return;
            var result = WebNavigationResult.Failure;
            string status;
            try
            {
                // A plain GET stands in for the page load. Nothing is rendered, no Navigating
                // event comes before Navigated, and only the status code decides Success or
                // Failure.
                using (var response = await http.GetAsync(source.Url))
                {
                    status = ((int)response.StatusCode).ToString();
                    if (response.IsSuccessStatusCode) result = WebNavigationResult.Success;
                }
            }
            catch (Exception e)
            {
                status = e.Message;
            }
            Emit("web: " + source.Url + " -> " + status);
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, source.Url, result));
        }

        /// <summary>Waits until the UI queue is empty and no request or operation is in flight,
        /// except those waiting for an open alert.</summary>
        public void WaitIdle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            int calm = 0;
            while (calm < 3)
            {
                if (DateTime.UtcNow > deadline)
                {
                    Emit("timeout: the app is still busy");
                    return;
                }
                Thread.Sleep(15);
                bool idle = UiThread.Instance.QueueEmpty && Server.InFlight == 0
                    && (UiThread.Instance.Operations <= 0 || OpenAlerts > 0);
                calm = idle ? calm + 1 : 0;
            }
        }

        /// <summary>The pages on screen, outermost first: the navigation page, the flyout page and
        /// the page shown in it.</summary>
        public List<Page> Chain()
        {
            var chain = new List<Page>();
            for (Page page = App.MainPage; page != null;)
            {
                chain.Add(page);
                page = page is NavigationPage navigation ? navigation.CurrentPage
                    : page is FlyoutPage flyout ? (flyout.IsPresented ? flyout.Flyout : flyout.Detail) : null;
            }
            return chain;
        }

        public Page Screen => Ui(() => Chain().Last());

        public string ScreenName => Ui(() => string.Join("/", Chain().Where(p => !(p is NavigationPage)).Select(p => p.GetType() == typeof(ContentPage) ? p.Title : p.GetType().Name)));

        /// <summary>The visible elements of a page, in order.</summary>
        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is TableView table) children = table.Root.SelectMany(section => section);
            if (element is ViewCell cell) children = new[] { cell.View };
            if (element is ListView || children.Any(c => c is Page)) yield break;
            foreach (var child in children.ToList())
                foreach (var item in Visible(child)) yield return item;
        }

        Element Find(string name)
        {
            var chain = Chain();
            var places = new List<Page> { chain.Last() };
            places.AddRange(chain.OfType<FlyoutPage>().Select(f => f.Flyout));
            return places.SelectMany(Visible).FirstOrDefault(e => e.StyleId == name || e is Button b && b.Text == name);
        }

        static string ItemText(ListView list, object item)
        {
            if (list.ItemTemplate == null) return item?.ToString();
            var cell = (Cell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            if (cell is TextCell text) return text.Text + " " + text.Detail;
            return string.Join(" ", Visible(cell).OfType<Label>().Select(l => l.Text?.Replace("\r\n", " ").Replace("\n", " ")));
        }

        IEnumerable<string> Show()
        {
            yield return "screen: " + ScreenName;
            foreach (var e in Visible(Chain().Last()))
            {
                switch (e)
                {
                    case Label label: yield return "label: " + label.Text; break;
                    case Entry entry: yield return "entry " + entry.StyleId + ": " + entry.Text; break;
                    case Editor editor: yield return "editor " + editor.StyleId + ": " + editor.Text; break;
                    case Switch sw: yield return "switch " + sw.StyleId + ": " + (sw.IsToggled ? "on" : "off"); break;
                    case SwitchCell cell: yield return "switch " + cell.StyleId + " (" + cell.Text + "): " + (cell.On ? "on" : "off") + (cell.IsEnabled ? "" : ", disabled"); break;
                    case Picker picker: yield return "picker " + picker.StyleId + ": " + picker.SelectedItem + " [" + string.Join(", ", picker.Items.Select((t, i) => i + ": " + t)) + "]"; break;
                    case ListView list:
                        yield return "list " + list.StyleId + ":";
                        int index = 0;
                        foreach (var item in list.ItemsSource ?? new object[0]) yield return "  " + index++ + ": " + ItemText(list, item);
                        break;
                    case Button button: yield return "button: " + button.Text; break;
                    case ActivityIndicator _: yield return "busy"; break;
                    case WebView web: yield return "web view: " + (web.Source as UrlWebViewSource)?.Url; break;
                }
            }
        }

        /// <summary>Runs one typed command, waits until the app is idle and returns what the phone
        /// printed.</summary>
        public List<string> Do(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var output = new List<string>();
            if (words.Length == 0) return output;
            string rest = words.Length > 1 ? command.Trim().Substring(words[0].Length).Trim() : "";
            string arg = words.Length > 2 ? words[2] : "";
            try
            {
                Ui(() =>
                {
                    output.AddRange(Run(words[0], rest, words.Length > 1 ? words[1] : "", arg));
                    return 0;
                });
            }
            catch (InvalidOperationException e)
            {
                output.Add("error: " + e.Message);
            }
            WaitIdle();
            lock (events)
            {
                output.AddRange(events);
                events.Clear();
            }
            lock (Launcher.Opened)
            {
                output.AddRange(Launcher.Opened.Select(uri => "launch: " + uri));
                Launcher.Opened.Clear();
            }
            var screen = ScreenName;
            if (screen != lastScreen && words[0] != "show") output.Add("screen: " + screen);
            lastScreen = screen;
            return output;
        }

        IEnumerable<string> Run(string verb, string rest, string name, string arg)
        {
            switch (verb)
            {
                case "show":
                    return Show().ToList();
                case "type":
                    switch (Find(name))
                    {
                        case Entry entry: entry.Text = arg; break;
                        case Editor editor: editor.Text = arg; break;
                        default: return new[] { "no entry " + name };
                    }
                    break;
                case "tap":
                    if (!(Find(rest) is Button button)) return new[] { "no button " + rest };
                    ((IButtonController)button).SendClicked();
                    break;
                case "pick":
                    if (!(Find(name) is Picker picker)) return new[] { "no picker " + name };
                    picker.SelectedIndex = int.Parse(arg);
                    break;
                case "switch":
                    switch (Find(name))
                    {
                        case Switch sw: sw.IsToggled = arg == "on"; break;
                        case SwitchCell cell: cell.On = arg == "on"; break;
                        default: return new[] { "no switch " + name };
                    }
                    break;
                case "select":
                    if (!(Find(name) is ListView list)) return new[] { "no list " + name };
                    list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(int.Parse(arg));
                    break;
                case "yes":
                case "ok":
                case "no":
                    AlertArguments alert;
                    lock (alerts)
                    {
                        if (alerts.Count == 0) return new[] { "no alert open" };
                        alert = alerts[0];
                        alerts.RemoveAt(0);
                    }
                    // The oldest open alert is answered first. Yes and ok both give true, and no
                    // gives false.
                    alert.SetResult(verb != "no");
                    break;
                case "sleep":
                    // Sleep and resume are raised directly on the App; the app never actually
                    // leaves the screen.
                    App.SendSleep();
                    break;
                case "resume":
                    App.SendResume();
                    break;
                case "notify":
                    CrossFirebasePushNotification.Current.Deliver(name, arg);
                    break;
                default:
                    return new[] { "unknown command: " + verb };
            }
            return new string[0];
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            CrossFirebasePushNotification.Current.SubscriptionChanged -= OnSubscription;
            UiThread.Instance.Crashed -= OnCrash;
        }
    }
}
