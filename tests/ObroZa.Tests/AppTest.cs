using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObroZa.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObroZa.Tests
{
    /// <summary>Each test gets a fresh phone (empty keychain, a new App) and its own server
    /// stand-in on a free port, with the sample data or an edited copy of it.</summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly CoopServer Server;
        protected readonly Phone Phone;

        protected AppTest(Func<string, string> editData = null)
        {
            var data = Path.Combine(AppContext.BaseDirectory, "data.json");
            if (editData != null)
            {
                var edited = Path.GetTempFileName();
                File.WriteAllText(edited, editData(File.ReadAllText(data)));
                data = edited;
            }
            Server = new CoopServer(data);
            Server.Start();
            Phone = new Phone(Server);
        }

        /// <summary>Runs the commands in order and returns everything they printed.</summary>
        protected List<string> Do(params string[] commands) => commands.SelectMany(Phone.Do).ToList();

        protected List<string> SignIn(string email = "member@example.com", string password = "Secret123") =>
            Do("type Email " + email, "type Password " + password, "tap Sign In", "yes", "yes");

        protected string Screen => Phone.ScreenName;

        protected static string Stored(string key) => Xamarin.Essentials.SecureStorage.GetAsync(key).GetAwaiter().GetResult();

        protected static string Alert(List<string> lines) => lines.FirstOrDefault(l => l.StartsWith("alert: "));

        public void Dispose()
        {
            Phone.Dispose();
            Server.Dispose();
        }
    }
}
