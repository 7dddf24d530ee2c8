/*
 * Drives the phone program in its own process against a test server and checks the home screen. It
 * covers the subscription groups with their subtitles, and the next videos grouped by day with
 * ads. It also checks how ticking a video, here or on a channel page, changes both tabs and the
 * seen store. Rows reduces a screen to its row texts in order, with ad controls shown as "ad", so
 * whole lists can be compared. The helpers switch tabs by tapping the first or second text1 view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELVERIX.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// Matches a line with one of the listed row ids. Group 2 captures the quoted text, and the
        /// greedy match runs to the last quote on the line.
        /// </summary>
        static readonly Regex RowText = new Regex("#(season_row_textViewTitle|episode_row_episodeTitle|subscription_row_title|subscription_row_subtitle|home_emptyText) \"(.*)\"");

        /// <summary>
        /// Builds the day header: the date at noon UTC, converted to local time, formatted with the
        /// culture's long date pattern and upper-cased.
        /// </summary>
        static string Day(string publishedAt) => DateTime.Parse(publishedAt + "T12:00:00Z").ToLocalTime().ToString("D").ToUpperInvariant();

        /// <summary>
        /// A line that is just "AdControl" once trimmed becomes "ad", and a line matching RowText
        /// gives its text. Any other line is dropped.
        /// </summary>
        static List<string> Rows(string screen) => screen.Split('\n')
            .Select(line => line.Trim() == "AdControl" ? "ad" : RowText.Match(line) is { Success: true } m ? m.Groups[2].Value : null)
            .Where(row => row != null).ToList();


        /// <summary>
        /// Cat Corner showing on the second text1 view means the first sync has filled the
        /// subscriptions.
        /// </summary>
        static void AfterFirstSync(DeviceProcess phone)
        {
            phone.WaitForScreen("\"Welcome Ada Lovelace\"");
            phone.Run("tap text1 2");
            phone.WaitForScreen("\"Cat Corner\"");
        }

        /// <summary>
        /// Always ends on the first text1 view whatever tab was showing, then waits until an
        /// episode title row is on screen.
        /// </summary>
        static List<string> NextToSee(DeviceProcess phone)
        {
            phone.Run("tap text1 2");
            phone.Run("tap text1 1");
            return Rows(phone.WaitForScreen("#episode_row_episodeTitle"));
        }

        /// <summary>
        /// ScreenWhen returns the last screen on timeout, so the assertion fails if the ticked
        /// title never leaves the list.
        /// </summary>
        static void TickFirstNextVideo(DeviceProcess phone, string title)
        {
            phone.Run("check episode_row_seenCheckbox 1");
            Assert.DoesNotContain(title, phone.ScreenWhen(s => !s.Contains(title)));
        }

        [Fact]
        public async Task FirstSync_FillsSubscriptionsInGroupsAndNextVideosByDayWithAds()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);

            // The next videos show once the first sync ends, without leaving their tab.
            phone.WaitForScreen("\"Pizza night\"");
            AfterFirstSync(phone);

            // Each group heading is followed by its channel titles and their subtitles.
            Assert.Equal(new[] { "2 (0) become available for S. Start with this one",
                "Cat Corner", "3 videos to see before this one", "Cooking Lab", "2 videos to see before this one" }, Rows(phone.Run("screen")));
            // Days run newest first, with an "ad" after every two day groups: after 20 February
            // and after 15 January.
            Assert.Equal(new[] { Day("2024-03-01"), "Pizza night", Day("2024-02-20"), "Sleepy cat", "ad",
                Day("2024-02-05"), "Cat vs cucumber", Day("2024-01-15"), "Bread basics", "ad", Day("2024-01-10"), "Cat meets box" }, NextToSee(phone));

            phone.Run("tap episode_row_episodeTitle 1");
            Assert.Contains("\"Pizza night\"", phone.WaitForScreen("[VideoActivity]"));
        }

        [Fact]
        public async Task TickingANextVideo_MarksItSeenInTheStoreAndBothTabs()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            AfterFirstSync(phone);
            NextToSee(phone);

            // Once Pizza night is gone, the first ad moves to after 5 February, again after two
            // day groups.
            TickFirstNextVideo(phone, "Pizza night");

            Assert.Equal(new[] { Day("2024-02-20"), "Sleepy cat", Day("2024-02-05"), "Cat vs cucumber", "ad",
                Day("2024-01-15"), "Bread basics", Day("2024-01-10"), "Cat meets box" }, Rows(phone.Run("screen")));
            var store = JObject.Parse(File.ReadAllText(Path.Combine(phone.DataDir, ".local", "share", "firebase-database.json")));
            // Ticking Pizza night stores only cook2 under u1_UCcook.
            Assert.True(JToken.DeepEquals(JObject.Parse("{ 'u1_UCcook': { 'cook2': true } }"), store), store.ToString());
            phone.Run("tap text1 2");
            // Cooking Lab moves into the group of channels with videos still to see, while Cat
            // Corner stays in the start group.
            Assert.Equal(new[] { "1 channel still 1 video to see. From 1 to 1", "Cooking Lab", "1 video to see before this one",
                "1 (0) become available for . Start with this one", "Cat Corner", "3 videos to see before this one" },
                Rows(phone.WaitForScreen("\"1 channel still")));
        }

        [Fact]
        public async Task NextVideos_TwoDaysLeftGetOneAdAtTheEnd_NoneLeftShowsNothingToDisplay()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            AfterFirstSync(phone);
            NextToSee(phone);

            foreach (var title in new[] { "Pizza night", "Sleepy cat", "Cat vs cucumber" })
                TickFirstNextVideo(phone, title);
            // With two day groups left, a single ad closes the list.
            Assert.Equal(new[] { Day("2024-01-15"), "Bread basics", Day("2024-01-10"), "Cat meets box", "ad" }, Rows(phone.Run("screen")));

            foreach (var title in new[] { "Bread basics", "Cat meets box" })
                TickFirstNextVideo(phone, title);
            // Once nothing is left, only the empty text shows and there is no ad.
            Assert.Equal(new[] { "Nothing to display" }, Rows(phone.Run("screen")));
        }

        [Fact]
        public async Task SubscriptionRow_OpensItsChannel_AndASeenChangeThereShowsBackHome()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            AfterFirstSync(phone);

            phone.Run("tap subscription_row_title 3");
            Assert.Contains("\"Cooking Lab\"", phone.WaitForScreen("\"Pizza night\""));
            phone.Run("check episode_row_seenCheckbox 1");
            phone.WaitForScreen("#episode_row_seenCheckbox [x]");
            phone.Run("back");

            // Going back must show the new group heading on the home screen without any manual
            // refresh.
            Assert.StartsWith("[HomeActivity]", phone.WaitForScreen("\"1 channel still 1 video to see. From 1 to 1\""));
        }

        [Fact]
        public async Task ASeenChangeOnAChannelPage_IsGoneFromTheNextVideosOnReturn()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            AfterFirstSync(phone);
            NextToSee(phone);

            // Opens the channel page directly with JSON extras instead of through a subscription
            // row.
            phone.Run("start ChannelActivity {\"ChannelId\":\"" + TestServer.CookId + "\",\"Title\":\"Cooking Lab\"}");
            Assert.Contains("[ChannelActivity]", phone.WaitForScreen("#episode_row_seenCheckbox [ ]"));
            phone.Run("check episode_row_seenCheckbox 1");
            phone.WaitForScreen("#episode_row_seenCheckbox [x]");
            phone.Run("back");

            Assert.Equal(new[] { Day("2024-02-20"), "Sleepy cat", Day("2024-02-05"), "Cat vs cucumber", "ad",
                Day("2024-01-15"), "Bread basics", Day("2024-01-10"), "Cat meets box" },
                Rows(phone.ScreenWhen(s => s.StartsWith("[HomeActivity]") && !s.Contains("\"Pizza night\""), 10000)));
        }

        [Fact]
        public async Task Menus_OpenAboutWithTheVersion_DonationMailFacebookAndSearch()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            phone.WaitForScreen("\"Welcome Ada Lovelace\"");

            phone.Run("tap home");
            phone.Run("tap menuItemDisplayNameTextView 1");
            // Line breaks in the dialog show as a backslash followed by n, and "menu Ok" closes
            // the dialog.
            Assert.Contains("dialog: CHANNEL TRACKER | CHANNEL TRACKER\\n\\nv120\\n\\ntelverix@contact.example", phone.Run("screen"));
            phone.Run("menu Ok");

            // Each pair is a command and the activity it must open. The tap entries need the user
            // menu opened first, while the menu commands act directly.
            foreach (var (command, screen) in new[] { ("tap menuItemDisplayNameTextView 2", "[DonationActivity]"),
                ("tap menuItemDisplayNameTextView 3", "[DonationActivity]"), ("menu Search Channel", "[SearchActivity]"), ("menu Add Channel", "[SearchActivity]") })
            {
                if (command.StartsWith("tap"))
                    phone.Run("tap home");
                phone.Run(command);
                phone.WaitForScreen(screen);
                phone.Run("back");
                phone.WaitForScreen("[HomeActivity]");
            }

            phone.Run("tap home");
            phone.Run("tap menuItemDisplayNameTextView 4");
            phone.Run("tap home");
            phone.Run("tap menuItemDisplayNameTextView 5");
            // Menu entries 4 and 5 print "intent: " lines, so polling waits until both have been
            // printed.
            phone.ScreenWhen(s => phone.Printed.Count(l => l.StartsWith("intent: ")) == 2);
            // The intents are sorted ordinally, so the order in which they arrive doesn't matter.
            Assert.Equal(new[] { "intent: android.intent.action.VIEW https://www.facebook.com/ChannelTrackerYouTube",
                "intent: android.intent.action.VIEW mailto:?to=telverix@contact.example&subject=On%20Your%20Channel%20Tracker%20-%20120%20ANDROID%20-%20Ada%20Lovelace" },
                phone.Printed.Where(l => l.StartsWith("intent: ")).OrderBy(l => l, StringComparer.Ordinal));
        }
    }
}
