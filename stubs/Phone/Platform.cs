// Stand-in for the Xamarin.Forms platform of the phone: the services Xamarin.Forms core asks the
// platform for (main thread, timers, system resources, application properties store). Nothing is
// drawn: sizes are zero and the theme is the default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObroZa.Stubs
{
    public sealed class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiThread.Instance.IsUiThread;
        public string RuntimePlatform => "Phone";
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => UiThread.Instance.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => new[] { typeof(App).Assembly, typeof(Application).Assembly, GetType().Assembly };

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Fixed at 14 for every named size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws, where a real platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.TryOpenAsync(uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// Every view measures zero, where a real platform measures its native control against the
        /// constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    sealed class PhoneTicker : Ticker
    {
        /// <summary>
        /// Both are empty, so this ticker never fires and animations never advance, unlike a real
        /// platform ticker.
        /// </summary>
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The phone's store of Application.Properties, kept in memory.</summary>
    public sealed class PropertiesStore : IDeserializer
    {
        public static readonly Dictionary<string, object> Saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (Saved) return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(Saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (Saved)
            {
                Saved.Clear();
                foreach (var pair in properties) Saved[pair.Key] = pair.Value;
            }
            return Task.CompletedTask;
        }
    }
}
