/*
 * Tests the app's startup across restarts by passing one process's data folder to a new
 * DeviceProcess. After a sign-in, a restart goes straight to Home even when the server is gone. A
 * restart against a newly started server, whose refusal of the saved token surfaces on the next
 * request, shows the lost-authorization dialog, and either way of dismissing it leads to the
 * sign-in page.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace TELVERIX.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task SigningIn_LandsHome_AndTheNextStartGoesStraightHomeEvenWithTheServerGone()
        {
            var server = await TestServer.StartAsync();
            string dataDir;
            await using (server)
            using (var phone = new DeviceProcess(server))
            {
                phone.WaitForScreen(string.Format(Strings.Home_WelcomeHeaderFormat, "Ada Lovelace"));
                dataDir = phone.DataDir;
            }

            // The server is already disposed here, so reaching Home shows that startup uses only
            // the saved data.
            using var restarted = new DeviceProcess(server, dataDir);
            restarted.WaitForScreen("[HomeActivity]");
        }

        [Theory]
        [InlineData("menu Yes")]
        [InlineData("back")]
        public async Task ATokenTheServerRefuses_ShowsTheLostAuthorizationDialog_ThenTheSignInPageSignedOut(string dismiss)
        {
            string dataDir;
            await using (var server = await TestServer.StartAsync())
            using (var phone = new DeviceProcess(server))
            {
                phone.WaitForScreen("[HomeActivity]");
                dataDir = phone.DataDir;
            }

            // This new server did not issue the token saved in the data folder, so it refuses it.
            var restartedServer = await TestServer.StartAsync();
            using var restarted = new DeviceProcess(restartedServer, dataDir);
            await using (restartedServer)
            {
                restarted.WaitForScreen("[HomeActivity]");
                // The home page's sync is refused first unless the first start finished it; the search is refused then.
                restarted.Run("menu " + Strings.Home_TopMenu_Search);
                restarted.Run("type search_editText cat");
                restarted.WaitForScreen("dialog: " + Strings.Global_LostAuthorizationTitle);
            }

            // With the server gone, a sign-in page that stays up shows that no token is left.
            restarted.Run(dismiss);
            // With the server gone, the sign-in page still shows its auth URL, built from the
            // stopped server's Root and the escaped client id.
            restarted.WaitForScreen("#startup_webview url=" + restartedServer.Root + "o/oauth2/v2/auth?client_id=" + Uri.EscapeDataString(Droid.Setup.ClientId) + "&");
        }
    }
}
