using System;
using System.ComponentModel;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TELVERIX.Droid.Views.Channel;
using TELVERIX.ViewModels;

namespace TELVERIX.Droid.Views.Home
{
    /// <summary>
    /// The next videos to see, grouped by day with ad slots, in the rows of the channel page.
    /// </summary>
    public class Home_NextToSeeFragment : Fragment
    {
        private HomeViewModel _viewModel;
        private RecyclerView _recyclerView;
        private View _loader;
        private TextView _emptyText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.Home_ListFragment, null);
            _viewModel = ((HomeActivity)Activity).ViewModel;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            _loader = view.FindViewById(Resource.Id.home_loader);
            _emptyText = view.FindViewById<TextView>(Resource.Id.home_emptyText);
            _emptyText.Text = Strings.Global_NothingToDisplay;
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.home_recycler);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            _recyclerView.SetAdapter(new Channel_VideoListFragment.ShowDetailsEpisodeListRecyclerAdapter(Rows()));
            ComputeVisibility();
            return view;
        }

        public override void OnDestroy()
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// The channel page's rows, without a channel header.
        /// </summary>
        private System.Collections.Generic.List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> Rows()
        {
            return _viewModel.NextVideoToSeeGroups?.Select(r => Tuple.Create(r.Item1, r.Item2, (ChannelViewModel)null)).ToList();
        }

        private void ComputeVisibility()
        {
            _loader.Visibility = _viewModel.IsLoadingNextVideoToSee ? ViewStates.Visible : ViewStates.Gone;
            _emptyText.Visibility = _viewModel.IsNextVideoToSeeEmpty ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(HomeViewModel.NextVideoToSeeGroups):
                    ((Channel_VideoListFragment.ShowDetailsEpisodeListRecyclerAdapter)_recyclerView.GetAdapter()).UpdateData(Rows());
                    break;
                case nameof(HomeViewModel.IsLoadingNextVideoToSee):
                case nameof(HomeViewModel.IsNextVideoToSeeEmpty):
                    ComputeVisibility();
                    break;
            }
        }
    }
}
