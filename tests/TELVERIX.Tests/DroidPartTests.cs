/*
 * Exercises parts of the Android app inside the test process: the seen-video queries, the sync
 * status view, and the ads together with the remove-ads purchase. The channel page is tested
 * through a separate phone process instead. In-process tests sign in through TestApp first and
 * create or read views through Phone.OnMainThread. Seen videos are kept in a JSON store file under
 * the data folder, under keys made of "u1_" plus a channel id, and the tests read that file
 * directly. The purchase test changes state for the rest of the test process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Device;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using TELVERIX.DataAccess;
using TELVERIX.Droid.Controls;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using TELVERIX.ViewModels;
using Xunit;
using Application = Android.App.Application;
using Resource = TELVERIX.Droid.Resource;

namespace TELVERIX.Tests
{
    public class DroidPartTests
    {
        /// <summary>
        /// Reads the whole file again on each call, so a check sees what the app last wrote to
        /// disk.
        /// </summary>
        static JObject Store(string dataDir) =>
            JObject.Parse(File.ReadAllText(Path.Combine(dataDir, ".local", "share", "firebase-database.json")));

        /// <summary>
        /// The action passed to the main thread assigns the captured local, and that local is then
        /// returned.
        /// </summary>
        static T OnMainThread<T>(Func<T> read)
        {
            var value = default(T);
            Phone.OnMainThread(() => value = read());
            return value;
        }

        /// <summary>
        /// Cache reads are turned off so the ids come from the store. They are sorted so
        /// comparisons don't depend on order.
        /// </summary>
        static async Task<string[]> SeenAsync(string channelId) =>
            (await new GetSeenVideosForChannelQuery(channelId) { DisableReadFromCache = true }.ExecuteAsync()).Select(v => v.Id).OrderBy(id => id).ToArray();

        [Fact]
        public async Task SeenVideosStore_MarksOneAndABatch_ReadsThemBack_AndUnmarksThem()
        {
            await TestApp.SignInAsync();
            const string channel = TestServer.LongId;

            await new SetVideoAsSeenQuery("long1", channel).ExecuteAsync();
            await new SetVideosAsSeenQuery(new List<string> { "long2", "long3" }, channel).ExecuteAsync();

            Assert.Equal(new[] { "long1", "long2", "long3" }, await SeenAsync(channel));
            // Each seen id is stored as a true value under the "u1_" plus channel key.
            Assert.True(JToken.DeepEquals(JObject.Parse("{ long1: true, long2: true, long3: true }"), Store(TestApp.DataDir)["u1_" + channel]));

            await new SetVideoAsNotSeenQuery("long1", channel).ExecuteAsync();
            Assert.Equal(new[] { "long2", "long3" }, await SeenAsync(channel));
            await new SetVideosAsNotSeenQuery(new List<string> { "long2", "long3" }, channel).ExecuteAsync();

            Assert.Empty(await SeenAsync(channel));
            // Unmarking the last ids removes the channel key itself, not just its entries.
            Assert.Null(Store(TestApp.DataDir)["u1_" + channel]);
        }

        /// <summary>
        /// Finds the label by reflection on the Strings property named "SyncStatusDisplay_" plus
        /// the enum name; for example, SyncProgress.Init reads SyncStatusDisplay_Init. None maps to
        /// an empty label.
        /// </summary>
        static string Label(SyncProgress step) =>
            step == SyncProgress.None ? "" : (string)typeof(Strings).GetProperty("SyncStatusDisplay_" + step).GetValue(null);

        [Fact]
        public async Task SyncStatusView_ShowsEachStep_HidesWhenTheSyncEnds_AndStopsSpinningOnFailure()
        {
            await TestApp.SignInAsync();
            var view = OnMainThread(() => new SynchronizationStatusView(Application.Context, null));
            var label = view.FindViewById<TextView>(Resource.Id.synchronizationStatusViewLayoutTextView);
            var bar = view.FindViewById<ProgressBar>(Resource.Id.synchronizationStatusViewLayoutProgressBar1);
            var shown = new List<(SyncProgress Step, string Label, ViewStates Visibility)>();
            // Each event records the step with the label text and the visibility at that moment,
            // so the list shows what the view displayed for each step.
            EventHandler<SyncProgress> record = (sender, step) => shown.Add((step, label.Text, view.Visibility));
            // The handler is removed in the finally block so later syncs do not add to this list.
            SynchronizationService.SynchronisationProgressing += record;
            try
            {
                // A sync another test's view model started makes this call a no-op: then the next one is recorded.
                var watch = Stopwatch.StartNew();
                do
                {
                    Assert.True(watch.ElapsedMilliseconds < 30000, "No whole sync was recorded.");
                    await Task.Delay(100);
                    // The list is cleared before each attempt, so a recorded sequence belongs to a
                    // single StartAsync call.
                    Phone.OnMainThread(shown.Clear);
                    await SynchronizationService.Instance.StartAsync(true);
                }
                while (!OnMainThread(() => shown.FirstOrDefault().Step == SyncProgress.Init && shown.Last().Step == SyncProgress.None));
                var steps = new[] { SyncProgress.Init, SyncProgress.Subscriptions, SyncProgress.ChannelInfo, SyncProgress.SeenVideos, SyncProgress.ChannelContent, SyncProgress.Extra };
                // Expected: the six steps, each visible with its own label, followed by None with
                // an empty label and the view Gone.
                Assert.Equal(steps.Select(step => (step, Label(step), ViewStates.Visible)).Append((SyncProgress.None, "", ViewStates.Gone)), OnMainThread(shown.ToList));

                // Setting the progress directly must keep the view visible with the step's label.
                // The bar stays indeterminate only for Init, so both failure steps stop it
                // spinning.
                foreach (var step in new[] { SyncProgress.FailureBecauseOfGoogle, SyncProgress.Failure, SyncProgress.Init })
                {
                    SynchronizationService.Instance.CurrentSyncProgress = step;
                    Assert.Equal((Label(step), ViewStates.Visible, step == SyncProgress.Init), OnMainThread(() => (label.Text, view.Visibility, bar.Indeterminate)));
                }
            }
            finally
            {
                SynchronizationService.SynchronisationProgressing -= record;
                // Resets the shared service so later tests start from None.
                SynchronizationService.Instance.CurrentSyncProgress = SyncProgress.None;
            }
        }

        /// <summary>
        /// The only in-process test that buys: the purchase lasts for the whole test process.
        /// </summary>
        [Fact]
        public async Task Ads_ShowWhileUnpaid_AndAllGoOnceRemoveAdsIsBought()
        {
            await TestApp.SignInAsync();
            // Fills the next videos; the home view model's own sync then waits for its delay.
            await SynchronizationService.Instance.StartAsync(true);
            var purchases = ServiceLocator.Resolve<IInAppPurchaseManager>();
            await OnMainThread(purchases.EnsureInitAsync);
            var ad = OnMainThread(() => new AdControl(Application.Context));
            var placeholder = ad.FindViewById<TextView>(Resource.Id.adControlTextView);
            var channel = new ChannelViewModel();
            channel.Init(TestServer.CatsId);
            await channel.LoadVideosAsync();
            var home = new HomeViewModel();
            await home.LoadNextEpisodesAsync(false, true);
            // A snapshot of the group labels taken while unpaid, compared with the labels after
            // the purchase.
            var groups = Groups(channel, home);

            Assert.Equal((ViewStates.Visible, Strings.AdControl_Placeholder, ViewStates.Visible),
                OnMainThread(() => (ad.Visibility, placeholder.Text, placeholder.Visibility)));
            Assert.Contains(channel.VideosGroups, g => g.Key.IsAd);
            Assert.Contains(home.NextVideoToSeeGroups, r => r.Item1?.IsAd == true);

            // Marks the remove-ads product as bought in the billing plugin. ReInit and then
            // EnsureInitAsync make the manager read the purchases again on the main thread.
            CrossInAppBilling.Current.MarkPurchased("telverix.removeads");
            await OnMainThread(() =>
            {
                purchases.ReInit();
                return purchases.EnsureInitAsync();
            });
            // Both view models reload so their groups are rebuilt after the purchase.
            await channel.LoadVideosAsync();
            await home.LoadNextEpisodesAsync(false, true);

            // The existing ad control and a newly created one must both be Gone.
            Assert.Equal((ViewStates.Gone, ViewStates.Gone), OnMainThread(() => (ad.Visibility, new AdControl(Application.Context).Visibility)));
            // After the purchase the labels must match the earlier ones minus the ad groups, in
            // the same order.
            Assert.Equal(groups.Where(g => !g.IsAd).Select(g => g.Label), Groups(channel, home).Select(g => g.Label));
        }

        /// <summary>
        /// Joins the channel's group keys with home's next-video groups, leaving out home rows
        /// whose group is null.
        /// </summary>
        static VideoGroupViewModel[] Groups(ChannelViewModel channel, HomeViewModel home) =>
            channel.VideosGroups.Select(g => g.Key).Concat(home.NextVideoToSeeGroups.Select(r => r.Item1).Where(g => g != null)).ToArray();

        [Fact]
        public async Task ChannelPage_MarksAGroupAndAVideoSeen_InTheStore_AndTheyStaySeenAfterARestart()
        {
            await using var server = await TestServer.StartAsync();
            // Finds the season row by month and year in local time. Noon UTC on 5 February stays
            // in February in every time zone.
            var february = new DateTime(2024, 2, 5, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("MMMM yyyy");
            string dataDir;
            using (var phone = new DeviceProcess(server))
            {
                dataDir = phone.DataDir;
                var channel = OpenCatCorner(phone);
                Assert.Empty(Ticked(channel));

                phone.Run("tap season_row_textViewTitle " + DeviceProcess.Nth(channel, "season_row_textViewTitle", february));
                Assert.Equal("", phone.Run("menu " + Strings.VideoGroup_Menu_MarkGroupAsSeen_Content));
                // Marking runs in the background, so the screen is polled until two boxes are
                // ticked.
                Assert.Equal(new[] { "Cat vs cucumber", "Sleepy cat" }, Ticked(phone.ScreenWhen(s => Ticked(s).Length == 2)));
                // The position among episode title lines is used as the checkbox index, so each
                // episode row must carry one checkbox in the same order.
                phone.Run("check episode_row_seenCheckbox " + DeviceProcess.Nth(channel, "episode_row_episodeTitle", "\"Cat meets box\""));
                Assert.Equal(3, Ticked(phone.ScreenWhen(s => Ticked(s).Length == 3)).Length);

                // The store must hold exactly the three cat ids under u1_UCcats and nothing else.
                Assert.True(JToken.DeepEquals(JObject.Parse("{ 'u1_UCcats': { 'cat1': true, 'cat2': true, 'cat3': true } }"), Store(dataDir)), Store(dataDir).ToString());
            }

            using (var phone = new DeviceProcess(server, dataDir))
            {
                Assert.Equal(new[] { "Cat meets box", "Cat vs cucumber", "Sleepy cat" }, Ticked(OpenCatCorner(phone)));
                // The restarted phone must print no toast and no FATAL line.
                Assert.DoesNotContain(phone.Printed, l => l.StartsWith("toast:") || l.StartsWith("FATAL"));
            }
        }

        /// <summary>
        /// Waits until the sync status view is gone, so the subscription list is final before a row
        /// is tapped by position. It then returns the channel page once Sleepy cat shows.
        /// </summary>
        static string OpenCatCorner(DeviceProcess phone)
        {
            phone.WaitForScreen("\"Welcome Ada Lovelace\"");
            phone.Run("tap text1 2");
            phone.WaitForScreen("\"Cat Corner\"");
            var home = phone.ScreenWhen(s => !s.Contains("#synchronizationStatusViewLayoutTextView"));
            Assert.DoesNotContain("#synchronizationStatusViewLayoutTextView", home);
            phone.Run("tap subscription_row_title " + DeviceProcess.Nth(home, "subscription_row_title", "\"Cat Corner\""));
            return phone.WaitForScreen("\"Sleepy cat\"");
        }


        /// <summary>
        /// For each line ending in a ticked checkbox, takes the nearest earlier episode title line
        /// and keeps the text between its first two quotes. The titles are sorted ordinally, so
        /// "Cat meets box" comes before "Cat vs cucumber".
        /// </summary>
        static string[] Ticked(string screen)
        {
            var lines = screen.Split('\n');
            return Enumerable.Range(0, lines.Length).Where(i => lines[i].EndsWith("#episode_row_seenCheckbox [x]"))
                .Select(i => lines.Take(i).Last(l => l.Contains("#episode_row_episodeTitle ")).Split('"')[1])
                .OrderBy(title => title, StringComparer.Ordinal).ToArray();
        }

    }
}
