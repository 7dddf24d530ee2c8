/*
 * Measures elapsed time from construction and sends it as analytics timings. TraceSinceLast sends
 * the interval since the previous trace, and Dispose sends the total under the constructor's name,
 * so a using block times its body.
 */
using System;
using System.Diagnostics;
using GoogleAnalytics;
using GoogleAnalytics.Core;

namespace TELVERIX.Common
{
    class PerfMonitorToGA : IDisposable
    {
        private readonly string _name;
        internal readonly Stopwatch StopWatch;
        private long _lastTrace;

        public PerfMonitorToGA(string name)
        {
            _name = name;
            StopWatch = new Stopwatch();
            StopWatch.Start();
        }


        /// <summary>
        /// The first call measures from start. Traces at 300 ms and then 750 ms send 300 and then
        /// 450.
        /// </summary>
        public void TraceSinceLast(string traceName)
        {
            var totalMsSinceStart = StopWatch.ElapsedMilliseconds;
            var elapsedMsSinceLastTrace = totalMsSinceStart - _lastTrace;

            EasyTracker.GetTracker().SendTiming(TimeSpan.FromMilliseconds(elapsedMsSinceLastTrace), traceName, traceName, traceName);

            _lastTrace = totalMsSinceStart;
        }

        public void Dispose()
        {
            StopWatch.Stop();

            EasyTracker.GetTracker().SendTiming(TimeSpan.FromMilliseconds(StopWatch.ElapsedMilliseconds), _name, _name, _name);
        }
    }
}
