/*
 * Lists a channel's videos in a RecyclerView built from the view model's flattened list of (group,
 * video, channel) tuples, with rows for a channel header, video groups, single videos and ads. The
 * fragment listens to the shared ChannelViewModel: a new flattened list creates or updates the
 * adapter, the loading flag switches the loader and the scroll button, and a ChannelInfo change
 * rebinds the first row. After each adapter update it counts back from the end of the list to find
 * the next unseen video, and the scroll listener shows the scroll button only while that row lies
 * below the visible area; tapping the button scrolls to it. Video rows subscribe weakly to their
 * own view model to keep the seen checkbox and the loader in step, and ticking the checkbox writes
 * IsSeen back.
 */
using System;

using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Plugin.CurrentActivity;
using TELVERIX.Droid.Controls;
using TELVERIX.Droid.Helpers;
using TELVERIX.Helpers.Helpers;
using TELVERIX.Helpers.IOC;
using TELVERIX.Helpers.WeakSubscription;
using TELVERIX.ViewModels;

using System.ComponentModel;
using Android.Widget;
using Square.Picasso;
using GoogleAnalytics;
using TELVERIX.Domain;
using TELVERIX.Enumerables;
using TELVERIX.Services;
using System.Collections.Generic;
using System.Linq;



namespace TELVERIX.Droid.Views.Channel
{
    /// <summary>
    /// Shows or hides the scroll-to-next button on every scroll, comparing the target row with the
    /// last visible row.
    /// </summary>
    internal class VideosRecyclerViewScrollListener : Android.Support.V7.Widget.RecyclerView.OnScrollListener
    {
        /// <summary>
        /// Written by the fragment after each adapter update; any value of zero or below, such as
        /// the -1 set when there are no groups, keeps the button hidden.
        /// </summary>
        public int PositionOfNextToSeeItem { get; internal set; }

        readonly Android.Support.V7.Widget.LinearLayoutManager _layoutManager;

        readonly View _scrollToNextView;

        public VideosRecyclerViewScrollListener(Android.Support.V7.Widget.RecyclerView recyclerView, View scrollToNextView)
        {
            // The layout manager is read once here, so the RecyclerView must already have its
            // LinearLayoutManager; with none, the button is hidden on every scroll.
            _layoutManager = recyclerView.GetLayoutManager() as Android.Support.V7.Widget.LinearLayoutManager;
            this._scrollToNextView = scrollToNextView;
        }

        public override void OnScrolled(Android.Support.V7.Widget.RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            if (_layoutManager != null && PositionOfNextToSeeItem > 0)
            {
                int visibleItemCount = recyclerView.ChildCount;
                int totalItemCount = recyclerView.GetAdapter().ItemCount;

                int firstVisibleItemPosition = _layoutManager.FindFirstVisibleItemPosition();

                var lastVisibleItemPosition = _layoutManager.FindLastVisibleItemPosition();
                // Visible only while the target is below the screen: with the target at 12 and the
                // last visible row at 8 the button shows, and once row 12 comes into view it is
                // gone.
                if (PositionOfNextToSeeItem > lastVisibleItemPosition)
                {
                    _scrollToNextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    _scrollToNextView.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                _scrollToNextView.Visibility = ViewStates.Gone;
            }
        }
    }


    public class Channel_VideoListFragment : Fragment
    {
		/// <summary>
		/// Taken from ChannelActivity in OnCreateView and fetched again in OnResume if it is
		/// missing.
		/// </summary>
		private ChannelViewModel _viewModel;
		private Android.Support.V7.Widget.RecyclerView _recyclerView;
        
		private View _mainLoader;
        private VideosRecyclerViewScrollListener _scrollListener;
        /// <summary>
        /// Mirrors the listener's target so the button click can scroll without asking the
        /// listener.
        /// </summary>
        private int _positionOfNextToSeeItem;

		private View _scrollToLastSeenButton;

		override
		public View OnCreateView(LayoutInflater inflater, ViewGroup container,
								 Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			View view = inflater.Inflate(Resource.Layout.Channel_VideoListFragment, null);

			_viewModel = (Activity as ChannelActivity).ViewModel;
			// Removed before it is added, so a view recreated without a destroy keeps one handler;
			// OnDestroy removes it.
			_viewModel.PropertyChanged -= ViewModel_PropertyChanged;
			_viewModel.PropertyChanged += ViewModel_PropertyChanged;

            _scrollToLastSeenButton = view.FindViewById<View>(Resource.Id.recycler_scrollToLastSeenEpisode_button);

            _scrollToLastSeenButton.Clickable = true;
            _scrollToLastSeenButton.Click += _scrollToLastSeenButton_Click;

            _mainLoader = view.FindViewById(Resource.Id.ShowDetails_mainLoader);

			// Must run after the loader and the button are found, since it sets the visibility of
			// both.
			ComputeLoaderVisibility();

			_recyclerView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.episodes_recycler);
			_recyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Activity));

			// Created after SetLayoutManager because the listener's constructor reads the layout
			// manager.
			_scrollListener = new VideosRecyclerViewScrollListener(_recyclerView, _scrollToLastSeenButton);
			_recyclerView.AddOnScrollListener(_scrollListener);

			// Runs after the listener exists, because computing the next unseen position writes
			// into it.
			SetEpisodeRecyclerAdapter();

			return view;
		}

		override
		public void OnResume()
		{
			base.OnResume();

			if (_viewModel == null)
			{
				_viewModel = ((ChannelActivity)Activity).ViewModel;
			}
		}

        private void _scrollToLastSeenButton_Click(object sender, EventArgs e)
        {
            // The click is logged as an analytics event before scrolling.
            EasyTracker.GetTracker().SendEvent("action", "OnScollToLastSeenEpisodeClicked", "fromVideoList", 0);

            try
            {
                _recyclerView.ScrollToPosition(_positionOfNextToSeeItem);
            }
            catch (Exception ex)
            {
                // The failure is reported to analytics and then rethrown to the caller.
                TELVERIX.Services.ErrorManagementService.RecordExceptionForAnalytic(ex, "Channel_VideoListFragment", "_scrollToLastSeenButton_Click");
                throw;
            }
        }

        /// <summary>
        /// Counts rows from the end of the list: groups, and the videos in each, are walked last to
        /// first, each seen video and each finished group adds one, and the count stops at the
        /// first unseen video. The position is the adapter count minus that count. For example, with 10 rows where the last
        /// group has 3 seen videos and the unseen one sits in the group before, counter reaches 5
        /// and the position is 5.
        /// </summary>
        private void ComputePositionOfNextToSeeItem()
        {
            try
            {
                if (_viewModel.VideosGroups == null)
                {
                    // With no groups the position is -1 in both places, which keeps the scroll
                    // button hidden.
                    _scrollListener.PositionOfNextToSeeItem = _positionOfNextToSeeItem = -1;
                    return;
                }

                int counter = 1;

                // ToList makes a new list, so Reverse changes only that copy and not the view
                // model's collection.
                var cachedList = _viewModel.VideosGroups.ToList();
                cachedList.Reverse();

                bool stop = false;

                for (int i = 0; i < cachedList.Count; i++)
                {
                    var season = cachedList[i];

                    for (int j = 0; j < season.Count; j++)
                    {
                        var epi = season[season.Count - 1 - j];

                        if (!epi.IsSeen)
                        {
                            stop = true;
                            break;
                        }

                        counter++;
                    }

					if (stop)
					{
						break;
					}

					// Counts the group's own row once all its videos were seen; if every video in
					// every group is seen, for two groups of two videos, the counter ends at 1 + 4
					// + 2 = 7.
					counter++;
                }

                var recyclerAdapter = _recyclerView?.GetAdapter();

                // Without an adapter the earlier position is kept.
                if (recyclerAdapter != null)
                {
                    _scrollListener.PositionOfNextToSeeItem = _positionOfNextToSeeItem = recyclerAdapter.ItemCount - counter;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to analytics and swallowed, so the adapter update that
                // called this still completes.
                TELVERIX.Services.ErrorManagementService.RecordExceptionForAnalytic(ex, "ShowDetails_0_EpisodeListFragment", "ComputePositionOfNextToSeeItem");
            }
        }

		private void ComputeLoaderVisibility()
		{
			// The loader and the scroll button are always set opposite; once loading ends the
			// button shows until the next scroll lets the listener decide.
			_mainLoader.Visibility = _viewModel.IsLoadingVideos ? ViewStates.Visible : ViewStates.Gone;
			_scrollToLastSeenButton.Visibility = _viewModel.IsLoadingVideos ? ViewStates.Gone : ViewStates.Visible;
		}

		override
		public void OnDestroy()
		{
			if (_viewModel != null)
			{
				// Detaches from the view model, which outlives this fragment through the activity.
				_viewModel.PropertyChanged -= ViewModel_PropertyChanged;
			}

			base.OnDestroy();
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A new flattened list replaces the adapter data, which also recomputes the next
				// unseen position.
				case nameof(_viewModel.FlattenedVideoGroups):
					SetEpisodeRecyclerAdapter();
					break;

				case nameof(_viewModel.IsLoadingVideos):
					ComputeLoaderVisibility();
					break;

				case nameof(_viewModel.ChannelInfo):
					(_recyclerView?.GetAdapter() as ShowDetailsEpisodeListRecyclerAdapter).NotifyItemChanged(0);
					break;
			}
		}

		private void SetEpisodeRecyclerAdapter()
		{
			var recyclerAdapter = _recyclerView?.GetAdapter() as ShowDetailsEpisodeListRecyclerAdapter;

			// The first call creates the adapter with the current list; later calls keep the same
			// adapter and swap its data.
			if (recyclerAdapter == null)
			{
				recyclerAdapter = new ShowDetailsEpisodeListRecyclerAdapter(_viewModel.FlattenedVideoGroups);
				_recyclerView.SetAdapter(recyclerAdapter);
			}
			else
			{
				var currentActivity = CrossCurrentActivity.Current.Activity as ChannelActivity;

				// While ChannelActivity has a popup menu shown, the new list is not applied and
				// the rows stay as they are; the position is recomputed anyway.
				if (currentActivity?.DisplayedPopupMenu == null)
					recyclerAdapter.UpdateData(_viewModel.FlattenedVideoGroups);
			}

			ComputePositionOfNextToSeeItem();
		}

		/// <summary>
		/// Maps each tuple to one of four row layouts and binds it through a single view holder
		/// class.
		/// </summary>
		internal class ShowDetailsEpisodeListRecyclerAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
		{
			/// <summary>
			/// Holds the list it was given; replacing it goes through UpdateData so the view is
			/// told to rebind.
			/// </summary>
			List<System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> _data;

			public ShowDetailsEpisodeListRecyclerAdapter(List<System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> getIncomingEpisodesFlattened)
			{
				_data = getIncomingEpisodesFlattened;
			}

			public void UpdateData(List<System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> getIncomingEpisodesFlattened)
			{
				_data = getIncomingEpisodesFlattened;

				// Rebinds every row, since the new list may differ anywhere.
				NotifyDataSetChanged();
			}

			public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
			{
				var viewHolder = (ChannelVideoViewHolder)holder;
				System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel> item = _data[position];
				viewHolder.Fill(item);
			}

			public override int GetItemViewType(int position)
			{
				System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel> item = _data[position];

				// The checks run in this order, so a tuple carrying the channel view model becomes
				// type 2 even when a video is also present; a tuple with only a group gets the
				// base default of 0, the group layout.
				if (item.Item1?.IsAd ?? false)
				{
					return 3;
				}
				else if (item.Item3 != null)
				{
					return 2;
				}
				else if (item.Item2 != null)
				{
					return 1;
				}
				else if (item.Item3 != null)
				{
					return 0;
				}

				return base.GetItemViewType(position);
			}

			public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				switch (viewType)
				{
					case 0:
						var seasonView = LayoutInflater.From(parent.Context).
									Inflate(Resource.Layout.ChSelIt_Channel_VideoListSeasonView, parent, false);

						return new ChannelVideoViewHolder(seasonView, true);

					case 1:
						var episodeView = LayoutInflater.From(parent.Context).
									Inflate(Resource.Layout.ChSelIt_Channel_VideoListEpisodeView, parent, false);

						return new ChannelVideoViewHolder(episodeView, false);

					case 3:
						return new ChannelVideoViewHolder(LayoutInflater.From(parent.Context).
									Inflate(Resource.Layout.ChSelIt_Channel_VideoAllPageAdView, parent, false), isAd: true);

					// Type 2 and any other value inflate the whole-list header.
					default:
						return new ChannelVideoViewHolder(LayoutInflater.From(parent.Context).
									Inflate(Resource.Layout.ChSelIt_Channel_VideoListHeaderWholeView, parent, false), isWholeListHeader: true);
				}
			}

			public override int ItemCount => _data?.Count ?? 0;

			/// <summary>
			/// One holder serves all four layouts; the constructor flags decide which child views
			/// are looked up, and the views of the other layouts stay null.
			/// </summary>
			public class ChannelVideoViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
			{
                public AdControl AdControl { get; }
                public System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel> CurrentItem { get; set; }

				readonly View _wholeView;

				readonly TextView _mainText;
				readonly TextView _airDate;
				readonly AppCompatCheckBox _episodeIsSeenCheckbox;

                readonly ImageView _wholeHeaderImage;
                readonly TextView _wholeHeaderTotalSeasonNumber;
                readonly TextView _wholeHeaderTotalSeasonNumberLabel;
                readonly TextView _wholeHeaderTotalAiredEpisodesLabel;
                readonly TextView _wholeHeaderTotalAiredEpisodes;
                readonly TextView _wholeHeaderTotalEpisodeLeft;
                readonly TextView _wholeHeaderTotalEpisodeLeftLabel;

                public bool IsSeason { get; }

                public bool IsAd { get; }

                /// <summary>
                /// Weak subscription to the bound video's view model; it is replaced on every bind
                /// and released on dispose.
                /// </summary>
                NotifyPropertyChangedEventSubscription _videoViewModelInpcSubscription;

				readonly ImageView _videoThumbnail;
				readonly ImageView _moreActionButton;

				readonly View _episodeLoader;

				public bool IsWholeListHeader { get; }

				public ChannelVideoViewHolder(View view, bool isSeason = false, bool isWholeListHeader = false, bool isAd = false) : base(view)
				{
					IsSeason = isSeason;
					IsWholeListHeader = isWholeListHeader;
                    IsAd = isAd;

					view.Clickable = true;
					// Every row takes taps; View_Click decides by row kind what a tap does.
					view.Click += View_Click;

					_wholeView = view;

                    if (isAd)
                    {
                        // Set only when the inflated root itself is an AdControl; otherwise it
                        // stays null, which Fill allows for.
                        AdControl = view as AdControl;
                    }
                    else if (isSeason)
					{
						_mainText = view.FindViewById<TextView>(Resource.Id.season_row_textViewTitle);
						_moreActionButton = view.FindViewById<ImageView>(Resource.Id.season_row_header_moreButton);

						_moreActionButton.SetImageResource(ThemeHelper.MoreActionDrawable);
					}
					else if (isWholeListHeader)
					{
						_wholeHeaderImage = view.FindViewById<ImageView>(Resource.Id.ShowDetails_header_showImage);

                        int screenWidth = Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
                        // The header image is held to a 16:9 height from the screen width: a
                        // 1080-pixel wide screen gives 1080 * 9 / 16 = 607 pixels.
                        int desiredHeight = screenWidth * 9 / 16;

                        _wholeHeaderImage.SetMinimumHeight(desiredHeight);
                        _wholeHeaderImage.SetMaxHeight(desiredHeight);

                        _wholeHeaderTotalSeasonNumber = view.FindViewById<TextView>(Resource.Id.ShowDetails_header_total_season_number);
                        _wholeHeaderTotalSeasonNumberLabel = view.FindViewById<TextView>(Resource.Id.ShowDetails_header_total_season_number_label);

                        _wholeHeaderTotalAiredEpisodes = view.FindViewById<TextView>(Resource.Id.ShowDetails_header_total_aired_episodes);
                        _wholeHeaderTotalAiredEpisodesLabel = view.FindViewById<TextView>(Resource.Id.ShowDetails_header_total_aired_episodes_label);

                        _wholeHeaderTotalEpisodeLeft = view.FindViewById<TextView>(Resource.Id.ShowDetails_header_total_ep_left);
                        _wholeHeaderTotalEpisodeLeftLabel = view.FindViewById<TextView>(Resource.Id.ShowDetails_header_total_ep_left_label);

                    }
					else
					{
						_videoThumbnail = view.FindViewById<ImageView>(Resource.Id.episode_row_thumbnail);
						_moreActionButton = view.FindViewById<ImageView>(Resource.Id.episode_row_actionButton);
						_moreActionButton.SetImageResource(ThemeHelper.MoreActionDrawable);

						_moreActionButton.Clickable = true;
						_moreActionButton.Click += OnEpisodeMoreAction_Click;
                        
						// The more button of a video row starts hidden, and FillEpisode hides it
						// again on every bind.
						_moreActionButton.Visibility = ViewStates.Gone;

						_episodeLoader = view.FindViewById<View>(Resource.Id.episode_row_loader);

						_mainText = view.FindViewById<TextView>(Resource.Id.episode_row_episodeTitle);
						_mainText.SetMaxLines(3);

						// The second title line is hidden; the first takes up to three lines
						// instead.
						view.FindViewById<TextView>(Resource.Id.episode_row_episodeTitle2).Visibility = ViewStates.Gone;
                        
						_airDate = view.FindViewById<TextView>(Resource.Id.episode_row_airdate);

						_episodeIsSeenCheckbox = view.FindViewById<AppCompatCheckBox>(Resource.Id.episode_row_seenCheckbox);
					}
				}

				private void OnEpisodeMoreAction_Click(object sender, EventArgs e)
				{
				}

				private void View_Click(object sender, EventArgs e)
				{
					// A group row opens ChannelActivity's group menu anchored at its more button;
					// a video row navigates to that video by its id and title.
					if (IsSeason)
					{
						(CrossCurrentActivity.Current.Activity as ChannelActivity)?.DisplayVideoGroupMenu(CurrentItem.Item1, _moreActionButton);
					}
					else if (IsWholeListHeader || IsAd)
					{
						// An ad row's AdControl takes the tap itself.
					}
					else
					{
						VideoInChannelViewModel item = CurrentItem.Item2;

						NavigateToVideoParam pagParam = new NavigateToVideoParam(item.Video.Id, item.Video.Title);

						ServiceLocator.Resolve<INavigationService>().NavigateToVideoPage(pagParam);
					}
				}

				public void Fill(System.Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel> item)
				{
					CurrentItem = item;

                    if (IsAd)
                    {
                        AdControl?.Reload();
                    }
					else if (IsSeason)
					{
						FillSeason(item.Item1);
					}
					else if (IsWholeListHeader)
					{
						FillWholeHeader(item.Item3);
					}
					else
					{
						// Holders are reused for other videos, so the old subscription is disposed
						// before subscribing to the new video; otherwise changes to the previous
						// video would redraw this row.
						if (_videoViewModelInpcSubscription != null)
							_videoViewModelInpcSubscription.Dispose();

						_videoViewModelInpcSubscription = null;

						_videoViewModelInpcSubscription = item.Item2.WeakSubscribe(VideoViewModel_WeakSubscribePropertyChanged);

						FillEpisode(item.Item2);
					}
				}

				protected override void Dispose(Boolean disposing)
				{
					// Releases the subscription so the video view model no longer calls back into
					// a disposed holder.
					base.Dispose(disposing);

					if (_videoViewModelInpcSubscription != null)
						_videoViewModelInpcSubscription.Dispose();

					_videoViewModelInpcSubscription = null;
				}

				void VideoViewModel_WeakSubscribePropertyChanged(object sender, PropertyChangedEventArgs e)
				{
					switch (e.PropertyName)
					{
						case nameof(VideoInChannelViewModel.IsSeen):
							// A seen change only moves the checkbox; a loading change redraws the
							// whole row.
							SetIsSeenCheckbox(((VideoInChannelViewModel)sender).IsSeen);
							break;

						case nameof(VideoInChannelViewModel.IsLoading):
							FillEpisode((VideoInChannelViewModel)sender);
							break;
					}
				}

				private void FillWholeHeader(ChannelViewModel viewModel)
				{
					// The banner is set even without ChannelInfo, in which case a null URL loads
					// the wide placeholder; the counts keep whatever text they had.
					SetWholeImage(viewModel.ChannelInfo?.BannerTvMediumImageUrl, _wholeHeaderImage);

                    if (viewModel.ChannelInfo != null)
                    {
                        _wholeHeaderTotalSeasonNumber.Text = StringFormatHelper.DisplayIntegerPadded(viewModel.ChannelInfo.VideoCount);
                        _wholeHeaderTotalSeasonNumberLabel.Text = viewModel.TotalVideoCountLabel;


                        _wholeHeaderTotalAiredEpisodes.Text = StringFormatHelper.DisplayIntegerPadded(viewModel.ChannelInfo.SubscriberCount);
                        _wholeHeaderTotalAiredEpisodesLabel.Text = viewModel.SubscriberCountLabel;


                        _wholeHeaderTotalEpisodeLeft.Text = StringFormatHelper.DisplayIntegerPadded(viewModel.ChannelInfo.ViewCount);
                        _wholeHeaderTotalEpisodeLeftLabel.Text = viewModel.TotalViewCountLabel;
                    }
				}

				/// <summary>
				/// Shared by the header banner and video thumbnails; the tag groups these requests
				/// under one name in Picasso, and load errors are reported, not rethrown.
				/// </summary>
				private void SetWholeImage(string finalImageUrl, ImageView targetImageView)
				{
					if (string.IsNullOrEmpty(finalImageUrl))
					{
						Picasso.With(_wholeView.Context).Load(ThemeHelper.WidePlaceholder).Into(targetImageView);
					}
					else
					{
						try
						{
							Picasso.With(_wholeView.Context).Load(finalImageUrl).Tag("ChannelVideoViewHolder").Priority(Picasso.Priority.High).Placeholder(ThemeHelper.WidePlaceholder).Fit().Into(targetImageView);
						}
						catch (Exception ex)
						{
							TELVERIX.Services.ErrorManagementService.RecordExceptionForAnalytic(ex, "ChannelVideoViewHolder", "SetWholeImage");
						}
					}
				}

				private void FillEpisode(VideoInChannelViewModel ep)
				{
					_mainText.Text = ep.Video.Title;
					SetWholeImage(ep.Video.ThumbnailMedium, _videoThumbnail);

                    // Every visible state is reset here because a recycled holder may still show
                    // another video's state.
                    _wholeView.Alpha = 1;

                    _episodeIsSeenCheckbox.Visibility = ViewStates.Visible;
                    _moreActionButton.Visibility = ViewStates.Gone;
                    _airDate.Visibility = ViewStates.Gone;

                    SetIsSeenCheckbox(ep.IsSeen);

					// While the video loads, the loader shows and the checkbox and date are hidden
					// but keep their space.
					if (ep.IsLoading)
					{
						_episodeLoader.Visibility = ViewStates.Visible;

                        _episodeIsSeenCheckbox.Visibility = ViewStates.Invisible;
                        _airDate.Visibility = ViewStates.Invisible;
					}
					else
					{
                        _episodeLoader.Visibility = ViewStates.Gone;
					}
				}

				private void SetIsSeenCheckbox(bool epIsSeen)
				{
					// The handler is detached while the box is set from code, so a programmatic
					// change does not write IsSeen back to the view model and redraw the row in
					// turn.
					_episodeIsSeenCheckbox.CheckedChange -= OnEpisodeIsSeenCheckbox_CheckedChange;
					_episodeIsSeenCheckbox.Checked = epIsSeen;
					_episodeIsSeenCheckbox.CheckedChange += OnEpisodeIsSeenCheckbox_CheckedChange;
				}

				private void OnEpisodeIsSeenCheckbox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
				{
					VideoInChannelViewModel ep = CurrentItem?.Item2;

					if (ep != null)
					{
						// A user tick writes IsSeen and redraws the row; if the view model then
						// reports the IsSeen change, the subscription sets the box again with the
						// handler detached, so the update does not loop.
						ep.IsSeen = e.IsChecked;
						FillEpisode(ep);
					}
				}

				private void FillSeason(VideoGroupViewModel group)
				{
					// A group row shows only the group's label.
					_mainText.Text = group.Label;
				}
			}
		}
	}


}
