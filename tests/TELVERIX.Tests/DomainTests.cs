/*
 * Checks two domain rules with inline data: how ChannelInfo turns its keyword text into a list,
 * and how InfoOnHome derives its seen and started flags from its two counters.
 */
using TELVERIX.Domain;
using Xunit;

namespace TELVERIX.Tests
{
    public class DomainTests
    {
        /// <summary>
        /// In these rows the title word is dropped from three entries but kept when only two
        /// remain, as in the fourth row. An unclosed quote, as in the last row, loses the text
        /// after it.
        /// </summary>
        [Theory]
        [InlineData("cats dogs", "Pets", new[] { "CATS", "DOGS" })]
        [InlineData("pets cats dogs", "Pets", new[] { "CATS", "DOGS" })]
        [InlineData("\"MY GAMES\" retro pets", "Pets", new[] { "MY GAMES", "RETRO" })]
        [InlineData("\"MY GAMES\" pets", "Pets", new[] { "MY GAMES", "PETS" })]
        [InlineData("retro \"NEVER CLOSED", "Pets", new[] { "RETRO" })]
        public void KeywordsAsEnumerable_SplitsWordsAndQuotedPhrasesAndDropsTheTitlePastTwo(string keywords, string title, string[] expected)
        {
            var channel = new ChannelInfo { Keywords = keywords, Title = title };

            Assert.Equal(expected, channel.KeywordsAsEnumerable);
        }

        /// <summary>
        /// In these rows a zero left count with watched videos means fully seen. The row (-1, 2)
        /// shows that a negative left count also counts as fully seen but not started.
        /// </summary>
        [Theory]
        [InlineData(3, 2, false, true)]
        [InlineData(0, 4, true, true)]
        [InlineData(5, 0, false, false)]
        [InlineData(-1, 2, true, false)]
        public void InfoOnHome_SeenAndStartedFlags(long left, long watched, bool fullySeen, bool started)
        {
            var info = new InfoOnHome { VideoLeftToWatch = left, VideoAlreadyWatched = watched };

            Assert.Equal(fullySeen, info.IsFullySeen);
            Assert.Equal(started, info.IsStarted);
        }
    }
}
