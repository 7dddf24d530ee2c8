/*
 * Five font-size choices, ordered from ExtraSmall up to Bigger.
 */
namespace TELVERIX.Models
{
    public enum TelverixFontSize
    {
        ExtraSmall,
        Small,
        Normal,
        Big,
        Bigger
    }
}
