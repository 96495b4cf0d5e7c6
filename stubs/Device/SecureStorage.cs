// Stand-in for Xamarin.Essentials.SecureStorage: the phone's keychain, kept in memory.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly ConcurrentDictionary<string, string> store = new ConcurrentDictionary<string, string>();

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(store.TryGetValue(key, out var value) ? value : null);

        /// <summary>
        /// A null value is stored here; Xamarin.Essentials throws ArgumentNullException instead.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            store[key] = value;
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => store.TryRemove(key, out _);

        public static void RemoveAll() => store.Clear();
    }
}
