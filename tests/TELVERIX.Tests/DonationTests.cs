/*
 * Drives the phone program in its own process to reach the donation page, both from an ad slot on
 * a channel page and from the user menu. It also checks that tapping the three purchase buttons
 * leaves the number of ad slots on the home screen unchanged. Each test starts its own server and
 * phone and waits for the first sync with a long timeout. It then taps views by id and by their
 * visible position.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace TELVERIX.Tests
{
    public class DonationTests
    {
        /// <summary>
        /// The first screens wait on the first sync, which can take longer than the default 30 s
        /// wait.
        /// </summary>
        const int SyncMs = 90000;

        /// <summary>
        /// A screen line for an ad slot holds the view id followed by the quoted placeholder text,
        /// so slots can be counted by plain substring search.
        /// </summary>
        static readonly string AdSlot = "#adControlTextView \"" + Strings.AdControl_Placeholder + "\"";

        static int AdSlots(string screen) => screen.Split('\n').Count(l => l.Contains(AdSlot));


        /// <summary>
        /// A tap or back is expected to print nothing before the prompt, so any printed line, such
        /// as an error, fails the test here.
        /// </summary>
        static void Do(DeviceProcess phone, string command) => Assert.Equal("", phone.Run(command));

        static void AssertDonationPage(DeviceProcess phone)
        {
            var screen = phone.WaitForScreen("[DonationActivity]");
            Assert.Contains("TextView \"" + Strings.Donation_PageTitle + "\"", screen);
            // Line breaks in the explanation appear on screen as a backslash followed by n, so the
            // expected text is escaped the same way.
            Assert.Contains("#donation_explanation \"" + Strings.Donation_ExplanationText.Replace("\n", "\\n") + "\"", screen);
            Assert.Contains("#donation_removeAdsButton \"" + Strings.Donation_Button_RemoveAds + " - LOAD...\"", screen);
            Assert.Contains("#donation_comboButton \"" + Strings.Donation_Button_Combo + " - LOAD...\"", screen);
            Assert.Contains("#donation_thankYouButton \"" + Strings.Donation_Button_SayThankYou + " - LOAD...\"", screen);
        }

        [Fact]
        public async Task AdSlotOnTheChannelPage_OpensTheDonationPage()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            phone.WaitForScreen("[HomeActivity]", SyncMs);
            Do(phone, "tap text1 2");
            var home = phone.WaitForScreen("\"Cat Corner\"", SyncMs);
            // Nth gives Cat Corner's position among the subscription title lines, so the tap works
            // whatever order the rows come in.
            Do(phone, "tap subscription_row_title " + DeviceProcess.Nth(home, "subscription_row_title", "\"Cat Corner\""));
            phone.WaitForScreen(AdSlot);

            Do(phone, "tap adControlTextView 1");

            AssertDonationPage(phone);
        }

        [Fact]
        public async Task PurchasesThroughTheStandIn_LeaveTheAdsShown()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            phone.WaitForScreen("[HomeActivity]", SyncMs);
            Do(phone, "tap text1 2");
            phone.WaitForScreen("\"Cat Corner\"", SyncMs);
            // Switches to the first text1 view, where the ad slots are counted before and after
            // the purchases.
            Do(phone, "tap text1 1");
            var before = AdSlots(phone.WaitForScreen(AdSlot));
            Do(phone, "tap adControlTextView 1");
            AssertDonationPage(phone);

            Do(phone, "tap donation_removeAdsButton");
            Do(phone, "tap donation_comboButton");
            Do(phone, "tap donation_thankYouButton");
            Do(phone, "back");
            // This wait gives the purchase taps time to reach the home screen before the ads are
            // counted again.
            phone.Run("wait 1000");

            var home = phone.WaitForScreen("[HomeActivity]");
            Assert.Equal(before, AdSlots(home));
        }

        [Fact]
        public async Task UserMenuEntries_OpenTheDonationPage_AndUpClosesIt()
        {
            await using var server = await TestServer.StartAsync();
            using var phone = new DeviceProcess(server);
            phone.WaitForScreen("[HomeActivity]", SyncMs);
            foreach (var entry in new[] { Strings.Home_UserMenu_RemoveAds, Strings.Home_UserMenu_SayThankYou })
            {
                // On the home screen this command opens the user menu. On the donation page, the
                // same command closes the page again.
                Do(phone, "tap home");
                var menu = phone.WaitForScreen("#home_userMenuListView");
                Do(phone, "tap menuItemDisplayNameTextView " + DeviceProcess.Nth(menu, "menuItemDisplayNameTextView", "\"" + entry + "\""));
                AssertDonationPage(phone);

                Do(phone, "tap home");
                phone.WaitForScreen("[HomeActivity]");
            }
        }
    }
}
