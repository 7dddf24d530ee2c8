using System.ComponentModel;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TELVERIX.ViewModels;

namespace TELVERIX.Droid.Views.Home
{
    /// <summary>
    /// A home tab: a list of what the view model holds, its loader, and Global_NothingToDisplay
    /// when it is empty.
    /// </summary>
    public abstract class Home_ListFragment : Fragment
    {
        private RecyclerView _recyclerView;
        private View _loader;
        private TextView _emptyText;

        protected HomeViewModel ViewModel { get; private set; }

        protected abstract string DataPropertyName { get; }
        protected abstract bool IsLoading { get; }
        protected abstract bool IsEmpty { get; }

        protected abstract RecyclerView.Adapter CreateAdapter();

        protected abstract void UpdateData(RecyclerView.Adapter adapter);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Both tabs share the activity's view model, so each tab sees the same data and
            // loading flags.
            View view = inflater.Inflate(Resource.Layout.Home_ListFragment, null);
            // The cast requires the host to be a HomeActivity.
            ViewModel = ((HomeActivity)Activity).ViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            _loader = view.FindViewById(Resource.Id.home_loader);
            _emptyText = view.FindViewById<TextView>(Resource.Id.home_emptyText);
            _emptyText.Text = Strings.Global_NothingToDisplay;
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.home_recycler);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            _recyclerView.SetAdapter(CreateAdapter());
            // Run once here, since the view model may already be loaded when the view is built.
            ComputeVisibility();
            return view;
        }

        public override void OnDestroy()
        {
            // The view model outlives the fragment; leaving the handler attached would keep this
            // fragment alive.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroy();
        }

        private void ComputeVisibility()
        {
            _loader.Visibility = IsLoading ? ViewStates.Visible : ViewStates.Gone;
            _emptyText.Visibility = IsEmpty ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// A change to the tab's data only rebinds the rows. Any other property only recomputes the
        /// loader and empty text, including properties that belong to the other tab.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DataPropertyName)
                UpdateData(_recyclerView.GetAdapter());
            else
                ComputeVisibility();
        }
    }
}
