// Stand-in for the GoogleAnalytics.Core package (not served here): no hit leaves the device;
// the tracker keeps the hits it is sent and writes them to the debug output.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GoogleAnalytics.Core
{
    public class Dimensions
    {
        public Dimensions(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class PlatformInfoProvider
    {
        public string AnonymousClientId { get; set; }
        public Dimensions ScreenResolution { get; set; }
        public string UserAgent { get; set; }
        public string UserLanguage { get; set; }
        public Dimensions ViewPortResolution { get; set; }
    }

    public class TrackerManager
    {
        public TrackerManager(PlatformInfoProvider platformInfoProvider)
        {
        }

        public Tracker GetTracker(string propertyId)
        {
            return new Tracker();
        }
    }

    public class Tracker
    {
        readonly List<string> _hits = new List<string>();

        public string AppName { get; set; }
        public string AppVersion { get; set; }

        /// <summary>
        /// Every hit sent so far, one line each.
        /// </summary>
        public IReadOnlyList<string> Hits
        {
            get { lock (_hits) return _hits.ToArray(); }
        }

        void Send(string hit)
        {
            lock (_hits)
                _hits.Add(hit);
            Debug.WriteLine("[GA] " + hit);
        }

        public void SendEvent(string category, string action, string label, long value)
            => Send($"event {category} | {action} | {label} | {value}");

        public void SendException(string description, bool isFatal)
            => Send($"exception {description} | fatal={isFatal}");

        public void SendTiming(TimeSpan time, string category, string variable, string label)
            => Send($"timing {category} | {variable} | {label} | {time.TotalMilliseconds}ms");

        /// <summary>
        /// Sends the metric as a hit of its own here, unlike the real tracker, which stores it to
        /// go out with the next hits sent.
        /// </summary>
        public void SetCustomMetric(int index, long value)
            => Send($"metric {index} = {value}");
    }
}
