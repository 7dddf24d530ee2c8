using System.Collections.Generic;

namespace TELVERIX.Helpers
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Short text such as "1h 2min 3s": zero parts are left out, seconds only when asked.
        /// </summary>
        public static string ToSmallHumanReadableTimeSpanString(this System.TimeSpan timeSpan, bool withSeconds)
        {
            var parts = new List<string>();
            if (timeSpan.Days > 0) parts.Add(timeSpan.Days + "d");
            if (timeSpan.Hours > 0) parts.Add(timeSpan.Hours + "h");
            if (timeSpan.Minutes > 0) parts.Add(timeSpan.Minutes + "min");
            if (withSeconds && timeSpan.Seconds > 0) parts.Add(timeSpan.Seconds + "s");
            return parts.Count > 0 ? string.Join(" ", parts) : (withSeconds ? "0s" : "0min");
        }
    }
}
