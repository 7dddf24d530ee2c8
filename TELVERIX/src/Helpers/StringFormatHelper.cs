using System.Globalization;

namespace TELVERIX.Helpers.Helpers
{
    public static class StringFormatHelper
    {
        /// <summary>
        /// At least two digits: 5 gives "05", 123 gives "123".
        /// </summary>
        public static string DisplayIntegerPadded(long value)
        {
            return value.ToString("00", CultureInfo.InvariantCulture);
        }
    }
}
