using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Device;
using TELVERIX.DataAccess.Login;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVERIX.Tests
{
    /// <summary>
    /// The app's classes keep their state in statics (data folder, caches, services), so every
    /// in-process test shares one app, started on the phone stand-in as the device program does
    /// (its [Application] class, Setup.Initialize), with its own data folder, talking to one
    /// replacement server. No activity is launched.
    /// </summary>
    static class TestApp
    {
        static readonly Lazy<string> _DataDir = new Lazy<string>(Start);
        static TestServer _Server;

        public static string DataDir => _DataDir.Value;

        public static TestServer Server
        {
            get
            {
                _ = DataDir;
                return _Server;
            }
        }

        /// <summary>
        /// Signs in as the startup screen does, with a code from the shared server.
        /// </summary>
        public static async Task SignInAsync()
        {
            var (code, redirectUri) = await Server.GetAuthorizationCodeAsync();
            await new LoginQuery(code, redirectUri).ExecuteAsync();
        }

        static string Start()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "telverix-tests-" + Guid.NewGuid().ToString("N"));
            _Server = TestServer.StartAsync().GetAwaiter().GetResult();
            Phone.Boot(dataDir, new[] { "ServerRoot=" + _Server.Root, "AccountsRoot=" + _Server.Root });
            new Thread(Phone.Run) { IsBackground = true }.Start();
            // Returns once the application has started.
            Phone.OnMainThread(() => { });
            return dataDir;
        }
    }
}
