/*
 * Runs the YouTube replacement app inside the test process. StartAsync writes a new JSON data file
 * of user, subscriptions and channels, passes its path and a --urls binding to
 * YouTubeServer.Create, starts the app and takes Root from the bound address. Each instance reads
 * its own new copy of the same data, so two servers started in a row begin alike.
 * GetAuthorizationCodeAsync asks the auth endpoint for a code the way the sign-in page would. The
 * Video and Channel helpers build the anonymous objects that are serialized into the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;

namespace TELVERIX.Tests
{
    /// <summary>
    /// The YouTube replacement server, started in the test process on a free loopback port with
    /// data made here: two subscribed channels, one more to find, one with 51 videos (two pages), and 55 "Science Lab" channels so
    /// that a search brings more than one page.
    /// </summary>
    sealed class TestServer : IAsyncDisposable
    {
        public const string CatsId = "UCcats";
        public const string CookId = "UCcook";
        public const string TrailId = "UCtrail";
        public const string LongId = "UClong";

        readonly WebApplication _app;

        public string Root { get; }

        TestServer(WebApplication app)
        {
            _app = app;
            // Read after StartAsync, so with port 0 this is the port actually bound; the trailing
            // slash lets callers append paths such as "o/oauth2/v2/auth".
            Root = app.Urls.First() + "/";
        }

        public static async Task<TestServer> StartAsync(string url = "http://127.0.0.1:0")
        {
            // The default port 0 makes the system pick a free port, so several servers can run at
            // once.
            var app = YouTube.YouTubeServer.Create(new[] { WriteDataFile(), "--urls", url });
            await app.StartAsync();
            return new TestServer(app);
        }

        public ValueTask DisposeAsync() => _app.DisposeAsync();

        /// <summary>
        /// Signs in as the sign-in page would: asks for a code and returns it with the redirect used.
        /// </summary>
        public async Task<(string Code, string RedirectUri)> GetAuthorizationCodeAsync()
        {
            const string redirectUri = "telverix.droid:/oauth2redirect";
            // Redirects are not followed, so the response's Location header still holds the
            // redirect that carries the code.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var response = await client.GetAsync(Root + "o/oauth2/v2/auth?client_id=client&response_type=code&redirect_uri=" + Uri.EscapeDataString(redirectUri));
                var location = response.Headers.Location.OriginalString;
                // Everything after the first "code=" in the Location is unescaped and taken as the
                // code, so "...?code=ab%2Fc" gives "ab/c".
                return (Uri.UnescapeDataString(location.Substring(location.IndexOf("code=") + 5)), redirectUri);
            }
        }

        static object Video(string id, string title, string publishedAt) => new
        {
            id,
            title,
            description = "About " + title,
            publishedAt,
            thumbnails = new { @default = "https://img.test/" + id + "/d.jpg", medium = "https://img.test/" + id + "/m.jpg", high = "https://img.test/" + id + "/h.jpg" },
        };

        /// <summary>
        /// Every channel gets the same viewCount and subscriberCount, and its uploads playlist id
        /// replaces the first two characters of its id with "UU".
        /// </summary>
        static object Channel(string id, string title, string keywords, params object[] videos) => new
        {
            id,
            title,
            description = title + " channel",
            publishedAt = "2015-01-01T00:00:00Z",
            thumbnails = new { @default = "https://img.test/" + id + "/d.jpg", medium = "https://img.test/" + id + "/m.jpg", high = "https://img.test/" + id + "/h.jpg" },
            keywords,
            banner = new { bannerImageUrl = "https://img.test/" + id + "/banner.jpg", bannerMobileHdImageUrl = "https://img.test/" + id + "/mobile.jpg" },
            viewCount = 1234,
            subscriberCount = 56,
            uploadsPlaylistId = "UU" + id.Substring(2),
            videos,
        };

        static string WriteDataFile()
        {
            var channels = new List<object>
            {
                Channel(CatsId, "Cat Corner", "cats \"FUNNY PETS\" kittens",
                    Video("cat1", "Cat meets box", "2024-01-10T12:00:00Z"),
                    Video("cat2", "Cat vs cucumber", "2024-02-05T12:00:00Z"),
                    Video("cat3", "Sleepy cat", "2024-02-20T12:00:00Z")),
                Channel(CookId, "Cooking Lab", "cooking bread",
                    Video("cook1", "Bread basics", "2024-01-15T12:00:00Z"),
                    Video("cook2", "Pizza night", "2024-03-01T12:00:00Z")),
                Channel(TrailId, "Trail Maps", "hiking",
                    Video("trail1", "Ridge walk", "2024-03-03T12:00:00Z")),
            };
            // The videos long1 to long51 are published one day apart from 2023-01-02; the "s"
            // format plus "Z" gives "2023-01-02T00:00:00Z".
            channels.Add(Channel(LongId, "Long Talks", "talks",
                Enumerable.Range(1, 51).Select(i => Video("long" + i, "Talk " + i, new DateTime(2023, 1, 1).AddDays(i).ToString("s") + "Z")).ToArray()));
            // These 55 channels have no videos; with Cat Corner and Cooking Lab they make the 57
            // titles containing a "c" that the search tests expect.
            channels.AddRange(Enumerable.Range(1, 55).Select(i => Channel("UCscience" + i, "Science Lab " + i, "science")));
            var data = new
            {
                user = new { id = "u1", name = "Ada Lovelace", given_name = "Ada", family_name = "Lovelace", picture = "https://img.test/ada.jpg", gender = "female", locale = "en" },
                subscriptions = new[] { CatsId, CookId },
                channels,
            };
            // A new file name for each call keeps servers from overwriting each other's data.
            var path = Path.Combine(Path.GetTempPath(), "telverix-youtube-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(data));
            return path;
        }
    }
}
