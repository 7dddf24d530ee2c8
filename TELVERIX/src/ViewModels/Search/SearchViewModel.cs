/*
 * Drives the channel search screen. Each change to SearchedText cancels the running search and
 * schedules a new one. The new search waits 300 ms and runs only if the text has not changed
 * meanwhile. It then replaces ChannelSearchResults with a fresh ChannelSearchDatasource, which
 * loads itself. SearchResultViewModel is the row type of that datasource: a row is either a header
 * label or a channel, optionally marked as a local match.
 */
using TELVERIX.AsyncHelpers;
using TELVERIX.DataAccess.Infra;
using TELVERIX.DataAccess;
using TELVERIX.Domain;
using System;
using System.Threading.Tasks;
using TELVERIX.MVVM.NavigationFramework;
using TELVERIX.Services;

namespace TELVERIX.ViewModels.Search
{
    public class SearchResultViewModel : TELVERIX.MVVM.BindableBase
    {
        public bool IsHeader { get; set; }
        public string HeaderLabel { get; set; }
        public bool IsLocalResult { get; set; }
        public ChannelInfoLight Data { get; set; }

        /// <summary>
        /// This constructor makes a header row; only HeaderLabel is set and Data stays null.
        /// </summary>
        public SearchResultViewModel(string label)
        {
            IsHeader = true;
            HeaderLabel = label;
        }

        /// <summary>
        /// This constructor makes a result row; isLocalResult marks channels found in the local
        /// database.
        /// </summary>
        public SearchResultViewModel(ChannelInfoLight result, bool isLocalResult = false)
        {
            IsLocalResult = isLocalResult;
            Data = result;
        }
    }

    public class SearchViewModel : BaseViewModel
    {
        private readonly AsyncLock _launchSearchForAsyncLock = new AsyncLock();

        private string _searchedText;
        public string SearchedText
        {
            get { return _searchedText; }
            set
            {
                if (SetProperty(ref _searchedText, value))
                {
                    // Started without awaiting, so every keystroke that changes the text begins
                    // its own debounced search.
                    LaunchSearchForAsync(value);
                }
            }
        }

        private ChannelSearchDatasource _searchResults;
        public ChannelSearchDatasource ChannelSearchResults
        {
            get { return _searchResults; }
            set { SetProperty(ref _searchResults, value); }
        }

        private async Task LaunchSearchForAsync(string searchedText)
        {
            // Cancels before the empty check, so clearing the box stops the old search but leaves
            // its results in place.
            CancelCurrentSearch();
            if (string.IsNullOrEmpty(searchedText)) { return; }

            using (await _launchSearchForAsyncLock.LockAsync())
            {
                // We ignore out of date searching requests. (It appen when user is typing too fast for example)
                if (!string.Equals(searchedText, SearchedText, StringComparison.OrdinalIgnoreCase)) { return; }

                // if the search did not change for at least 300ms we launch it. It allow to batch a lot of requests
                await Task.Delay(300);
                // Checked again after the delay. Typing "ab" then "abc" within 300 ms makes the
                // "ab" call return here.
                if (!string.Equals(SearchedText, searchedText, StringComparison.OrdinalIgnoreCase)) { return; }

                // Creating the datasource starts its first load; the previous datasource was
                // already cancelled above.
                ChannelSearchResults = new ChannelSearchDatasource(searchedText);
            }
        }

        private void CancelCurrentSearch()
        {
            ChannelSearchResults?.Cancel();
        }
    }
}
