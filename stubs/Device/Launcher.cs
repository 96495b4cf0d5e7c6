// Stand-in for Xamarin.Essentials.Launcher: the phone's dialer and mail app. It records each URI
// it is asked to open, so the shell can print it, and reports that an app took it.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static readonly List<string> Opened = new List<string>();

        public static Task<bool> TryOpenAsync(string uri)
        {
            lock (Opened) Opened.Add(uri);
            return Task.FromResult(true);
        }
    }
}
