/*
 * Integration tests that run the data-access queries in process against TestApp's shared server
 * and the local SQLite cache in TestApp's data folder. A test first gets a session through
 * TestApp.SignInAsync, then mostly sets DisableReadFromCache so answers come from the server. It
 * checks the returned objects, the token saved in CrossSettings, or rows read straight from
 * LocalCache.db. Because the server is shared, its data can already be changed by earlier tests.
 * The unauthorized-answer test switches ServerRoot to a second server and, in its finally block,
 * switches it back and signs in again so the tests after it still have a working session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;
using SQLite;
using TELVERIX.DataAccess;
using TELVERIX.DataAccess.Infra;
using TELVERIX.DataAccess.Login;
using TELVERIX.Domain;
using Xunit;

namespace TELVERIX.Tests
{
    /// <summary>
    /// The data-access queries against the shared replacement server. Every test signs in itself
    /// and asserts relative to what it read first, so the tests hold in any order.
    /// </summary>
    public class QueryTests
    {
        /// <summary>
        /// Reads the token JSON stored under "AccessTokenCachedKey", so a test can compare the
        /// token as saved before and after a refresh.
        /// </summary>
        static LoginQueryResponse SavedToken() =>
            JsonConvert.DeserializeObject<LoginQueryResponse>(CrossSettings.Current.GetValueOrDefault("AccessTokenCachedKey", ""));

        /// <summary>
        /// Opens the same database file the app uses; the true argument is sqlite-net's
        /// storeDateTimeAsTicks, and each caller disposes the connection.
        /// </summary>
        static SQLiteConnection LocalDb() => new SQLiteConnection(Path.Combine(TestApp.DataDir, "LocalCache.db"), true);

        static PlaylistItem LocalPlaylistItem(string id)
        {
            // Find returns null when no row has this primary key, which the delete checks below
            // rely on.
            using (var db = LocalDb())
                return db.Find<PlaylistItem>(id);
        }

        [Fact]
        public async Task SignIn_SavesTheToken_AndARefreshGivesANewTokenTheServerAccepts()
        {
            await TestApp.SignInAsync();
            // The sign-in has just saved a token, so an offline connection must succeed.
            Assert.True(LoginQuery.TryConnectOffline(false));
            var before = SavedToken();

            // Deliberately not awaited, so the second refresh and the pending-task check run while
            // this refresh is still in flight.
            var refresh = new RefreshTokenQuery().ExecuteAsync();
            // A second refresh while one runs adds nothing, and requests still wait for the first.
            await new RefreshTokenQuery().ExecuteAsync();
            // Taken while the first refresh is still running, so it must stay incomplete until
            // that refresh is awaited.
            var pending = RefreshTokenQuery.GetRefreshTokenPendingTaskAsync(true);
            Assert.False(pending.IsCompleted);
            await refresh;
            Assert.True(pending.IsCompleted);

            var after = SavedToken();
            // A refresh replaces the access token but keeps the same refresh token.
            Assert.NotEqual(before.access_token, after.access_token);
            Assert.Equal(before.refresh_token, after.refresh_token);
            // Reading the user from the server, not from the cache, proves that the server accepts
            // the new access token.
            var user = await new GetUserInfoQuery { DisableReadFromCache = true }.ExecuteAsync();
            Assert.Equal("Ada Lovelace", user.Name);
        }

        [Fact]
        public async Task Synchronisation_ReadsSubscriptionsChannelsAndAllUploads_ThenBuildsTheHome()
        {
            await TestApp.SignInAsync();

            var subscriptions = await new GetSubscriptionsQuery { DisableReadFromCache = true }.ExecuteAsync();
            // TotalItemCount equals the number of videos TestServer gives each channel: 3 for Cat
            // Corner and 2 for Cooking Lab.
            Assert.Contains(subscriptions, s => s.ChannelId == TestServer.CatsId && s.Title == "Cat Corner" && s.TotalItemCount == 3);
            Assert.Contains(subscriptions, s => s.ChannelId == TestServer.CookId && s.TotalItemCount == 2);

            var cats = await new GetChannelInfoQuery(TestServer.CatsId) { DisableReadFromCache = true }.ExecuteAsync();
            // These are the fixed viewCount and subscriberCount every TestServer channel has, and
            // Cat Corner's three videos.
            Assert.Equal((1234L, 56L, 3L), (cats.ViewCount, cats.SubscriberCount, cats.VideoCount));
            // The keywords come back exactly as stored, with inner quotes and upper case kept.
            Assert.Equal("cats \"FUNNY PETS\" kittens", cats.Keywords);
            // The uploads playlist is "UU" plus the channel id after its first two characters, so
            // "UCcats" gives "UUcats".
            Assert.Equal("UUcats", cats.UploadedVideoPlaylistId);
            // A video id the store has never seen gives null rather than an exception.
            Assert.Null(await new GetChannelInfoForVideoIdQuery("not-stored").ExecuteAsync());

            // Only the uploads playlist id is needed here, so the cached channel info may be used.
            var uploads = (await new GetChannelInfoQuery(TestServer.LongId).ExecuteAsync()).UploadedVideoPlaylistId;
            // Deleting the stored videos and the saved etags makes the next read fetch the whole
            // playlist instead of getting a not-modified answer.
            using (var db = LocalDb())
                db.Execute("DELETE FROM Video WHERE PlaylistId = ?", uploads);
            await HttpQueryBase.ClearEtagsForQueryAsync<GetPlaylistItemItemsQuery>();
            var videos = await new GetPlaylistItemItemsQuery(uploads) { DisableReadFromCache = true }.ExecuteAsync();
            // The 51 videos span two server pages, so 51 distinct ids means both pages were read
            // and nothing was duplicated.
            Assert.Equal(51, videos.Select(v => v.Id).Distinct().Count());
            Assert.Contains(videos, v => v.Id == "long1");
            Assert.Contains(videos, v => v.Id == "long51");

            // Removing every seen video makes each home entry count all of its videos as left to
            // watch.
            if ((await new GetAllSeenVideoQuery().ExecuteAsync()).Count > 0)
                using (var db = LocalDb())
                    db.DeleteAll<SeenVideo>();
            var home = await new CreateInfoOnHomeQuery().ExecuteAsync();
            // Home gets one entry per subscription, in any order, and VideoLeftToWatch equals the
            // channel's TotalItemCount, for example 3 for Cat Corner.
            Assert.Equal(subscriptions.Select(s => (s.ChannelId, s.TotalItemCount)).OrderBy(x => x.ChannelId),
                home.Select(h => (h.Id, h.VideoLeftToWatch)).OrderBy(x => x.Id));
            Assert.All(home, h => Assert.Equal(0, h.VideoAlreadyWatched));
        }

        [Fact]
        public async Task PlaylistItems_AReadOfOnlyTheNewVideosStillGivesTheWholePlaylist()
        {
            await TestApp.SignInAsync();
            // The first read fills the local store, so the second read finds no new videos on the
            // server.
            await new GetPlaylistItemItemsQuery("UUcats") { DisableReadFromCache = true }.ExecuteAsync();

            var videos = await new GetPlaylistItemItemsQuery("UUcats") { DisableReadFromCache = true }.ExecuteAsync();

            // Even though the server reports no new videos, the result must still hold all three
            // stored videos.
            Assert.Equal(new[] { "cat1", "cat2", "cat3" }, videos.Select(v => v.Id).OrderBy(id => id));
        }

        [Fact]
        public async Task SearchForChannel_PagesThroughAllMatches()
        {
            await TestApp.SignInAsync();

            var first = await new SearchForChannelQuery("Science Lab") { DisableReadFromCache = true }.ExecuteAsync();
            // There are 55 matching channels and a page holds 50, so the first page is full and
            // has a next-page token.
            Assert.Equal(50, first.Results.Count);
            Assert.Equal(55, first.TotalNumberOfItems);
            Assert.False(string.IsNullOrEmpty(first.NextPageToken));

            var second = await new SearchForChannelQuery("Science Lab", first.NextPageToken) { DisableReadFromCache = true }.ExecuteAsync();
            // The second page holds the remaining 5 and has no token, and the 55 distinct ids
            // below show that the pages do not overlap.
            Assert.Equal(5, second.Results.Count);
            Assert.True(string.IsNullOrEmpty(second.NextPageToken));
            Assert.Equal(55, first.Results.Concat(second.Results).Select(c => c.ChannelId).Distinct().Count());

            // As after a restart: nothing in memory, and the same search again.
            StandardQueryBase.ClearMemoryCacheForQueryType<SearchForChannelQuery>();
            // The cache is allowed here, and the search must still give back the whole first page.
            var again = await new SearchForChannelQuery("Science Lab").ExecuteAsync();
            Assert.Equal(50, again.Results.Count);
        }

        [Fact]
        public async Task AddSubscription_IsInTheNextSubscriptionsRead()
        {
            await TestApp.SignInAsync();
            var before = await new GetSubscriptionsQuery { DisableReadFromCache = true }.ExecuteAsync();
            // The shared server may already hold this subscription from an earlier run, in which
            // case the count check below cannot work, so the test ends here.
            if (before.Any(s => s.ChannelId == TestServer.TrailId))
                return;

            var added = await new AddSubscriptionQuery(TestServer.TrailId).ExecuteAsync();

            Assert.Equal(TestServer.TrailId, added.ChannelId);
            var after = await new GetSubscriptionsQuery { DisableReadFromCache = true }.ExecuteAsync();
            // The count grows by exactly one, and the new entry has Trail Maps' title and its
            // single video.
            Assert.Equal(before.Count + 1, after.Count);
            Assert.Contains(after, s => s.ChannelId == TestServer.TrailId && s.Title == "Trail Maps" && s.TotalItemCount == 1);
        }

        [Fact]
        public async Task Playlists_CreateList_AddAndDeleteAnItem_AndASecondDeleteOfAGoneItemStillDropsTheLocalRow()
        {
            await TestApp.SignInAsync();
            // The unique title lets the Contains check find this playlist among playlists that
            // earlier runs left on the shared server.
            var title = "Watch later " + Guid.NewGuid().ToString("N");
            var before = await new GetPlaylistsQuery { DisableReadFromCache = true }.ExecuteAsync();

            var playlist = await new CreatePlaylistsQuery(title).ExecuteAsync();

            var after = await new GetPlaylistsQuery { DisableReadFromCache = true }.ExecuteAsync();
            Assert.Equal(before.Count + 1, after.Count);
            Assert.Contains(after, p => p.Id == playlist.Id && p.Title == title);

            var item = await new CreatePlaylistItemQuery("cat1", playlist.Id).ExecuteAsync();
            Assert.Equal("cat1", item.VideoId);
            // Creating the item also stores it locally under the playlist it was added to.
            Assert.Equal(playlist.Id, LocalPlaylistItem(item.Id)?.PlaylistId);

            await new DeletePlaylistItemQuery(item.Id, playlist.Id).ExecuteAsync();
            Assert.Null(LocalPlaylistItem(item.Id));

            // The row is put back locally although the server has already deleted the item, so the
            // second delete meets an item that no longer exists.
            using (var db = LocalDb())
                db.Insert(item);
            await new DeletePlaylistItemQuery(item.Id, playlist.Id).ExecuteAsync();
            // The delete of an item the server no longer has must still remove the local row.
            Assert.Null(LocalPlaylistItem(item.Id));
        }

        // ----- Error paths -----

        [Fact]
        public async Task NotModifiedAnswer_GivesTheCachedChannel()
        {
            await TestApp.SignInAsync();
            await StandardQueryBase.EnsureInitAsync();
            // Clearing the etags makes the first read a full answer, so IsNotModified starts
            // false.
            await HttpQueryBase.ClearEtagsForQueryAsync<GetChannelInfoQuery>();
            var first = new GetChannelInfoQuery(TestServer.CatsId) { DisableReadFromCache = true };
            await first.ExecuteAsync();
            Assert.False(first.IsNotModified);

            // With the persistent cache allowed, the stored etag is sent and the server answers
            // not modified; the channel then comes from the cache, as the title check shows.
            var second = new GetChannelInfoQuery(TestServer.CatsId) { DisableReadFromCache = true, DisableReadFromPersistentCache = false };
            var channel = await second.ExecuteAsync();

            Assert.True(second.IsNotModified);
            Assert.Equal(TestServer.CatsId, channel.ChannelId);
            Assert.Equal("Cat Corner", channel.Title);
        }

        [Fact]
        public async Task UnauthorizedAnswer_RaisesAuthorizationLost_Disconnects_AndThrows()
        {
            await TestApp.SignInAsync();
            var lost = 0;
            EventHandler onLost = (sender, e) => lost++;
            // A second server, which did not issue the session's token, refuses it.
            var otherServer = await TestServer.StartAsync();
            RemoteQueryBase.AuthorizationLost += onLost;
            try
            {
                CrossSettings.Current.AddOrUpdateValue("ServerRoot", otherServer.Root);

                // The refusal throws NotAuthorizedException, raises AuthorizationLost exactly
                // once, and leaves no way to connect offline.
                await Assert.ThrowsAsync<NotAuthorizedException>(() => new GetUserInfoQuery { DisableReadFromCache = true }.ExecuteAsync());

                Assert.Equal(1, lost);
                Assert.False(LoginQuery.TryConnectOffline(true));
            }
            finally
            {
                // Unhooking the handler and signing in again against the restored shared server
                // leave the following tests a normal session.
                RemoteQueryBase.AuthorizationLost -= onLost;
                CrossSettings.Current.AddOrUpdateValue("ServerRoot", TestApp.Server.Root);
                await otherServer.DisposeAsync();
                await TestApp.SignInAsync();
            }
        }
    }
}
