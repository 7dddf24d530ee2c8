using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVERIX.Tests
{
    /// <summary>
    /// The app's classes keep their state in statics (data folder, caches, services), so every
    /// in-process test shares one started app with its own data folder, talking to one
    /// replacement server.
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

        static string Start()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "telverix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            // Settings and the seen-videos store sit under HOME, as on the device.
            Environment.SetEnvironmentVariable("HOME", dataDir);
            _Server = TestServer.StartAsync().GetAwaiter().GetResult();
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ServerRoot", _Server.Root);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("AccountsRoot", _Server.Root);
            DataAccess.Infra.StandardQueryBase.SetAppValues(dataDir, "client", "secret", null);
            return dataDir;
        }
    }
}
