/*
 * UI tests that start the app as a separate DeviceProcess against a fresh TestServer, drive it
 * with text commands such as tap, type, menu and back, and assert on the printed screen text.
 * OpenSearch goes from the welcome screen to Home and opens the channel search, waiting for each
 * screen before the next command. Rows pulls the quoted row titles from a screen, section headers
 * included, so a test can check both order and count.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace TELVERIX.Tests
{
    public class SearchTests
    {
        static DeviceProcess OpenSearch(TestServer server)
        {
            var phone = new DeviceProcess(server);
            phone.WaitForScreen("Welcome Ada Lovelace");
            phone.Run("tap text1 2");
            phone.WaitForScreen("\"Cooking Lab\"");
            phone.Run("menu Search Channel");
            phone.WaitForScreen("#search_tutorialText \"Enter a full name to search");
            return phone;
        }

        /// <summary>
        /// For a line such as #search_row_title "Cat Corner", Rows keeps the text after the first
        /// quote and drops the trailing quote; header lines also have this marker, so they count as
        /// rows.
        /// </summary>
        static string[] Rows(string screen) => screen.Split('\n').Where(l => l.Contains("#search_row_title"))
            .Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"')).ToArray();

        [Fact]
        public async Task Typing_ListsLocalThenYouTubeResults_LoadMorePages_NoMatchSaysSo()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = OpenSearch(server);

            phone.Run("type search_editText zzz");
            // "zzz" matches nothing, so the screen shows the no-result text and no rows.
            Assert.Empty(Rows(phone.WaitForScreen("#search_noResultText \"Nothing to display\"")));

            // 57 channels hold a "c", two of them subscribed: the local rows must not end paging early.
            phone.Run("type search_editText c");
            var screen = phone.WaitForScreen("Found on YouTube");
            var rows = Rows(screen);
            Assert.Equal("Local Result (2)", rows[0]);
            Assert.Equal(new[] { "Cat Corner", "Cooking Lab" }, rows.Skip(1).Take(2).OrderBy(r => r));
            Assert.Equal(new[] { "Found on YouTube", "Cat Corner", "Cooking Lab", "Science Lab 1" }, rows.Skip(3).Take(4));
            // That is 54 rows: the local header, the 2 local rows, the YouTube header and the
            // server's first page of 50.
            Assert.Equal(54, rows.Length);
            Assert.Contains("#search_loadMoreButton \"Load More\"", screen);

            phone.Run("tap search_loadMoreButton");
            screen = phone.WaitForScreen("\"Science Lab 55\"");
            // Load More adds the remaining 57 − 50 = 7 matches, giving 61 rows, and the button is
            // gone because no further page exists.
            Assert.Equal(61, Rows(screen).Length);
            Assert.DoesNotContain("search_loadMoreButton", screen);

            phone.Run("tap search_row_title 2");
            // Row 2 is the first local row, and its title is taken from rows[1] because the order
            // of the local rows was only checked unsorted.
            Assert.Contains("TextView \"" + rows[1] + "\"", phone.WaitForScreen("[ChannelActivity]"));
        }

        [Fact]
        public async Task SubscribingToAFoundChannel_AddsItOnTheServerAndOnHome()
        {
            await using var server = await TestServer.StartAsync();
            using (var phone = OpenSearch(server))
            {
                phone.Run("type search_editText Trail");
                // Trail Maps is not subscribed, so there is no local section, only the YouTube
                // header and one match.
                Assert.Equal(new[] { "Found on YouTube", "Trail Maps" }, Rows(phone.WaitForScreen("\"Trail Maps\"")));
                phone.Run("tap search_row_title 2");
                Assert.Contains("TextView \"Trail Maps\"", phone.WaitForScreen("[ChannelActivity]"));
                phone.Run("back");
                phone.Run("back");
                phone.WaitForScreen("[HomeActivity]");
                phone.WaitForScreen("\"Trail Maps\"");
            }

            // A second phone that signs in on the same server also sees Trail Maps on Home, so the
            // subscription is on the server, not only on the first phone.
            using var otherPhone = new DeviceProcess(server);
            otherPhone.WaitForScreen("Welcome Ada Lovelace");
            otherPhone.Run("tap text1 2");
            otherPhone.WaitForScreen("\"Trail Maps\"");
        }

        [Fact]
        public async Task FailedSubscriptionToasts_FailedSearchShowsTheError()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = OpenSearch(server);

            phone.Run("type search_editText Cat");
            Assert.Equal(new[] { "Local Result (1)", "Cat Corner", "Found on YouTube", "Cat Corner" }, Rows(phone.WaitForScreen("Found on YouTube")));
            phone.Run("tap search_row_title 4");
            // Polls for up to 100 waits of 100 ms until a toast is printed.
            for (var i = 0; i < 100 && !phone.Printed.Any(l => l.StartsWith("toast:")); i++)
                phone.Run("wait 100");
            Assert.Contains("toast: An Error occured!", phone.Printed);
            var screen = phone.Run("screen");
            // The failure leaves the user on the search screen with a toast and no download error
            // label.
            Assert.StartsWith("[SearchActivity]", screen);
            Assert.DoesNotContain("downloadingErrorLabel", screen);

            // With the server stopped, the next search shows the search error in place of the
            // no-result text and lists no rows.
            await server.DisposeAsync();
            phone.Run("type search_editText Trail");
            screen = phone.WaitForScreen("#search_errorText \"An Error occured!");
            Assert.DoesNotContain("search_noResultText", screen);
            Assert.Empty(Rows(screen));
        }
    }
}
