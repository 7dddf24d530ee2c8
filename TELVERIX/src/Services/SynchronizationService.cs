/*
 * Runs the full synchronisation as a lazily created singleton. The entry point checks
 * connectivity, the Wi-Fi setting and the minimum delay between syncs. Then, under an async lock,
 * it fetches subscriptions, channel info, seen videos and uploaded playlists in batches, rebuilds
 * home info and records the outcome. Progress flows through CurrentSyncProgress, whose setter
 * raises SynchronisationProgressing; start and end events go through the main-thread dispatcher.
 * The last success and attempt dates, last error and duration persist in cross-platform settings.
 * The last success date and the chosen SyncTrigger decide whether a non-forced foreground sync
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GoogleAnalytics;
using GoogleAnalytics.Core;
using TELVERIX.AsyncHelpers;
using TELVERIX.Common;
using TELVERIX.DataAccess;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;
using TELVERIX.Helpers;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;

namespace TELVERIX.Services
{
    public class SynchronizationService
    {
        private const string DefaultLogGaLogPrefix = "[SYNC]";
        /// <summary>
        /// Batch size for the per-channel steps. Queries within a batch run concurrently, and
        /// batches run one after another, so 45 channels give batches of 20, 20 and 5.
        /// </summary>
        private const int ToTakeForSmallBatchTreatments = 20; 

        /// <summary>
        /// Private, so the only instance is the one created by _InstanceLazy.
        /// </summary>
        private SynchronizationService()
        {
        }

        public static SynchronizationService Instance
        {
            get { return _InstanceLazy.Value; }
        }

        /// <summary>
        /// Set true under _syncAsyncLock only once all pre-checks pass, and cleared in the finally
        /// block. It is also read before the lock is taken, so overlapping calls return early.
        /// </summary>
        private bool IsSyncing { get; set; }

        /// <summary>
        /// Per-run flags reset when a sync starts. If the added or removed flag is set by the end
        /// of the run, the subscription list is fetched again.
        /// </summary>
        private bool _watchedChangedDuringSync;
        private bool _channelAddedDuringSync;
        private bool _channelRemovedDuringSync;

        private SyncProgress _currentSyncProgress = SyncProgress.None;
        /// <summary>
        /// Every assignment raises SynchronisationProgressing, even when the value is unchanged.
        /// </summary>
        public SyncProgress CurrentSyncProgress
        {
            get { return _currentSyncProgress; }
            set
            {
                _currentSyncProgress = value;
                RaiseSynchronisationProgressing(value);
            }
        }

        /// <summary>
        /// Serialises whole sync runs, including the five-second failure display, so only one run
        /// updates the settings and flags at a time.
        /// </summary>
        private readonly AsyncLock _syncAsyncLock = new AsyncLock();


        #region Reset

        /// <summary>
        /// Moves both dates 400 years back and clears the error. The next non-forced foreground
        /// sync then passes the minimum-delay check for every trigger except _Manually.
        /// </summary>
        public void Reset()
        {
            LastSuccessFullSyncDate = DateTime.Now.AddYears(-400);
            LastSyncTryDate = DateTime.Now.AddYears(-400);
            LastSyncError = string.Empty;
        }

        #endregion

        #region LastSyncDuration

        /// <summary>
        /// Human-readable duration of the last run that reached the timing step; stored as a string
        /// under a fixed key and empty until first set.
        /// </summary>
        public static string LastSyncDuration
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("SyncSer_LastSyncDuration", ""); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("SyncSer_LastSyncDuration", value); }
        }

        #endregion


        #region Last SuccessFullSyncDate

        private readonly string _lastSuccessFullSyncDateSettingsKey = "LastSuccessFullSyncDate";


        /// <summary>
        /// Stored as a UTC file time (a long). A missing or non-positive value reads back as
        /// DateTime.MinValue, which is older than any finite delay. If the conversion throws, -1 is
        /// stored, which reads back the same way.
        /// </summary>
        public DateTime LastSuccessFullSyncDate
        {
            get
            {
                var v = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(_lastSuccessFullSyncDateSettingsKey, -1L);

                if (v > 0)
                    return DateTime.FromFileTimeUtc(v);

                return DateTime.MinValue;
            }
            private set
            {
                try
                {
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(_lastSuccessFullSyncDateSettingsKey, value.ToFileTimeUtc());
                }
                catch (Exception)
                {
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(_lastSuccessFullSyncDateSettingsKey, -1);
                }
            }
        }


        #endregion

        #region LastSyncError

        /// <summary>
        /// Holds "&lt;step&gt; - &lt;message&gt;" from the last failed run. It is cleared at the
        /// start of each run and by Reset, and stays empty when the failure was a
        /// NotAvailableException.
        /// </summary>
        public static string LastSyncError
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("LastSyncError", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("LastSyncError", value); }
        }

        #endregion


        #region LastSyncTryDate

        private readonly string _lastSyncTryDateSettingsKey = "LastSyncTryDate";

        /// <summary>
        /// Same encoding as LastSuccessFullSyncDate; written at the start of every run that passes
        /// the pre-checks, whatever the outcome.
        /// </summary>
        public DateTime LastSyncTryDate
        {
            get
            {
                var v = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(_lastSyncTryDateSettingsKey, -1L);

                if (v > 0)
                    return DateTime.FromFileTimeUtc(v);

                return DateTime.MinValue;
            }
            private set
            {
                try
                {
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(_lastSyncTryDateSettingsKey, value.ToFileTimeUtc());
                }
                catch (Exception)
                {
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(_lastSyncTryDateSettingsKey, -1);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Static events with a null sender; each is invoked from the action handed to
        /// IMainThreadDispatcher, not directly on the sync thread.
        /// </summary>
        public static event EventHandler<SyncProgress> SynchronisationProgressing;

        private static void RaiseSynchronisationProgressing(SyncProgress progress)
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                SynchronisationProgressing?.Invoke(null, progress);
            });
        }


        public static event EventHandler SynchronisationStarted;
        private static void RaiseSynchronisationStarted()
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                SynchronisationStarted?.Invoke(null, EventArgs.Empty);
            });
        }


        /// <summary>
        /// Carries true on success. On failure it is raised after the failure progress state has
        /// been shown.
        /// </summary>
        public static event EventHandler<bool> SynchronisationEnded;
        private static void RaiseSynchronisationEnded(bool success)
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                SynchronisationEnded?.Invoke(null, success);
            });
        }

        #endregion


        /// <summary>
        /// Runs the sync on the thread pool. The bool from StartInternalAsync is not exposed
        /// through the returned Task.
        /// </summary>
        public Task StartAsync(bool force, bool fromBackground = false)
        {
            return Task.Run(async () =>
            {
                return await StartInternalAsync(force, fromBackground).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Returns false when the run is skipped: already syncing, a failure still displayed,
        /// offline, Wi-Fi required but absent, or too soon. Returns true once a run is attempted,
        /// whatever its outcome, and demo mode returns true without doing anything. Success or
        /// failure is reported through SynchronisationEnded and CurrentSyncProgress.
        /// </summary>
        private async Task<bool> StartInternalAsync(bool force, bool fromBackground = false)
        {
            // Quick check before waiting on the lock. While a failure state is set, the failing
            // run still holds the lock for its display delay, so new calls are dropped rather than
            // queued.
            if (IsSyncing || CurrentSyncProgress == SyncProgress.Failure
                || CurrentSyncProgress == SyncProgress.FailureBecauseOfGoogle)
                return false;

            if (StandardQueryBase.IsDemoMode)
                return true;

            // Names the step for error logs. It is updated at Init, SeenVideos, ChannelContent and
            // Extra, so failures while fetching subscriptions or channel info are logged under
            // Init.
            string lastStepSeeen = "start";


            using (await _syncAsyncLock.LockAsync().ConfigureAwait(false))
            {
                var stopWatch = new Stopwatch();

                var errorBecauseOfGoogle = false;

                bool shouldSyncMetadata = false;

                string logPrefix = DefaultLogGaLogPrefix;

                if (fromBackground)
                {
                    logPrefix = "[SYNC-BACKGROUND]";
                }

                bool success;

                // Early returns inside this try skip the duration, timing and end events below.
                // Only the finally runs, and IsSyncing is still false at that point.
                try
                {
                    // Simple step to ensure we can access the web
                    var res =
                        DataAccess.Login.LoginQuery.TryConnectOffline(true);

                    if (!res)
                        return false;

                    // Repeated after acquiring the lock, because the state may have changed while
                    // this call waited for a previous run.
                    if (IsSyncing || CurrentSyncProgress == SyncProgress.Failure
                        || CurrentSyncProgress == SyncProgress.FailureBecauseOfGoogle)
                        return false;

                    // The Wi-Fi restriction applies only to background runs.
                    if (fromBackground && LocalSettingsService.BackgroundSync_WifiOnly)
                    {
                        if (!ServiceLocator.Resolve<INetworkService>().IsConnectedToWifi())
                        {
                            return false;
                        }
                    }

                    // Only foreground runs check the delay, and force skips it. With _48Hours and
                    // a last success 30 hours ago, 30 < 48, so the call returns false.
                    if (!fromBackground)
                    {
                        var hoursBeforeReSync = GetMinDelayInHourBetweenSync();
                        if (!force)
                        {
                            var diff = DateTime.UtcNow - LastSuccessFullSyncDate;
                            if (diff.TotalHours < hoursBeforeReSync)
                                return false;
                        }
                    }


                    // Timing starts here, so the skipped cases above leave LastSyncDuration
                    // unchanged.
                    stopWatch.Start();

                    LastSyncTryDate = DateTime.UtcNow;
                    LastSyncError = string.Empty;

                    IsSyncing = true;

                    LanguageHelper.GetAppCurrentRuntimeLanguage();

                    // Cleared at the start, so only changes flagged during this run trigger the
                    // final subscriptions refetch.
                    _watchedChangedDuringSync =
                        _channelAddedDuringSync =
                        _channelRemovedDuringSync = false;

                    RaiseSynchronisationStarted();

                    CurrentSyncProgress = SyncProgress.Init;
                    lastStepSeeen = CurrentSyncProgress.ToString();


                    // Gently delays to avoid sending to many requests to youtube
                    var minDelay = Task.Delay(400);

                    CurrentSyncProgress = SyncProgress.Subscriptions;

                    List<Domain.Subscription> subscriptions;
                    using (new PerfMonitorToGA(logPrefix + "Subscriptions"))
                        subscriptions = await new GetSubscriptionsQuery() { DisableReadFromCache = true, }.ExecuteAsync();

                    // The 400 ms delay started before the subscriptions query. This step therefore
                    // takes at least 400 ms, but the delay adds nothing if the query was slower.
                    await minDelay;

					// Analytics failures here are swallowed, so they cannot fail the sync.
					try
					{
						EasyTracker.GetTracker().SetCustomMetric(1, subscriptions.Count);
						EasyTracker.GetTracker().SendEvent("Metric", "Synchronisation - subscriptions retrieved.", "-", subscriptions.Count);
					}
					catch (Exception)
					{
					}


                    CurrentSyncProgress = SyncProgress.ChannelInfo;

                    var channelInfos = new List<ChannelInfo>();

                    using (new PerfMonitorToGA(logPrefix + "ChannelInfo"))
                    {
                        // Put in small batch to avoid overloading the server
                        for (int start = 0; start < subscriptions.Count; start += ToTakeForSmallBatchTreatments)
                        {
                            // Skip and Take select this batch's window. WhenAll returns results in
                            // subscription order, and any failing query fails the whole sync.
                            var batchInfos = await Task.WhenAll(from subsc in subscriptions.Skip(start).Take(ToTakeForSmallBatchTreatments)
                                                         select new GetChannelInfoQuery(subsc.ChannelId) { DisableReadFromCache = true, ResultWillBeIgnored = false }.ExecuteAsync())
                                                         .ConfigureAwait(false);

                            channelInfos.AddRange(batchInfos);
                        }
                    }

                    // Seen videos are fetched before uploaded playlists, the same order the
                    // subscribe path in ChannelSubscriptionManager uses. The enum lists
                    // ChannelContent first, but progress is reported in run order.
                    CurrentSyncProgress = SyncProgress.SeenVideos;
                    lastStepSeeen = CurrentSyncProgress.ToString();
                    using (new PerfMonitorToGA(logPrefix + "seen videos"))
                    {
                        // Put in small batch to avoid overloading the server
                        for (int start = 0; start < channelInfos.Count; start += ToTakeForSmallBatchTreatments)
                        {
                            // Channels with an empty Id are filtered out after Skip, and the query
                            // results are discarded.
                            await Task.WhenAll(from c in channelInfos.Skip(start)
                                                            .Where(chan => !string.IsNullOrEmpty(chan.Id))
                                                            .Take(ToTakeForSmallBatchTreatments)
                                               select new GetSeenVideosForChannelQuery(c.Id) { DisableReadFromCache = true, ResultWillBeIgnored = true }.ExecuteAsync())
                                                            .ConfigureAwait(false);
                        }
                    }


                    CurrentSyncProgress = SyncProgress.ChannelContent;
                    lastStepSeeen = CurrentSyncProgress.ToString();

                    using (new PerfMonitorToGA(logPrefix + "Channel content"))
                    {
                        for (int start = 0; start < channelInfos.Count; start += ToTakeForSmallBatchTreatments)
                        {
                            // Channels without an uploaded-videos playlist id are left out; one
                            // playlist query runs per remaining channel, and results are
                            // discarded.
                            await Task.WhenAll(from c in channelInfos.Skip(start)
                                                            .Where(chan => !string.IsNullOrEmpty(chan.UploadedVideoPlaylistId))
                                                            .Take(ToTakeForSmallBatchTreatments)
                                               select new GetPlaylistItemItemsQuery(c.UploadedVideoPlaylistId) { DisableReadFromCache = true, ResultWillBeIgnored = true }.ExecuteAsync())
                                                            .ConfigureAwait(false);
                        }

                    }


                    CurrentSyncProgress = SyncProgress.Extra;
                    lastStepSeeen = CurrentSyncProgress.ToString();

                    // Runs after all channel data is fetched, so home info is built from the fresh
                    // data.
                    await new CreateInfoOnHomeQuery().ExecuteAsync();

                    if (_channelAddedDuringSync || _channelRemovedDuringSync)
                    {
                        await new GetSubscriptionsQuery() { DisableReadFromCache = true, ResultWillBeIgnored = true }.ExecuteAsync().ConfigureAwait(false);
                    }

                    // Success is decided here; the user info refresh below is best effort and
                    // cannot turn it into a failure.
                    success = true;

                    // We re populate the cache with this
                    try
                    {
                        await new GetUserInfoQuery() { DisableReadFromCache = true, ResultWillBeIgnored = true }.ExecuteAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }


                    LastSuccessFullSyncDate = DateTime.UtcNow;
                }
                catch (NotAvailableException e)
                {
                    success = false;
                    errorBecauseOfGoogle = true;
                    ErrorManagementService.RecordExceptionForAnalytic(e, "Synchronisation", $"Main loop/{lastStepSeeen}");
                }
                catch (Exception e)
                {
                    success = false;

                    // Cancellations are not sent to analytics, but they still mark the run as
                    // failed and set LastSyncError.
                    if (!(e is TaskCanceledException))
                        ErrorManagementService.RecordExceptionForAnalytic(e, "Synchronisation", $"Main loop/{lastStepSeeen}");


                    LastSyncError = $"{lastStepSeeen} - {e.Message}";
                }
                finally
                {
                    // Cleared on every path, including the early returns above.
                    IsSyncing = false;
                }

                // Reached only by runs that passed all pre-checks, whether they succeeded or
                // failed.
                stopWatch.Stop();
                LastSyncDuration = stopWatch.Elapsed.ToSmallHumanReadableTimeSpanString(true);

                try
                {
                    // IsFirstSyncEverDone is set only on success below, so every failed run before
                    // the first success is timed as FIRST.
                    if (!LocalSettingsService.IsFirstSyncEverDone)
                    {
                        EasyTracker.GetTracker().SendTiming(
                            TimeSpan.FromMilliseconds(stopWatch.ElapsedMilliseconds),
                            "Synchronisation FIRST",
                            "FIRST sync " + (success ? "success" : "error"),
                            "result=" + success);
                    }
                    else
                    {
                        EasyTracker.GetTracker().SendTiming(
                            TimeSpan.FromMilliseconds(stopWatch.ElapsedMilliseconds),
                            "Synchronisation FULL",
                            "full sync " + (success ? "success" : "error"),
                            "result=" + success);
                    }
                }
                catch (Exception)
                {
                }

                // On success, progress returns straight to None after the Ended event.
                if (success)
                {
                    LastSuccessFullSyncDate = DateTime.UtcNow;
                    LocalSettingsService.IsFirstSyncEverDone = true;

                    RaiseSynchronisationEnded(true);
                    CurrentSyncProgress = SyncProgress.None;
                }
                else
                {
                    if (errorBecauseOfGoogle)
                    {
                        CurrentSyncProgress = SyncProgress.FailureBecauseOfGoogle;
                    }
                    else
                    {
                        CurrentSyncProgress = SyncProgress.Failure;
                    }

                    // Foreground failures hold the lock five more seconds with the failure state
                    // set. The state stays visible, and new calls return false at the first check.
                    if (!fromBackground)
                        await Task.Delay(5000);      // Display error a little longer

                    // IsSyncing was cleared in the finally block above. Resetting progress to None
                    // lets later calls through again.
                    if (!IsSyncing)
                    {
                        RaiseSynchronisationEnded(false);
                        CurrentSyncProgress = SyncProgress.None;
                    }
                }

                return true;
            }
        }


        /// <summary>
        /// Maps the SyncTrigger setting to hours: 24, 48, 168 for _7Days, and 12 for _12Hours or
        /// any other value. _Manually gets Double.MaxValue, which no elapsed time reaches, so only
        /// forced or background runs happen.
        /// </summary>
        private static double GetMinDelayInHourBetweenSync()
        {
            switch (LocalSettingsService.Sync_SyncTrigger)
            {
                case  SyncTrigger._24Hours:
                    return 24;
                case  SyncTrigger._48Hours:
                    return 48;
                case  SyncTrigger._7Days:
                    return 24 * 7;
                case  SyncTrigger._Manually:
                    return Double.MaxValue;
                default:
                case SyncTrigger._12Hours:
                    return 12;
            }
        }


        /// <summary>
        /// Lazy uses its default thread-safe mode, so concurrent first reads of Instance still
        /// create just one instance.
        /// </summary>
        static readonly Lazy<SynchronizationService> _InstanceLazy =
            new Lazy<SynchronizationService>(() => { return new SynchronizationService(); });

    }
}
