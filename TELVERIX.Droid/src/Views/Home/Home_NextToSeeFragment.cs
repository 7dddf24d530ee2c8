using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using TELVERIX.Droid.Views.Channel;
using TELVERIX.ViewModels;

namespace TELVERIX.Droid.Views.Home
{
    /// <summary>
    /// The next videos to see, grouped by day with ad slots, in the rows of the channel page.
    /// </summary>
    public class Home_NextToSeeFragment : Home_ListFragment
    {
        protected override string DataPropertyName => nameof(HomeViewModel.NextVideoToSeeGroups);
        protected override bool IsLoading => ViewModel.IsLoadingNextVideoToSee;
        protected override bool IsEmpty => ViewModel.IsNextVideoToSeeEmpty;

        protected override RecyclerView.Adapter CreateAdapter() => new Channel_VideoListFragment.ShowDetailsEpisodeListRecyclerAdapter(Rows());

        protected override void UpdateData(RecyclerView.Adapter adapter) => ((Channel_VideoListFragment.ShowDetailsEpisodeListRecyclerAdapter)adapter).UpdateData(Rows());

        /// <summary>
        /// The channel page's rows, without a channel header.
        /// </summary>
        private List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> Rows()
        {
            return ViewModel.NextVideoToSeeGroups?.Select(r => Tuple.Create(r.Item1, r.Item2, (ChannelViewModel)null)).ToList();
        }
    }
}
