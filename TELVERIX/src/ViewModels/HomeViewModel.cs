/*
 * Fills the home screen's two panels: a flat list of unwatched videos grouped by publish date,
 * with ad placeholder groups mixed in, and the user's subscriptions split into three status
 * groups. The constructor starts loading the user's name for the welcome header, attaches handlers
 * for video-seen changes, new channel subscriptions and the end of a sync, and then starts a sync.
 * Each handler sets _notUpToDate and reloads both panels only while the user is on the page.
 * Otherwise the reload waits until the page is reached again by Back navigation. Each loader runs
 * under its own AsyncLock, so overlapping triggers run one after another. Each loader records any
 * failure and always clears its loading flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TELVERIX.AsyncHelpers;
using TELVERIX.Common;
using TELVERIX.DataAccess;
using TELVERIX.Domain;
using TELVERIX.Enumerables;
using TELVERIX.Helpers.IOC;
using TELVERIX.MVVM.NavigationFramework;
using TELVERIX.Services;
using TELVERIX.ViewModels.Home;

namespace TELVERIX.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by every change handler and cleared only when LoadSubscriptionsAsync succeeds. A
        /// failed reload therefore leaves it set, and the next Back navigation tries again.
        /// </summary>
        private bool _notUpToDate;

        public string WelcomeHeaderText
        {
            get { return _welcomeHeaderText; }
            set { SetProperty(ref _welcomeHeaderText, value); }
        }
        private string _welcomeHeaderText = Strings.Home_WelcomeHeaderAnonymous;

        /// <summary>
        /// Makes overlapping LoadNextEpisodesAsync calls queue instead of interleaving, so each
        /// reload finishes building and assigning its list before the next one reads the flags.
        /// </summary>
        private readonly AsyncLock _loadNextVideoToSeeAsyncLock = new AsyncLock();
 

        // NEXT VIDEOS TO SEE


        private bool _isNextVideoToSeeFullyLoaded;
        private bool _isLoadingNextVideoToSee;
        private bool _isNextVideoToSeeEmpty;

        public HomeViewModel()
        {
            // Not awaited. InitAsync catches its own exceptions, so the constructor continues
            // while the user query is still running.
            InitAsync();
            VideoSeenManager.VideoSeenChanged -= VideoSeenManager_VideoSeenChanged;
            VideoSeenManager.VideoSeenChanged += VideoSeenManager_VideoSeenChanged;

            ChannelSubscriptionManager.ChannelSubscribed -= ChannelSubscriptionManager_ChannelSubscribed;
            ChannelSubscriptionManager.ChannelSubscribed += ChannelSubscriptionManager_ChannelSubscribed;

            SynchronizationService.SynchronisationEnded -= SynchronizationService_SynchronisationEnded;
            SynchronizationService.SynchronisationEnded += SynchronizationService_SynchronisationEnded;

            SynchronizationService.Instance.StartAsync(false, false);

            // Before the first sync the subscriptions spinner shows at once. It is cleared only by
            // the finally block of LoadSubscriptionsAsync, which runs when the sync-ended handler
            // reloads while the user is on the page.
            if (!LocalSettingsService.IsFirstSyncEverDone)
            {
                IsLoadingSubscriptions = true;
            }
        }

        /// <summary>
        /// The three change handlers share this body. Off the page they only mark the data stale,
        /// and OnNavigatedToCoreAsync acts on that mark.
        /// </summary>
        private void SynchronizationService_SynchronisationEnded(object sender, bool e)
        {
            _notUpToDate = true;
            if (IsUserOnPage)
            {
                // Neither call is awaited, and each waits on its own lock. Passing force with
                // loadAllEpisodes false clears the fully-loaded flag, so a later non-forced call
                // reloads too.
                LoadSubscriptionsAsync(true);
                LoadNextEpisodesAsync(false, true);
            }
        }

        private void ChannelSubscriptionManager_ChannelSubscribed(object sender, Subscription e)
        {
            _notUpToDate = true;
            if (IsUserOnPage)
            {
                LoadSubscriptionsAsync(true);
                LoadNextEpisodesAsync(false, true);
            }
        }


        private void VideoSeenManager_VideoSeenChanged(object sender, string e)
        {
            _notUpToDate = true;
            if (IsUserOnPage)
            {
                LoadSubscriptionsAsync(true);
                LoadNextEpisodesAsync(false, true);
            }
        }


        protected override Task OnNavigatedToCoreAsync(PageNavigationMode navMode, IDictionary<string, string> context)
        {
            // Only Back navigation refreshes stale data here. Any other navigation mode goes
            // straight to the base class.
            if (navMode == PageNavigationMode.Back && _notUpToDate)
            {
                LoadSubscriptionsAsync(true);
                LoadNextEpisodesAsync(false, true);
            }
            return base.OnNavigatedToCoreAsync(navMode, context);
        }

        /// <summary>
        /// Any failure, including a null userInfo that makes userInfo.Name throw, falls back to the
        /// anonymous header text.
        /// </summary>
        private async Task InitAsync()
        {
            try
            {
                UserInfo userInfo = await new GetUserInfoQuery().ExecuteAsync();
                WelcomeHeaderText = string.Format(Strings.Home_WelcomeHeaderFormat, userInfo.Name);
            }
            catch (Exception)
            {
                WelcomeHeaderText = Strings.Home_WelcomeHeaderAnonymous;
            }
        }

        #region NEXT VIDEO

        public bool IsLoadingNextVideoToSee
        {
            get { return _isLoadingNextVideoToSee; }
            set { SetProperty(ref _isLoadingNextVideoToSee, value); }
        }

        public bool IsNextVideoToSeeEmpty
        {
            get { return _isNextVideoToSeeEmpty; }
            set { SetProperty(ref _isNextVideoToSeeEmpty, value); }
        }


        /// <summary>
        /// Each tuple holds either a group header in Item1 or a video in Item2, never both. A
        /// header comes right before its own videos. Ad groups show up as a header with a null
        /// label and no videos after it.
        /// </summary>
        private List<Tuple<VideoGroupViewModel, VideoInChannelViewModel>> _nextVideoToSeeGroups;

        public List<Tuple<VideoGroupViewModel, VideoInChannelViewModel>> NextVideoToSeeGroups
        {
            get { return _nextVideoToSeeGroups; }
            set { SetProperty(ref _nextVideoToSeeGroups, value); }
        }


        /// <summary>
        /// loadAllEpisodes should never get transform to false, only true. 
        /// </summary>
        public async Task LoadNextEpisodesAsync(bool loadAllEpisodes, bool force = false)
        {
            // The whole body, including the early return, runs under the lock, so the flag checks
            // see the result of any reload still in progress.
            using (await _loadNextVideoToSeeAsyncLock.LockAsync())
            {

                // After a successful full load, calls that are not forced do nothing.
                if (_isNextVideoToSeeFullyLoaded && !force)
                    return;

                if (force && !loadAllEpisodes)
                    _isNextVideoToSeeFullyLoaded = false;

                IsLoadingNextVideoToSee = true;

                try
                {
                    // Each unseen video gets a view model with no parent channel, not seen, and an
                    // empty channel id. Videos are grouped by the local publish date as an
                    // upper-cased long-date string, and GroupBy keeps the groups in the order
                    // their first video appears. Each header is given a reference to its own keyed
                    // list.
                    List<KeyedList<VideoGroupViewModel, VideoInChannelViewModel>> nextVideosGrouped =
                        (await new GetVideoNotSeenQuery().ExecuteAsync(300))
                        .Select(v => new VideoInChannelViewModel(null, v, false, string.Empty))
                        .GroupBy(v => v.Video.PublishedAt.ToLocalTime().ToString("D").ToUpperInvariant())
                        .Select(g =>
                        {
                            var groupVm = new VideoGroupViewModel(g.Key);
                            var kl = new KeyedList<VideoGroupViewModel, VideoInChannelViewModel>(groupVm, g);
                            groupVm.Data = kl;
                            return kl;
                        })
                        .ToList();

                    // INSERT ADS IN LIST
                    if (!ServiceLocator.Resolve<IInAppPurchaseManager>().IsRemoveAdsBuyed)
                    {

                        if (nextVideosGrouped.Any())
                        {
                            bool isOneGroupInserted = false;
                            // Puts an ad after every two date groups. For 7 groups g0 to g6,
                            // insertions at 2, 5 and 8 give g0 g1 A g2 g3 A g4 g5 A g6. The loop
                            // then stops at i=11 because the count is 10.
                            for (int i = 2; i < nextVideosGrouped.Count; i += 3)
                            {
                                KeyedList<VideoGroupViewModel, VideoInChannelViewModel> adsGroup
                                    = new KeyedList<VideoGroupViewModel, VideoInChannelViewModel>(new VideoGroupViewModel(null));

                                nextVideosGrouped.Insert(i, adsGroup);
                                isOneGroupInserted = true;
                            }

                            // With one or two groups the loop never runs, so a single ad group is
                            // added at the end instead. An empty result gets no ads.
                            if (!isOneGroupInserted)
                            {
                                KeyedList<VideoGroupViewModel, VideoInChannelViewModel> adsGroup
                                    = new KeyedList<VideoGroupViewModel, VideoInChannelViewModel>(new VideoGroupViewModel(null));
                                nextVideosGrouped.Add(adsGroup);
                            }
                        }
                    }


                    // TO FLAT LIST

                    List<Tuple<VideoGroupViewModel, VideoInChannelViewModel>> nextEpisodes = new List<Tuple<VideoGroupViewModel, VideoInChannelViewModel>>();
                    // Flattens the groups into header and video tuples for NextVideoToSeeGroups.
                    foreach (KeyedList<VideoGroupViewModel, VideoInChannelViewModel> grp in nextVideosGrouped)
                    {
                        nextEpisodes.Add(new Tuple<VideoGroupViewModel, VideoInChannelViewModel>(grp.Key, null));
                        foreach (VideoInChannelViewModel val in grp)
                        {
                            nextEpisodes.Add(new Tuple<VideoGroupViewModel, VideoInChannelViewModel>(null, val));   
                        }
                    }

                    // Ad groups are added only when there is at least one date group, so this is
                    // true only when there are no unwatched videos at all.
                    IsNextVideoToSeeEmpty = !nextEpisodes.Any();

                    NextVideoToSeeGroups = nextEpisodes;

                    // Only a successful load with loadAllEpisodes sets the flag. After an
                    // exception the previous list and flag stay as they were.
                    if (loadAllEpisodes)
                        _isNextVideoToSeeFullyLoaded = true;
                }
                catch (Exception e)
                {
                    ErrorManagementService.RecordExceptionForAnalytic(e, nameof(HomeViewModel), nameof(LoadNextEpisodesAsync));
                }
                finally
                {
                    IsLoadingNextVideoToSee = false;
                }
            }
        }

        #endregion


        #region SUBSCRIPTIONS

        /// <summary>
        /// Each inner list is one status group, and its Key is the header text built by the
        /// GenerateKeyFor methods.
        /// </summary>
        private ObservableCollection<ObservableKeyedList<string, SubscriptionItemViewModel>> _subscriptions;
        public ObservableCollection<ObservableKeyedList<string, SubscriptionItemViewModel>> Subscriptions
        {
            get { return _subscriptions; }
            set { SetProperty(ref _subscriptions, value); }
        }


        private string _mySuscriptionsPanelTitle;
        public string MySuscriptionsPanelTitle
        {
            get { return _mySuscriptionsPanelTitle; }
            set { SetProperty(ref _mySuscriptionsPanelTitle, value); }
        }

        private bool _isLoadingSubscriptions;
        public bool IsLoadingSubscriptions
        {
            get { return _isLoadingSubscriptions; }
            set { SetProperty(ref _isLoadingSubscriptions, value); }
        }

        private bool _isSubscriptionsEmpty;
        public bool IsSubscriptionsEmpty
        {
            get { return _isSubscriptionsEmpty; }
            set { SetProperty(ref _isSubscriptionsEmpty, value); }
        }

        private readonly AsyncLock _loadSubscriptionsAsyncLock = new AsyncLock();
        /// <summary>
        /// Sorts every subscription into exactly one group: started with videos left, not started,
        /// or started and fully seen. They are added in that order, and empty groups are left out.
        /// Keys start empty and are formatted only for groups that are added, so the Min and Max
        /// calls never see an empty group.
        /// </summary>
        public async Task LoadSubscriptionsAsync(bool force)
        {
            using (await _loadSubscriptionsAsyncLock.LockAsync())
            {

                IsLoadingSubscriptions = true;

                try
                {
                    List<InfoOnHome> subscriptions = await new GetInfoOnHomeQuery().ExecuteAsync();

                    var newSubscriptions = new ObservableCollection<ObservableKeyedList<string, SubscriptionItemViewModel>>();

                    // WITH VIDEO TO SEE
                    var videoToSeeGrp = new ObservableKeyedList<string, SubscriptionItemViewModel>(
                        "",
                        subscriptions.Where(i => !i.IsFullySeen && i.IsStarted ).Select(i => new SubscriptionItemViewModel(i))
                        );
                    if (videoToSeeGrp.Any())
                    {
                        GenerateKeyForGroupWithVideoToSee(videoToSeeGrp);
                        newSubscriptions.Add(videoToSeeGrp);
                    }


                    // WITH NO VIDEO STARTED
                    var notStartedGroup = new ObservableKeyedList<string, SubscriptionItemViewModel>(
                        "",
                        subscriptions.Where(i => !i.IsStarted).Select(i => new SubscriptionItemViewModel(i))
                        );
                    if (notStartedGroup.Any())
                    {
                        GenerateKeyForGroupWithChannelToStart(notStartedGroup);
                        newSubscriptions.Add(notStartedGroup);
                    }

                    // WITH NO VIDEO TO SEE
                    var noVideoToSeeGrp = new ObservableKeyedList<string, SubscriptionItemViewModel>(
                        "",
                        subscriptions.Where(i => i.IsFullySeen && i.IsStarted).Select(i => new SubscriptionItemViewModel(i))
                        );
                    if (noVideoToSeeGrp.Any())
                    {
                        GenerateKeyForGroupWithNoVideoToSee(noVideoToSeeGrp);
                        newSubscriptions.Add(noVideoToSeeGrp);
                    }

                    Subscriptions = newSubscriptions;
                    // Empty groups are never added, so this is true exactly when the query
                    // returned no subscriptions.
                    IsSubscriptionsEmpty = !Subscriptions.SelectMany(s => s).Any();
                    _notUpToDate = false;
                }
                catch (Exception e)
                {
                    ErrorManagementService.RecordExceptionForAnalytic(e, nameof(HomeViewModel), nameof(LoadSubscriptionsAsync));
                }
                finally
                {
                    IsLoadingSubscriptions = false;
                }
            }
        }

        /// <summary>
        /// The second argument is the plural suffix: a count of 1 gives "" and a count of 3 gives
        /// "S".
        /// </summary>
        private void GenerateKeyForGroupWithChannelToStart(ObservableKeyedList<string, SubscriptionItemViewModel> grp)
        {
            grp.Key = string.Format(Strings.Home_GroupWithChannelToStartFormat, grp.Count, grp.Count > 1 ? "S" : "");
        }

        private void GenerateKeyForGroupWithNoVideoToSee(ObservableKeyedList<string, SubscriptionItemViewModel> grp)
        {
            grp.Key = string.Format(Strings.Home_GroupWithNoVideoToSeeFormat, grp.Count, grp.Count > 1 ? "S" : "");
        }

        private void GenerateKeyForGroupWithVideoToSee(ObservableKeyedList<string, SubscriptionItemViewModel> grp)
        {
            // For items with 2, 5 and 1 videos left, the sum is 8, which gives the suffix "S",
            // with a minimum of 1 and a maximum of 5.
            var videoLeft = grp.Sum(i => i.InfoOnHome.VideoLeftToWatch);
            grp.Key = string.Format(Strings.Home_GroupWithVideoToSeeFormat, grp.Count, grp.Count > 1 ? "S" : "", videoLeft, videoLeft > 1 ? "S" : "",
                grp.Min(i => i.InfoOnHome.VideoLeftToWatch), grp.Max(i => i.InfoOnHome.VideoLeftToWatch));
        }


        #endregion
    }
}
