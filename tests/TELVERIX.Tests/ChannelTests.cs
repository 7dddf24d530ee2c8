/*
 * Exercises the channel page end to end. Each test starts a TestServer and a DeviceProcess phone,
 * opens a channel, drives it with text commands through phone.Run, and reads back a text dump of
 * the screen. Rows turns that dump into the ordered list a user sees, so tests can compare whole
 * lists at once. WaitForRows waits for a wanted list instead of reading the screen a single time.
 * Seen reads the JSON seen-mark file on disk to check what was saved for the cats channel.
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
    public class ChannelTests
    {
        /// <summary>
        /// Group 1 matches a line that holds only AdControl. Groups 2 and 3 capture a month row or
        /// video row id and its quoted title. Group 4 captures a check box such as "[x]" or "[ ]".
        /// Lines that match no alternative are ignored.
        /// </summary>
        static readonly Regex RowText = new Regex("^\\s*(AdControl)$|#(season_row_textViewTitle|episode_row_episodeTitle) \"(.*)\"|#episode_row_seenCheckbox (\\[.\\])");

        /// <summary>
        /// The expected month labels are formatted in local time and the current culture, so they
        /// follow the test machine's settings just as the screen does.
        /// </summary>
        static readonly string March = Month("2024-03-01"), February = Month("2024-02-05"), January = Month("2024-01-10");

        /// <summary>
        /// For example, "2024-02-05" is parsed at noon UTC, converted to local time and formatted
        /// as full month name and year, such as "February 2024" under an English culture.
        /// </summary>
        static string Month(string day) => DateTime.Parse(day + "T12:00:00Z").ToLocalTime().ToString("MMMM yyyy");

        /// <summary>
        /// The list as a user reads it: "ad", month labels, and video titles followed by their check box.
        /// </summary>
        static List<string> Rows(string screen)
        {
            var rows = new List<string>();
            foreach (Match m in screen.Split('\n').Select(l => RowText.Match(l)).Where(m => m.Success))
            {
                // A check box line is appended to the row added last, so it relies on the video's
                // title line coming first. For example, "Sleepy cat" followed by "[ ]" becomes
                // "Sleepy cat [ ]".
                if (m.Groups[4].Success)
                    rows[^1] += " " + m.Groups[4].Value;
                else
                    rows.Add(m.Groups[1].Success ? "ad" : m.Groups[3].Value);
            }
            return rows;
        }


        /// <summary>
        /// ScreenWhen gets the same row test as its condition. The returned screen is parsed again
        /// so that a mismatch shows both the expected and the actual lists.
        /// </summary>
        static void WaitForRows(DeviceProcess phone, params string[] rows) =>
            Assert.Equal(rows, Rows(phone.ScreenWhen(s => Rows(s).SequenceEqual(rows))));

        static string OpenCatCorner(DeviceProcess phone) => OpenChannel(phone, "Cat Corner");

        /// <summary>
        /// Waits for the signed-in home screen and taps the second text1 element. It then collects
        /// the subscription title lines and taps the one whose quoted title matches. It returns
        /// only once month rows and the season count header are both on screen.
        /// </summary>
        static string OpenChannel(DeviceProcess phone, string title)
        {
            phone.WaitForScreen("\"Welcome Ada Lovelace\"");
            phone.Run("tap text1 2");
            var titles = phone.WaitForScreen("\"" + title + "\"").Split('\n').Where(l => l.Contains("#subscription_row_title ")).ToList();
            // Tap indices start at 1, so the zero-based FindIndex result is shifted by one. A
            // title that is not found gives -1 + 1 = 0.
            phone.Run("tap subscription_row_title " + (titles.FindIndex(l => l.EndsWith("\"" + title + "\"")) + 1));
            return phone.ScreenWhen(s => s.Contains("#season_row_textViewTitle") && s.Contains("#ShowDetails_header_total_season_number \""));
        }

        static string[] Seen(DeviceProcess phone)
        {
            // A missing store file is treated as having no marks.
            var store = File.Exists(phone.SeenStorePath) ? JObject.Parse(File.ReadAllText(phone.SeenStorePath)) : new JObject();
            // Marks live under the key "u1_" plus the channel id, and each property name is a
            // video id. The ids are sorted so comparisons don't depend on file order, and an
            // absent key gives an empty array.
            return (store["u1_" + TestServer.CatsId] as JObject)?.Properties().Select(p => p.Name).OrderBy(id => id).ToArray() ?? new string[0];
        }

        [Fact]
        public async Task SubscriptionRow_OpensTheChannelPage_WithCountsMonthGroupsAdSlotsAndInfo()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);

            var screen = OpenCatCorner(phone);

            Assert.Contains("#ShowDetails_header_total_season_number \"03\"", screen);
            Assert.Contains("#ShowDetails_header_total_aired_episodes \"56\"", screen);
            Assert.Contains("#ShowDetails_header_total_ep_left \"1234\"", screen);
            Assert.Equal(new[] { "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [ ]" }, Rows(screen));
            // The second text1 tap switches from the video list to the channel info, which shows
            // the overview and the tags line.
            phone.Run("tap text1 2");
            screen = phone.Run("screen");
            Assert.Contains("#infos_overview \"Cat Corner channel\"", screen);
            Assert.Contains("LightTypeFacedTextView \" CATS    FUNNY PETS    KITTENS  \"", screen);
            phone.Run("tap home");
            phone.WaitForScreen("[HomeActivity]");
        }

        [Fact]
        public async Task ChannelWithOneKeyword_ShowsItsTitleAsTheTag()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            phone.WaitForScreen("\"Welcome Ada Lovelace\"");

            // Opens the channel page directly with JSON extras, bypassing the subscription list.
            phone.Run("start ChannelActivity {\"ChannelId\":\"" + TestServer.TrailId + "\",\"Title\":\"Trail Maps\"}");
            phone.WaitForScreen("[ChannelActivity]");
            phone.Run("tap text1 2");

            Assert.Contains("LightTypeFacedTextView \" Trail Maps  \"", phone.WaitForScreen("#infos_overview \"Trail Maps channel\""));
        }

        [Fact]
        public async Task TickingAVideo_MarksItSeen_AndUntickingUnmarksIt()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            OpenCatCorner(phone);

            // Check box 3 belongs to "Cat meets box", which Seen reports as id cat1. Checking it a
            // second time toggles the mark off.
            phone.Run("check episode_row_seenCheckbox 3");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [x]");
            Assert.Equal(new[] { "cat1" }, Seen(phone));

            phone.Run("check episode_row_seenCheckbox 3");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [ ]");
            Assert.Empty(Seen(phone));
        }

        [Fact]
        public async Task AfterASync_EachChannelPageShowsItsOwnSeenMarks()
        {
            await using var server = await TestServer.StartAsync();
            // A fresh data directory is seeded with one mark per channel before the phone starts.
            // Each page must therefore show only the mark stored under its own channel key.
            var dataDir = Path.Combine(Path.GetTempPath(), "telverix-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataDir, ".local", "share"));
            File.WriteAllText(Path.Combine(dataDir, ".local", "share", "firebase-database.json"), "{ \"u1_UCcats\": { \"cat1\": true }, \"u1_UCcook\": { \"cook2\": true } }");
            using var phone = new DeviceProcess(server, dataDir);

            Assert.Equal(new[] { "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [x]" }, Rows(OpenCatCorner(phone)));
            phone.Run("back");
            Assert.Equal(new[] { "ad", March, "Pizza night [x]", January, "Bread basics [ ]" }, Rows(OpenChannel(phone, "Cooking Lab")));
        }

        [Fact]
        public async Task JumpToNextUnseen_ScrollsToTheOldestVideoNotSeen()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            OpenCatCorner(phone);
            // Marks the two oldest videos, then leaves the page and reopens it, so the jump button
            // works from saved marks rather than from the page's own state.
            phone.Run("check episode_row_seenCheckbox 3");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [x]");
            phone.Run("check episode_row_seenCheckbox 2");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [x]", January, "Cat meets box [x]");
            phone.Run("back");
            OpenCatCorner(phone);

            phone.Run("tap recycler_scrollToLastSeenEpisode_button");

            Assert.Contains("RecyclerView #episodes_recycler scrolled to 3\n", phone.Run("screen"));
        }

        [Fact]
        public async Task GroupMenu_MarksTheGroupAndAllOlderOnes_SeenThenNotSeen()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            OpenCatCorner(phone);

            // Group 1 is the February row. "All previous" also covers January, so all three ids
            // end up marked.
            phone.Run("tap season_row_textViewTitle 1");
            phone.Run("menu Mark group and all previous as seen");
            WaitForRows(phone, "ad", February, "Sleepy cat [x]", "Cat vs cucumber [x]", January, "Cat meets box [x]");
            Assert.Equal(new[] { "cat1", "cat2", "cat3" }, Seen(phone));

            // Group 2 is January, the oldest group, so marking it not seen clears only cat1.
            phone.Run("tap season_row_textViewTitle 2");
            phone.Run("menu Mark group and all previous as not seen");
            WaitForRows(phone, "ad", February, "Sleepy cat [x]", "Cat vs cucumber [x]", January, "Cat meets box [ ]");
            Assert.Equal(new[] { "cat2", "cat3" }, Seen(phone));
        }

        [Fact]
        public async Task UntickingAfterItsGroupWasMarkedSeen_UnmarksIt()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            OpenCatCorner(phone);
            phone.Run("check episode_row_seenCheckbox 3");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [x]");

            // The January group is marked seen while its only video is already ticked. Unticking
            // afterwards must still leave the store empty.
            phone.Run("tap season_row_textViewTitle 2");
            phone.Run("menu Mark group as seen");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [x]");
            phone.Run("check episode_row_seenCheckbox 3");
            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [ ]");

            Assert.Empty(Seen(phone));
        }

        [Fact]
        public async Task TickThatCannotBeSaved_IsUndoneWithAnError()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            OpenCatCorner(phone);
            // Replacing the store file with a directory of the same path makes saving fail. The
            // tick must then be reverted and an error toast printed.
            File.Delete(phone.SeenStorePath);
            Directory.CreateDirectory(phone.SeenStorePath);

            phone.Run("check episode_row_seenCheckbox 3");

            WaitForRows(phone, "ad", February, "Sleepy cat [ ]", "Cat vs cucumber [ ]", January, "Cat meets box [ ]");
            Assert.Contains("toast: There was an error adding a 'seen' mark on the video", phone.Printed);
        }

        [Fact]
        public async Task VideoRow_OpensTheVideoPage_WithThePlayerAndInfo()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            OpenCatCorner(phone);

            // The first title row is "Sleepy cat", whose id cat3 appears in both the embed address
            // and the watch address.
            phone.Run("tap episode_row_episodeTitle 1");

            var screen = phone.ScreenWhen(s => s.Contains("#title \"Sleepy cat\"") && s.Contains("#webview url="));
            Assert.Contains("#webview url=http://www.youtube.com/embed/cat3", screen);
            Assert.Contains("#overview \"About Sleepy cat\"", screen);
            Assert.Contains("#url \"https://www.youtube.com/watch?v=cat3\"", screen);
            phone.Run("tap home");
            phone.WaitForScreen("[ChannelActivity]");
        }
    }
}
