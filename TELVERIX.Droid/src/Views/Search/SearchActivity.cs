using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using TELVERIX.Common;
using TELVERIX.Domain;
using TELVERIX.Droid.Helpers;
using TELVERIX.Droid.Services;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using TELVERIX.ViewModels.Search;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace TELVERIX.Droid.Views.Search
{
    /// <summary>
    /// Searches the subscriptions and YouTube's channels as the user types. A subscription opens
    /// its channel page; a channel found on YouTube is subscribed to first.
    /// </summary>
    [Activity(Label = "Channel Tracker")]
    public class SearchActivity : AppCompatActivity
    {
        /// <summary>
        /// Null until the first search, so every use goes through null checks.
        /// </summary>
        private SearchResultsRecyclerAdapter _adapter;
        private ChannelSearchDatasource _results;
        private TextView _tutorialText;
        private View _loader;
        private TextView _noResultText;
        private TextView _errorText;
        private Button _loadMoreButton;

        public SearchViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SearchLayout);
            AndroidViewHelpers.InitToolbar(this, FindViewById<Toolbar>(Resource.Id.toolbar));

            ViewModel = new SearchViewModel();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            var searchText = FindViewById<EditText>(Resource.Id.search_editText);
            searchText.Hint = Strings.Search_Hint;
            // Every keystroke sets SearchedText; string.Concat turns the character sequence into a
            // string.
            searchText.TextChanged += (sender, e) => ViewModel.SearchedText = string.Concat(e.Text);

            _tutorialText = FindViewById<TextView>(Resource.Id.search_tutorialText);
            _tutorialText.Text = Strings.Search_Tutorial_Text;
            _noResultText = FindViewById<TextView>(Resource.Id.search_noResultText);
            _noResultText.Text = Strings.Global_NothingToDisplay;
            _errorText = FindViewById<TextView>(Resource.Id.search_errorText);
            _loader = FindViewById(Resource.Id.search_loader);
            _loadMoreButton = FindViewById<Button>(Resource.Id.search_loadMoreButton);
            _loadMoreButton.Text = Strings.Global_LoadMoreButton_Text;
            // Nothing to load before the first search, and the button is hidden then anyway.
            _loadMoreButton.Click += (sender, e) => _results?.LoadMoreItemsInternalAsync();

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.search_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // The adapter must exist before Refresh, which writes into it.
            recyclerView.SetAdapter(_adapter = new SearchResultsRecyclerAdapter(this));
            // With no results yet, this shows only the tutorial text.
            Refresh();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewModel.ChannelSearchResults))
                return;
            // The handlers move from the old result set to the new one, so an earlier search can
            // no longer redraw the list.
            if (_results != null)
            {
                _results.DataLoading -= Results_Changed;
                _results.DataLoaded -= Results_Changed;
            }
            _results = ViewModel.ChannelSearchResults;
            _results.DataLoading += Results_Changed;
            _results.DataLoaded += Results_Changed;
            Refresh();
        }

        private void Results_Changed(object sender, EventArgs e) => Refresh();

        private void Refresh()
        {
            // ToList copies the rows, so the adapter's list does not change while more results
            // load.
            _adapter.UpdateData(_results?.ToList() ?? new List<SearchResultViewModel>());
            // The tutorial shows only before any search has produced a result set.
            _tutorialText.Visibility = _results == null ? ViewStates.Visible : ViewStates.Gone;
            _loader.Visibility = _results?.IsLoading == true ? ViewStates.Visible : ViewStates.Gone;
            // Hidden while loading, so the button cannot start a second load over a running one.
            _loadMoreButton.Visibility = _results?.HasMoreItems == true && !_results.IsLoading ? ViewStates.Visible : ViewStates.Gone;
            _noResultText.Visibility = _results?.IsNoResultSearch == true ? ViewStates.Visible : ViewStates.Gone;
            _errorText.Visibility = _results?.IsInError == true ? ViewStates.Visible : ViewStates.Gone;
            _errorText.Text = _results?.ErrorMessage;
        }

        /// <summary>
        /// A result already among the subscriptions opens its channel at once. A YouTube result is
        /// subscribed to first, and a failed subscription keeps the user on this page.
        /// </summary>
        private async void OpenResult(SearchResultViewModel result)
        {
            var navigationService = ServiceLocator.Resolve<INavigationService>();
            if (!result.IsLocalResult)
            {
                var messageService = (AndroidMessageService)ServiceLocator.Resolve<IMessageService>();
                messageService.CreateLoader(Strings.Global_SubscribingToAChannel);
                var subscribed = await ChannelSubscriptionManager.TrySubscribeToChannelAsync(result.Data.Id);
                // The loader is cleared before either outcome is shown.
                messageService.CurrentPopup = null;
                if (!subscribed)
                {
                    await messageService.DisplayErrorToastAsync(null);
                    return;
                }
            }
            navigationService.NavigateToChannelPage(new NavigateToChannelParam(result.Data.Id, result.Data.Title));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Finish();
            return base.OnOptionsItemSelected(item);
        }

        private class SearchResultsRecyclerAdapter : RecyclerView.Adapter
        {
            private const int HeaderViewType = 0;
            private const int ResultViewType = 1;

            private readonly SearchActivity _activity;
            private List<SearchResultViewModel> _rows = new List<SearchResultViewModel>();

            public SearchResultsRecyclerAdapter(SearchActivity activity)
            {
                _activity = activity;
            }

            public void UpdateData(List<SearchResultViewModel> rows)
            {
                _rows = rows;
                NotifyDataSetChanged();
            }

            public override int ItemCount => _rows.Count;

            /// <summary>
            /// Headers and results share one list and are told apart by IsHeader.
            /// </summary>
            public override int GetItemViewType(int position) => _rows[position].IsHeader ? HeaderViewType : ResultViewType;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var layout = viewType == HeaderViewType ? Resource.Layout.Search_HeaderRow : Resource.Layout.Search_ResultRow;
                return new SearchResultViewHolder(_activity, LayoutInflater.From(parent.Context).Inflate(layout, parent, false));
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => ((SearchResultViewHolder)holder).Fill(_rows[position]);
        }

        private class SearchResultViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _title;
            private readonly ImageView _image;
            private SearchResultViewModel _result;

            /// <summary>
            /// The holder keeps the activity so a click can call OpenResult.
            /// </summary>
            public SearchResultViewHolder(SearchActivity activity, View view) : base(view)
            {
                _title = view.FindViewById<TextView>(Resource.Id.search_row_title);
                _image = view.FindViewById<ImageView>(Resource.Id.search_row_image);
                view.Click += (sender, e) =>
                {
                    // The comparison is false for a header and for a holder not yet filled.
                    if (_result?.IsHeader == false)
                        activity.OpenResult(_result);
                };
            }

            public void Fill(SearchResultViewModel result)
            {
                _result = result;
                if (result.IsHeader)
                {
                    _title.Text = result.HeaderLabel;
                    return;
                }
                _title.Text = result.Data.Title;
                // An empty thumbnail URL cannot be loaded, so the placeholder is shown directly.
                if (string.IsNullOrEmpty(result.Data.ThumbnailDefault))
                    Picasso.With(ItemView.Context).Load(ThemeHelper.SquarePlaceholder).Into(_image);
                else
                    Picasso.With(ItemView.Context).Load(result.Data.ThumbnailDefault).Placeholder(ThemeHelper.SquarePlaceholder).Into(_image);
            }
        }
    }
}
