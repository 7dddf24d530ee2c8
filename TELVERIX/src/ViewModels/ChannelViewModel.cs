/*
 * Backs a channel page. LoadInfoAsync fills in the channel details. LoadVideosAsync groups the
 * uploaded videos by month, adds ad placeholder groups when ads are not removed, and publishes the
 * result through VideosGroups, which also rebuilds the flat row list in FlattenedVideoGroups. Init
 * must set ChannelId before either load runs, because every query uses it. The group marking
 * methods act on SelectedGroup, reach each group's videos through the Data back-reference set
 * during loading, and send the seen changes in one batch.
 */
using System;
using System.Collections.Generic;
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

namespace TELVERIX.ViewModels
{
    public class ChannelViewModel : BaseViewModel
    {
        /// <summary>
        /// Serializes LoadInfoAsync calls, so an overlapping call waits and then loads again
        /// instead of running alongside.
        /// </summary>
        private AsyncLock _loadInfoAsyncLock = new AsyncLock();

        private ChannelInfo _channelInfo;
        private bool _isLoadingInfo;

        /// <summary>
        /// A separate lock for LoadVideosAsync, so a video load can overlap an info load.
        /// </summary>
        private AsyncLock _loadVideosAsyncLock = new AsyncLock();

        private bool _isLoadingVideos;

        /// <summary>
        /// Each tuple has exactly one non-null item: the channel header row, a group header row or
        /// a video row.
        /// </summary>
        private List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> _flattenedVideoGroups;

        private List<KeyedList<VideoGroupViewModel, VideoInChannelViewModel>> _videoGroups;

        public string ChannelId { get; private set; }

        public void Init(string channelId)
        {
            this.ChannelId = channelId;
        }

        public ChannelInfo ChannelInfo
        {
            get { return _channelInfo; }
            set { SetProperty(ref _channelInfo, value); }
        }

        public string TotalVideoCountLabel
        {
            get
            {
                // These label getters read ChannelInfo directly, so they are only usable once
                // LoadInfoAsync has set it. A count of 1 gives an empty suffix, and 2 gives "S".
                if (ChannelInfo.VideoCount < 0)
                    return string.Empty; // It's 0 because of Youtube polciy infos hidden, not because it's hidden
                else
                    return string.Format(Strings.Channel_TotalVideoCountLabelFormat, ChannelInfo.VideoCount, ChannelInfo.VideoCount > 1 ? "S" : string.Empty);
            }
        }

        public string SubscriberCountLabel
        {
            get
            {
                if (ChannelInfo.SubscriberCount < 0)
                    return string.Empty; // It's 0 because of Youtube polciy infos hidden, not because it's hidden
                else
                    return string.Format(Strings.Channel_TotalSubscriberCountLabelFormat, ChannelInfo.SubscriberCount, ChannelInfo.SubscriberCount > 1 ? "S" : string.Empty);
            }
        }

        public string TotalViewCountLabel
        {
            get
            {
                if (ChannelInfo.ViewCount < 0)
                    return string.Empty; // It's 0 because of Youtube polciy infos hidden, not because it's hidden
                else
                    return string.Format(Strings.Channel_TotalViewCountLabelFormat, ChannelInfo.ViewCount, ChannelInfo.ViewCount > 1 ? "S" : string.Empty);
            }
        }

        public bool IsLoadingInfo
        {
            get { return _isLoadingInfo; }
            set { SetProperty(ref _isLoadingInfo, value); }
        }

        /// <summary>
        /// The view sets this before calling a group marking method, and all four of those methods
        /// read it.
        /// </summary>
        public VideoGroupViewModel SelectedGroup { get; set; }

        public async Task LoadInfoAsync()
        {
            using (var releaser = await _loadInfoAsyncLock.LockAsync())
            {
                // Set inside the lock, so it stays true for the whole load. The finally block
                // lowers it even after a failure, which is recorded and shown as a toast instead
                // of being rethrown.
                IsLoadingInfo = true;
                try
                {
                    ChannelInfo = await new GetChannelInfoQuery(ChannelId).ExecuteAsync();
                }
                catch (Exception ex)
                {
                    ErrorManagementService.RecordExceptionForAnalytic(ex, nameof(ChannelViewModel), nameof(LoadInfoAsync));
                    ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync();
                }
                finally
                {
                    IsLoadingInfo = false;
                }
            }
        }

        internal void ComputeEpisodeSeenPercentInfo()
        {

        }

        public bool IsLoadingVideos
        {
            get { return _isLoadingVideos; }
            set { SetProperty(ref _isLoadingVideos, value); }
        }

        public List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> FlattenedVideoGroups
        {
            get { return _flattenedVideoGroups; }
            set { SetProperty(ref _flattenedVideoGroups, value); }
        }

        public List<KeyedList<VideoGroupViewModel, VideoInChannelViewModel>> VideosGroups
        {
            get { return _videoGroups; }
            set
            {
                // SetProperty returns true only when the value changed, so assigning the same list
                // does not rebuild FlattenedVideoGroups.
                if (SetProperty(ref _videoGroups, value))
                    FlattenedVideoGroups = FlattenVideosGroups(value);
            }
        }

        public async Task LoadVideosAsync()
        {
            using (var releaser = await _loadVideosAsyncLock.LockAsync())
            {
                IsLoadingVideos = true;
                try
                {
                    // Fetches the channel info again to get its uploads playlist id instead of
                    // using ChannelInfo, so this works even when LoadInfoAsync has not run.
                    List<Video> videos = await new GetPlaylistItemItemsQuery((await new GetChannelInfoQuery(ChannelId).ExecuteAsync()).UploadedVideoPlaylistId).ExecuteAsync();

                    var watchedVideos = await new GetSeenVideosForChannelQuery(ChannelId).ExecuteAsync();

                    // A video counts as seen when any watched video has the same Id. Grouping uses
                    // the local publication time formatted as the full month name and year in the
                    // current culture, and groups keep the order in which they first appear.
                    var list = videos
                        .Select(v => new VideoInChannelViewModel(this, v, watchedVideos.Any(vid => vid.Id == v.Id), ChannelId))
                        .GroupBy(v => v.Video.PublishedAt.ToLocalTime().ToString("MMMM yyyy"))
                        .Select(g =>
                        {
                            var keyedList = new KeyedList<VideoGroupViewModel, VideoInChannelViewModel>(new VideoGroupViewModel(g.Key), g);
                            // This back-reference lets MarkGroupAsSomethingnAsync reach a group's
                            // videos starting from its key.
                            keyedList.Key.Data = keyedList;
                            return keyedList;
                        })
                        .ToList();

                    // Worked trace for month groups A, B, C and D: a placeholder goes in at 0,
                    // then at 3, and i reaches 6 and stops, giving placeholder, A, B, placeholder,
                    // C, D. So each placeholder comes before up to two month groups.
                    if (ServiceLocator.Resolve<IInAppPurchaseManager>().IsRemoveAdsBuyed == false && list.Any())
                    {
                        int i = 0;
                        bool addedSomething = false;
                        while (i < list.Count)
                        {
                            var g = new KeyedList<VideoGroupViewModel, VideoInChannelViewModel>(new VideoGroupViewModel(null));
                            list.Insert(i, g);
                            i = i + 3;
                            addedSomething = true;
                        }
                        if (addedSomething == false)
                        {
                            var g = new KeyedList<VideoGroupViewModel, VideoInChannelViewModel>(new VideoGroupViewModel(null));
                            list.Add(g);
                        }
                    }

                    VideosGroups = list;
                }
                catch (Exception ex)
                {
                    ErrorManagementService.RecordExceptionForAnalytic(ex, nameof(ChannelViewModel), nameof(LoadVideosAsync));
                    ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync();
                }
                finally
                {
                    IsLoadingVideos = false;
                }
            }
        }

        /// <summary>
        /// The first row is the channel header. Then each group adds its key row and one row per
        /// video. For example, group A with videos v1 and v2 gives channel, A, v1, v2. A
        /// placeholder group adds only its key row.
        /// </summary>
        private List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> FlattenVideosGroups(List<KeyedList<VideoGroupViewModel, VideoInChannelViewModel>> value)
        {
            List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>> v = new List<Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>>() { new Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>(null, null, this) };
            for (int i = 0; i < value.Count; i++)
            {
                KeyedList<VideoGroupViewModel, VideoInChannelViewModel> g = value[i];
                v.Add(new Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>(g.Key, null, null));
                v.AddRange(g.Select(e => new Tuple<VideoGroupViewModel, VideoInChannelViewModel, ChannelViewModel>(null, e, null)));
            }
            return v;
        }

        public void MarkEpisodeAndPreviousAsNotSeenAsync()
        {
        }

        public void MarkEpisodeAndPreviousAsSeenAsync()
        {
        }

        public Task MarkGroupAsNotSeenWithPreviousAsync()
        {
            var target = SelectedGroup;
            if (target == null)
                return Task.FromResult(true);
            // Takes the selected group and every group after it in VideosGroups. If the selected
            // group is not found, the array is empty and nothing is sent.
            return MarkGroupAsSomethingnAsync(VideosGroups.SkipWhile(g => g.Key != target).Select(g => g.Key).ToArray(), false);
        }

        public Task MarkGroupAsSeenWithPreviousAsync()
        {
            var target = SelectedGroup;
            if (target == null)
                return Task.FromResult(true);
            return MarkGroupAsSomethingnAsync(VideosGroups.SkipWhile(g => g.Key != target).Select(g => g.Key).ToArray(), true);
        }

        public Task MarkGroupsAsNotSeenAsync()
        {
            return MarkGroupAsSomethingnAsync(new[] { SelectedGroup }, false);
        }
        public Task MarkGroupAsSeenAsync()
        {
            return MarkGroupAsSomethingnAsync(new[] { SelectedGroup }, true);
        }
        /// <summary>
        /// Shared by all four group methods. It shows a loading state on every affected video,
        /// sends one batch request and then applies the new seen state locally.
        /// </summary>
        private async Task MarkGroupAsSomethingnAsync(VideoGroupViewModel[] targetGroups, bool seen)
        {
            // An empty array, or one with no group selected, returns without sending any request.
            if (targetGroups?.Any(g => g != null) != true)
                return;

            // Placeholder groups never get Data set, so this filter leaves them out.
            var targetsVideos = targetGroups.Where(v => v.Data != null).SelectMany(v => v.Data).ToList();
            try
            {
                foreach (var v in targetsVideos)
                {
                    // Raised before the request so that every affected video shows it is busy
                    // until the batch completes.
                    v.IsLoading = true;
                }
                var ids = targetsVideos.Select(v => v.Video.Id).ToList();

                await VideoSeenManager.ChangeVideosSeenInfoAsync(ChannelId, ids, seen);

                foreach (var v in targetsVideos)
                {
                    // This is lowered before IsSeen changes, because the new seen state was
                    // already sent in the single batch above, and raised again after, because a
                    // video already in that state leaves IsSeen unchanged and the flag lowered,
                    // which would drop the next change the user makes.
                    v.UpdateSeenInfoOnNextChange = false;
                    v.IsSeen = seen;
                    v.UpdateSeenInfoOnNextChange = true;
                    v.IsLoading = false;
                }
                ComputeEpisodeSeenPercentInfo();
            }
            catch (Exception ex)
            {
                // On failure the loading state is cleared, but IsSeen keeps its previous value on
                // every video, because the local update runs only after the request succeeds.
                if (targetsVideos != null)
                    foreach (var v in targetsVideos)
                    {
                        v.IsLoading = false;
                    }
                ErrorManagementService.RecordExceptionForAnalytic(ex, nameof(ChannelViewModel), nameof(MarkGroupAsSomethingnAsync));
                ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync(ex);
            }
        }
    }
}
