/*
 * Checks how HomeViewModel groups InfoOnHome rows from the local SQLite cache into subscription
 * groups with headings and per-channel subtitles. The test signs in and runs a sync, then replaces
 * every InfoOnHome row with four of its own before loading.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using TELVERIX.Services;
using TELVERIX.Domain;
using TELVERIX.ViewModels;
using Xunit;

namespace TELVERIX.Tests
{
    public class HomeViewModelTests
    {
        [Fact]
        public async Task LoadSubscriptions_GroupsChannelsWithTitlesAndSubtitles()
        {
            var dbPath = Path.Combine(TestApp.DataDir, "LocalCache.db");
            // A sync just done keeps the view model's own from rewriting the rows below.
            await TestApp.SignInAsync();
            await SynchronizationService.Instance.StartAsync(true);
            using (var db = new SQLiteConnection(dbPath, true))
            {
                // Emptying the table leaves only the four rows below to feed the groups.
                db.DeleteAll<InfoOnHome>();
                db.InsertAll(new[]
                {
                    new InfoOnHome { Id = "a", Title = "A", VideoLeftToWatch = 3, VideoAlreadyWatched = 2 },
                    new InfoOnHome { Id = "b", Title = "B", VideoLeftToWatch = 1, VideoAlreadyWatched = 1 },
                    new InfoOnHome { Id = "c", Title = "C", VideoLeftToWatch = 5, VideoAlreadyWatched = 0 },
                    new InfoOnHome { Id = "d", Title = "D", VideoLeftToWatch = 0, VideoAlreadyWatched = 4 },
                });
            }
            var home = new HomeViewModel();

            await home.LoadSubscriptionsAsync(true);

            // Worked through: a and b have videos left and some watched, giving 3 + 1 = 4 videos,
            // from 1 to 3 left per channel. c has nothing watched, so it goes to the start group.
            // d has nothing left.
            Assert.Equal(new[]
            {
                "2 channelS still 4 videoS to see. From 1 to 3",
                "1 (0) become available for . Start with this one",
                "1 channels have nothing to watch anymore",
            }, home.Subscriptions.Select(g => g.Key));
            // The subtitles follow the group order, a before b, using each channel's left count.
            Assert.Equal(new[] { "3 videos to see before this one", "1 video to see before this one" }, home.Subscriptions[0].Select(s => s.Subtitle));
            Assert.Equal("Seen all videos for this playlist and all before", home.Subscriptions[2].Single().Subtitle);
        }
    }
}
