using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVERIX.Tests
{
    /// <summary>
    /// The app's classes keep their state in statics (data folder, caches, services), so every
    /// in-process test shares one started app with its own data folder.
    /// </summary>
    static class TestApp
    {
        static readonly Lazy<string> _DataDir = new Lazy<string>(Start);

        public static string DataDir => _DataDir.Value;

        static string Start()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "telverix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            // Settings and the seen-videos store sit under HOME, as on the device.
            Environment.SetEnvironmentVariable("HOME", dataDir);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ServerRoot", "http://127.0.0.1:9/");
            DataAccess.Infra.StandardQueryBase.SetAppValues(dataDir, "client", "secret", null);
            return dataDir;
        }
    }
}
