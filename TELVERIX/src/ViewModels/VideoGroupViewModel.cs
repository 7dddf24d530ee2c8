/*
 * Header of one date group in the home list. An empty or null Label marks an ad placeholder, and
 * HomeViewModel creates those with a null label. Data points back to the keyed list that holds
 * this header.
 */
using TELVERIX.Domain;
using TELVERIX.Enumerables;
using TELVERIX.MVVM;

namespace TELVERIX.ViewModels
{
    public class VideoGroupViewModel : BindableBase
    {
        public string Label { get; set; }

        public VideoGroupViewModel(string label)
        {
            Label = label;
        }

        public KeyedList<VideoGroupViewModel, VideoInChannelViewModel> Data { get; internal set; }

        public bool DisplayLabelInstead { get; set; }

        public string DayName { get; set; }
        public string DayInMonth { get; set; }
        public string Year { get; set; }
        public string DayBeforeDateLabel { get; set; }

        public bool IsAd => string.IsNullOrEmpty(Label);
    }
}
