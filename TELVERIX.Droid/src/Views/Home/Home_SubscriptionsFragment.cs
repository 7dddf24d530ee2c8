using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using TELVERIX.Droid.Helpers;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using TELVERIX.ViewModels;
using TELVERIX.ViewModels.Home;

namespace TELVERIX.Droid.Views.Home
{
    /// <summary>
    /// The subscriptions in their groups; a row opens its channel page.
    /// </summary>
    public class Home_SubscriptionsFragment : Home_ListFragment
    {
        protected override string DataPropertyName => nameof(HomeViewModel.Subscriptions);
        protected override bool IsLoading => ViewModel.IsLoadingSubscriptions;
        protected override bool IsEmpty => ViewModel.IsSubscriptionsEmpty;

        protected override RecyclerView.Adapter CreateAdapter() => new SubscriptionsRecyclerAdapter(Rows());

        protected override void UpdateData(RecyclerView.Adapter adapter) => ((SubscriptionsRecyclerAdapter)adapter).UpdateData(Rows());

        /// <summary>
        /// A header row (its title) before the rows of each group.
        /// </summary>
        private List<object> Rows()
        {
            // Example: groups "A" {s1, s2} and "B" {s3} give ["A", s1, s2, "B", s3]. Null
            // Subscriptions gives an empty list. Group keys must be strings, since a header row is
            // recognised as a string.
            return ViewModel.Subscriptions?.SelectMany(g => new object[] { g.Key }.Concat(g)).ToList() ?? new List<object>();
        }

        /// <summary>
        /// UpdateData swaps in the whole list and redraws every row.
        /// </summary>
        private class SubscriptionsRecyclerAdapter : RecyclerView.Adapter
        {
            private const int HeaderViewType = 0;
            private const int SubscriptionViewType = 1;

            private List<object> _rows;

            public SubscriptionsRecyclerAdapter(List<object> rows)
            {
                _rows = rows;
            }

            public void UpdateData(List<object> rows)
            {
                _rows = rows;
                NotifyDataSetChanged();
            }

            public override int ItemCount => _rows.Count;

            public override int GetItemViewType(int position) => _rows[position] is string ? HeaderViewType : SubscriptionViewType;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var layout = viewType == HeaderViewType ? Resource.Layout.Home_SubscriptionGroupRow : Resource.Layout.Home_SubscriptionRow;
                // Both layouts use one holder class. A header only needs a title, and the subtitle
                // and image are touched only for subscription rows.
                return new SubscriptionViewHolder(LayoutInflater.From(parent.Context).Inflate(layout, parent, false));
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => ((SubscriptionViewHolder)holder).Fill(_rows[position]);
        }

        private class SubscriptionViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _title;
            private readonly TextView _subtitle;
            private readonly ImageView _image;
            private SubscriptionItemViewModel _subscription;

            public SubscriptionViewHolder(View view) : base(view)
            {
                _title = view.FindViewById<TextView>(Resource.Id.subscription_row_title);
                _subtitle = view.FindViewById<TextView>(Resource.Id.subscription_row_subtitle);
                _image = view.FindViewById<ImageView>(Resource.Id.subscription_row_image);
                // Bound once per holder, this reads _subscription at click time, so a recycled
                // holder opens the row it shows now. A header leaves _subscription null, so
                // clicking it does nothing.
                view.Click += (sender, e) =>
                {
                    if (_subscription != null)
                        ServiceLocator.Resolve<INavigationService>().NavigateToChannelPage(new NavigateToChannelParam(_subscription.InfoOnHome.Id, _subscription.Title));
                };
            }

            public void Fill(object row)
            {
                // Any row that is not a subscription is taken to be a header title string.
                _subscription = row as SubscriptionItemViewModel;
                if (_subscription == null)
                {
                    _title.Text = (string)row;
                    return;
                }
                _title.Text = _subscription.Title;
                _subtitle.Text = _subscription.Subtitle;
                // An empty URL cannot be loaded, so the placeholder becomes the image itself.
                if (string.IsNullOrEmpty(_subscription.InfoOnHome.ImagePosterUrl))
                    Picasso.With(ItemView.Context).Load(ThemeHelper.SquarePlaceholder).Into(_image);
                else
                    Picasso.With(ItemView.Context).Load(_subscription.InfoOnHome.ImagePosterUrl).Placeholder(ThemeHelper.SquarePlaceholder).Into(_image);
            }
        }
    }
}
