/*
 * Holds the results of one channel search as an observable list that mixes header rows, local
 * matches and YouTube results. The constructor starts the first load. Later pages are fetched by
 * calling LoadMoreItemsInternalAsync, which resumes from the stored next-page token. On the first
 * page, titles already in the local database are inserted under their own header before the remote
 * results. The state properties raise change notifications so a view can show loading, error and
 * empty states. One CancellationTokenSource, cancelled through Cancel, stops both the remote query
 * and further list updates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using TELVERIX.DataAccess;
using TELVERIX.Domain;
using TELVERIX.Services;
using TELVERIX.AsyncHelpers;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.ViewModels.Search
{
    public class ChannelSearchDatasource : ObservableCollection<SearchResultViewModel>
    {
        /// <summary>
        /// Null means the local search has not run yet, and null &gt; 0 is false, so this reads
        /// false both before the lookup and when it found nothing.
        /// </summary>
        public bool HasLocalItems => _addedFromLocalSource > 0;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
        }

        public bool IsInError
        {
            get { return _isInError; }
            set
            {
                _isInError = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsInError)));
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                // DataLoading fires on every assignment, including when loading ends and the value
                // is set back to false.
                RaiseDataLoading();
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }

        public bool IsNoResultSearch
        {
            get { return _isNoResultSearch; }
            set
            {
                _isNoResultSearch = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsNoResultSearch)));
            }
        }

        public bool HasMoreItems
        {
            get { return _hasMoreItems; }
            private set
            {
                _hasMoreItems = value;
                // Turning paging off with an empty list marks the search as having no results. If
                // IsInError is already set, the flag stays false, so an error is not shown as "no
                // results".
                if (!value && Count <= 0)
                {
                    IsNoResultSearch = !IsInError;
                }
            }
        }

        public int NumberOfLocalItems
        {
            get
            {
                var addedFromLocalSource = _addedFromLocalSource ?? 0;
                // _addedFromLocalSource counts the header row too, so 3 matches are stored as 4
                // and reported here as 3; null and 0 both give 0.
                return addedFromLocalSource <= 0 ? 0 : addedFromLocalSource - 1;
            }
        }

        /// <summary>
        /// Stays null until the local lookup has run; afterwards it is 0 or the match count plus
        /// one.
        /// </summary>
        private int? _addedFromLocalSource;
        private readonly string _searchedText;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// An empty token requests the first page; each response overwrites it with the token for
        /// the following page.
        /// </summary>
        private string _nextTokenToUse = "";
        private bool _hasMoreItems;
        private string _errorMessage;
        private bool _isInError;
        private bool _isLoading;
        private bool _isNoResultSearch;

        public event EventHandler DataLoaded;
        private void RaiseDataLoaded() { DataLoaded?.Invoke(this, EventArgs.Empty); }

        public event EventHandler DataLoading;
        private void RaiseDataLoading() { DataLoading?.Invoke(this, EventArgs.Empty); }

        public ChannelSearchDatasource(string searchedText)
        {
            _searchedText = searchedText;
            _cancellationTokenSource = new CancellationTokenSource();

            if (!string.IsNullOrEmpty(searchedText))
            {
                // The returned task is not awaited, so loading runs in the background while
                // construction finishes. Nothing loads for null or empty text.
                LoadMoreItemsInternalAsync();
                IsLoading = true;
                HasMoreItems = true;
            }
        }

        public void Cancel()
        {
            // Cancel(true) can rethrow exceptions from registered callbacks; they are swallowed so
            // cancelling never fails the caller.
            try { _cancellationTokenSource.Cancel(true); } catch { }
        }

        private readonly AsyncLock _loadMoreItemsInternalAsyncLock = new AsyncLock();

        public async Task LoadMoreItemsInternalAsync()
        {
            // Returns at once while a load is in progress, so repeated scroll-triggered calls do
            // not queue duplicate page requests.
            if (IsLoading) { return; }

            using (await _loadMoreItemsInternalAsyncLock.LockAsync())
            {
                try
                {
                    IsLoading = true;
                    IsInError = false;

                    // We load the page before the add local source thing to get the information as fast as possible
                    var page = (int)Math.Floor((double)Count / SearchForChannelQuery.PageSize) + 1;

                    // The remote query is started before the local lookup is awaited, so both run
                    // at the same time.
                    var remoteSearchTask = new SearchForChannelQuery(_searchedText, _nextTokenToUse).ExecuteAsync(_cancellationTokenSource.Token);

                    // Local matches are added only while on the first page and only once, because
                    // the null check fails after the lookup has run.
                    if (page <= 1 && _addedFromLocalSource == null)
                    {
                        await IncludeLocalResultsAsync();
                        // Stops before any remote rows are added if the search was cancelled
                        // during the local lookup.
                        _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                        // Raised early so the view can show local matches before the remote
                        // results arrive.
                        RaiseDataLoaded();
                    }

                    var result = await remoteSearchTask;
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    // The YouTube header is added only on the first page and only when at least
                    // one remote result came back.
                    if (page <= 1 && result.Results.Count > 0) { Add(new SearchResultViewModel(Strings.Search_GroupHeader_FoundOnYoutube)); }

                    foreach (var channel in result.Results)
                    {
                        Add(new SearchResultViewModel(channel));
                    }

                    // Stores the token for the next call.
                    _nextTokenToUse = result.NextPageToken;

                    // Only the YouTube results count against YouTube's total: headers and local
                    // results are left out, so local matches do not end paging early.
                    HasMoreItems = result.TotalNumberOfItems > this.Count(r => !r.IsHeader && !r.IsLocalResult);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled search stops paging without setting IsInError.
                    HasMoreItems = false;
                }
                catch (Exception ex)
                {
                    // Set before HasMoreItems, so the HasMoreItems setter sees the error and does
                    // not report an empty result.
                    IsInError = true;
                    HasMoreItems = false;
                    ErrorMessage = Strings.Error_GenericText;

                    // The searched text is passed as the action so the failing query is recorded
                    // with the exception.
                    ex.RecordExceptionForAnalytic("SearchViewModel::LoadMoreItemsInternalAsync", _searchedText);
                }
                finally
                {
                    // Runs on success, cancellation and failure alike, clearing the loading flag
                    // and notifying listeners.
                    IsLoading = false;
                    RaiseDataLoaded();
                }
            }
        }

        private async Task IncludeLocalResultsAsync()
        {
            try
            {
                // The search through the local database is performed here
                var searchedText = _searchedText == null ? string.Empty : _searchedText.Trim();
                var infoList = (await new GetInfoOnHomeQuery().ExecuteAsync())
                                    .Where((i) => i.Title.IndexOf(searchedText, StringComparison.OrdinalIgnoreCase) != -1)
                                    .OrderBy(i => i.Title.IndexOf(searchedText, StringComparison.OrdinalIgnoreCase)).ToList();

                if (infoList.Count > 0)
                {
                    Add(new SearchResultViewModel(Strings.Search_GroupHeader_LocalResult + " (" + infoList.Count + ")"));
                    // The stored count includes the header row just added.
                    _addedFromLocalSource = infoList.Count + 1;
                }
                else
                {
                    _addedFromLocalSource = 0;
                }

                foreach (var infoOnHome in infoList)
                {
                    var channel = new ChannelInfoLight { Title = infoOnHome.Title, Id = infoOnHome.Id, ThumbnailDefault = infoOnHome.ImagePosterUrl };

                    Add(new SearchResultViewModel(channel, true));
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is recorded and swallowed so remote results still load.
                // _addedFromLocalSource then stays null, so a later first-page load tries the
                // lookup again.
                ex.RecordExceptionForAnalytic("ShowSearchDatasource", "IncludeLocalResultsAsync");
            }
        }
    }
}
