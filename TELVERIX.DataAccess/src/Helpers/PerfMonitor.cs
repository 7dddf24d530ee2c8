using System;
using System.Diagnostics;

namespace TELVERIX.Helpers
{
    /// <summary>
    /// Times a scope from construction until Dispose and writes the steps and the total to the
    /// debug output.
    /// </summary>
    public class PerfMonitor : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _stopWatch = Stopwatch.StartNew();
        private long _lastTrace;

        public PerfMonitor(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Writes the time since the previous trace, or since start for the first one.
        /// </summary>
        public void TraceSinceLast(string traceName)
        {
            var totalMsSinceStart = _stopWatch.ElapsedMilliseconds;
            Debug.WriteLine($"[PERF] {_name} - {traceName}: {totalMsSinceStart - _lastTrace} ms");
            _lastTrace = totalMsSinceStart;
        }

        public void Dispose()
        {
            _stopWatch.Stop();
            Debug.WriteLine($"[PERF] {_name}: {_stopWatch.ElapsedMilliseconds} ms");
        }
    }
}
