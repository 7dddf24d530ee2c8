using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TELVERIX.Tests
{
    /// <summary>
    /// The phone program, run as a user runs it: its own process and data folder, pointed at a
    /// replacement server, driven by its commands.
    /// </summary>
    sealed class DeviceProcess : IDisposable
    {
        readonly Process _process;
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public string DataDir { get; }

        /// <summary>
        /// Everything the phone printed so far, toasts and dialogs included.
        /// </summary>
        public List<string> Printed { get; } = new List<string>();

        public DeviceProcess(TestServer server, string dataDir = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "telverix-device-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--data-dir", DataDir,
                "--setting", "ServerRoot=" + server.Root, "--setting", "AccountsRoot=" + server.Root })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            new Thread(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                    _lines.Add(line);
                _lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs a command and returns what the phone printed until it was done.
        /// </summary>
        public string Run(string command)
        {
            _process.StandardInput.WriteLine(command);
            var output = new List<string>();
            foreach (var line in _lines.GetConsumingEnumerable())
            {
                if (line == ">")
                    return string.Join("\n", output);
                output.Add(line);
                Printed.Add(line);
            }
            throw new InvalidOperationException("The phone stopped:\n" + string.Join("\n", Printed));
        }

        /// <summary>
        /// The screen once it meets the condition (the app works in the background meanwhile), or
        /// the last one after the timeout.
        /// </summary>
        public string ScreenWhen(Func<string, bool> done, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var screen = Run("screen");
                if (done(screen) || watch.ElapsedMilliseconds > timeoutMs)
                    return screen;
                Run("wait 200");
            }
        }

        public string WaitForScreen(string text, int timeoutMs = 30000)
        {
            var screen = ScreenWhen(s => s.Contains(text), timeoutMs);
            Assert.True(screen.Contains(text), "The screen never showed \"" + text + "\":\n" + screen);
            return screen;
        }

        /// <summary>
        /// The N (from 1) to tap the visible view with that id whose line shows the text.
        /// </summary>
        public static int Nth(string screen, string id, string text) =>
            screen.Split('\n').Where(l => l.Contains("#" + id + " ")).ToList().FindIndex(l => l.Contains(text)) + 1;

        public string SeenStorePath => Path.Combine(DataDir, ".local", "share", "firebase-database.json");

        public void Dispose()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(5000))
                _process.Kill();
            _process.Dispose();
        }
    }
}
