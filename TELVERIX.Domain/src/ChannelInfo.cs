/*
 * Extends the light channel model with view, subscriber and video counts, keywords, and banner
 * image URLs at several sizes. It also turns the space-separated Keywords string into a cached
 * array of uppercase tags. Words inside double quotes become a single tag, and when more than two
 * tags result, any tag equal to the channel title is dropped.
 */
namespace TELVERIX.Domain
{
    using System.Linq;

    public class ChannelInfo : ChannelInfoLight
    {
        /// <summary>
        /// Cache for KeywordsAsEnumerable, filled on the first read and never cleared, so later
        /// changes to Keywords or Title are not reflected.
        /// </summary>
        private string[] _computedGenres;

        public long ViewCount { get; set; }

        public long SubscriberCount { get; set; }

        public long VideoCount { get; set; }

        public string Keywords { get; set; }

        public string BannerImageUrl { get; set; }

        public string BannerMobileImageUrl { get; set; }

        public string BannerMobileLowImageUrl { get; set; }

        public string BannerMobileMediumHdImageUrl { get; set; }

        public string BannerMobileHdImageUrl { get; set; }

        public string BannerTvImageUrl { get; set; }

        public string BannerTvLowImageUrl { get; set; }

        public string BannerTvMediumImageUrl { get; set; }

        public string BannerTvHighImageUrl { get; set; }

        public string[] KeywordsAsEnumerable
        {
            get
            {
                if (this._computedGenres != null)
                {
                    return this._computedGenres;
                }

                if (this.Keywords == null)
                {
                    this._computedGenres = new string[0];
                    return this._computedGenres;
                }

                // Splitting on single spaces keeps empty entries wherever spaces repeat.
                var split = this.Keywords.ToUpperInvariant().Split(' ');

                // Without quotes every word is its own tag, and the title is filtered out only
                // when there are more than two words, so short keyword lists stay whole.
                if (this.Keywords.IndexOf('"') < 0)
                {
                    this._computedGenres = split;
                    if (split.Length > 2)
                    {
                        this._computedGenres = split.Where(g => !g.Equals(this.Title, System.StringComparison.OrdinalIgnoreCase)).ToArray();
                    }

                    return this._computedGenres;
                }

                var result = new System.Collections.Generic.List<string>();
                var isATag = false;
                var quotedWord = string.Empty;
                // Example: 'news "world cup" sport' becomes NEWS, "WORLD, CUP" and SPORT after
                // splitting. The two middle words join into WORLD CUP, giving three tags, and a
                // title of "News" then removes NEWS.
                foreach (var word in split)
                {
                    if (isATag)
                    {
                        quotedWord += " " + word;
                        if (word.EndsWith("\""))
                        {
                            var quotedSentence = quotedWord.Substring(1, quotedWord.Length - 2);
                            result.Add(quotedSentence);
                            quotedWord = string.Empty;
                            isATag = false;
                        }
                    }
                    else
                    {
                        // A one-word quoted tag like "FOO" opens and closes on the same word.
                        if (word.Length > 1 && word.StartsWith("\"") && word.EndsWith("\""))
                        {
                            result.Add(word.Substring(1, word.Length - 2));
                        }
                        else if (word.StartsWith("\""))
                        {
                            isATag = true;
                            quotedWord = word;
                        }
                        else
                        {
                            result.Add(word);
                        }
                    }
                }

                // A phrase whose closing quote never arrives is left out, because it is only added
                // on its closing word.
                if (result.Count() > 2)
                {
                    this._computedGenres = result.Where(g => !g.Equals(this.Title, System.StringComparison.OrdinalIgnoreCase)).ToArray();
                }
                else
                {
                    this._computedGenres = result.ToArray();
                }

                return this._computedGenres;
            }
        }

        public string UploadedVideoPlaylistId { get; set; }

        public override string ToString()
        {
            return "[ChannelInfoWithBranding]" + this.Title + " - " + this.Description;
        }
    }
}
