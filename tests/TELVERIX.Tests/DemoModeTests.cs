using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELVERIX.DataAccess;
using TELVERIX.DataAccess.Infra;
using Xunit;

namespace TELVERIX.Tests
{
    public class DemoModeTests
    {
        static bool DemoFileOpen() =>
            new DirectoryInfo("/proc/self/fd").GetFiles().Any(fd => fd.LinkTarget?.EndsWith("LocalCache.Demo.db") == true);

        [Fact]
        public async Task EnterDemoMode_ReadsTheEmbeddedDemoDatabaseUntilExit()
        {
            var dataDir = TestApp.DataDir;
            // InitAsync must have opened the normal database before demo mode switches files.
            await StandardQueryBase.EnsureInitAsync();
            var homeBefore = await new GetInfoOnHomeQuery().ExecuteAsync();
            try
            {
                await StandardQueryBase.EnterDemoModeAsync();
                // Results stay in memory per query type, and entering demo mode does not drop them.
                StandardQueryBase.ClearMemoryCache();

                Assert.True(StandardQueryBase.IsDemoMode);
                Assert.True(File.Exists(Path.Combine(dataDir, "LocalCache.Demo.db")));
                var home = await new GetInfoOnHomeQuery().ExecuteAsync();
                Assert.Equal(new[] { "Kitchen Basics 2/3", "Pixel Workshop 0/3", "Trail Notes 4/0" },
                    home.Select(h => h.Title + " " + h.VideoAlreadyWatched + "/" + h.VideoLeftToWatch).OrderBy(s => s));
                var subscriptions = await new GetSubscriptionsQuery().ExecuteAsync();
                Assert.Equal(new long[] { 5, 3, 4 }, new[] { "Kitchen Basics", "Pixel Workshop", "Trail Notes" }
                    .Select(t => subscriptions.Single(s => s.Title == t).TotalItemCount));
                var notSeen = await new GetVideoNotSeenQuery().ExecuteAsync();
                Assert.Equal(6, notSeen.Count);
                Assert.Equal(new[] { "Bread without a mixer", "Animating a walk cycle", "Roasting vegetables" }, notSeen.Take(3).Select(v => v.Title));
            }
            finally
            {
                StandardQueryBase.ExitDemoMode();
                // The same in-memory results would otherwise outlive demo mode.
                StandardQueryBase.ClearMemoryCache();
            }

            Assert.False(StandardQueryBase.IsDemoMode);
            // The demo database is closed, so a later entry does not replace the file beneath it.
            for (var i = 0; i < 50 && DemoFileOpen(); i++)
                await Task.Delay(100);
            Assert.False(DemoFileOpen());
            var homeAfterExit = await new GetInfoOnHomeQuery().ExecuteAsync();
            Assert.Equal(homeBefore.Select(h => h.Id), homeAfterExit.Select(h => h.Id));
            Assert.DoesNotContain(homeAfterExit, h => h.Title == "Kitchen Basics");
        }
    }
}
