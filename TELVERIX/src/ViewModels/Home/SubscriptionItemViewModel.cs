/*
 * Adapts one InfoOnHome record for the home list, exposing its title and a subtitle that says
 * either that everything is seen or how many videos remain.
 */
using TELVERIX.Domain;

namespace TELVERIX.ViewModels.Home
{
    public class SubscriptionItemViewModel : TELVERIX.MVVM.BindableBase
    {
        public InfoOnHome InfoOnHome { get; set; }

        public string Title { get { return InfoOnHome.Title; } }

        public string Subtitle
        {
            get
            {
                if (InfoOnHome.IsFullySeen)
                {
                    return Strings.Home_SubscriptionSubTitle_AllSeen;
                }

                // The second argument is "s" only when more than one video remains, so 1 gives "1
                // video" and 3 gives "3 videos".
                return string.Format(Strings.Home_SubscriptionSubTitle_ToWatchFormat, InfoOnHome.VideoLeftToWatch, (InfoOnHome.VideoLeftToWatch > 1 ? "s" : ""));
            }
        }

        public SubscriptionItemViewModel(InfoOnHome infoOnHome)
        {
            InfoOnHome = infoOnHome;
        }
    }
}
