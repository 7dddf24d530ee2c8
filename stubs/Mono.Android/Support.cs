// Stand-in for the Android support libraries (Android.Support.V4, V7, Design): fragments, pagers,
// tabs, toolbars, lists and dialogs, built on the platform stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => Android.ResourceTable.Color(id);
    }
}

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }
        internal List<Fragment> Fragments { get; } = new List<Fragment>();

        /// <summary>
        /// Attaches a fragment to the activity and builds its view; it resumes with the activity.
        /// </summary>
        internal Android.Views.View Attach(Fragment fragment, ViewGroup container)
        {
            fragment.Activity = Activity;
            Fragments.Add(fragment);
            var view = fragment.OnCreateView(LayoutInflater.From(Activity), container, null);
            if (Activity.IsResumed)
                fragment.OnResume();
            return view;
        }

        internal void Remove(Fragment fragment)
        {
            Fragments.Remove(fragment);
            fragment.OnDestroy();
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        internal override void PerformResume()
        {
            base.PerformResume();
            foreach (var fragment in SupportFragmentManager.Fragments.ToList())
                fragment.OnResume();
        }

        internal override void PerformDestroy()
        {
            foreach (var fragment in SupportFragmentManager.Fragments.ToList())
                SupportFragmentManager.Remove(fragment);
            base.PerformDestroy();
        }
    }

    public abstract class FragmentStatePagerAdapter : PagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
        }

        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public abstract Fragment GetItem(int position);

        public virtual void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
        }
    }
}

namespace Android.Support.V4.View
{
    public static class GravityCompat
    {
        public const int Start = 8388611;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event Action Changed;

        public abstract int Count { get; }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>
    /// Builds every page of its adapter; only the current one shows.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private readonly List<Fragment> _pages = new List<Fragment>();
        private PagerAdapter _adapter;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                    _adapter.Changed -= BuildPages;
                _adapter = value;
                // Setting null throws here, where the real pager accepts null to clear its
                // adapter.
                _adapter.Changed += BuildPages;
                BuildPages();
            }
        }

        public int CurrentItem { get; private set; }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        internal event Action PagesChanged;

        internal override IEnumerable<Android.Views.View> VisibleChildren => base.VisibleChildren.Skip(CurrentItem).Take(1);

        /// <summary>
        /// The item is stored unclamped in this stub, whereas the real pager clamps it into 0 to
        /// Count − 1 before selecting it.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var changed = item != CurrentItem;
            CurrentItem = item;
            if (changed)
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        private void BuildPages()
        {
            var fragmentManager = ((FragmentActivity)Context).SupportFragmentManager;
            // Every page is destroyed and rebuilt on each change in this stub, whatever
            // GetItemPosition answers; the real pager keeps pages that report PositionUnchanged.
            foreach (var page in _pages.ToList())
                fragmentManager.Remove(page);
            _pages.Clear();
            RemoveAllViews();
            var adapter = (FragmentStatePagerAdapter)_adapter;
            // All positions are built and attached at once here, where the real pager by default
            // keeps only the current page and one on each side.
            for (var position = 0; position < adapter.Count; position++)
            {
                var fragment = adapter.GetItem(position);
                _pages.Add(fragment);
                AddView(fragmentManager.Attach(fragment, this));
            }
            CurrentItem = Math.Min(CurrentItem, Math.Max(0, adapter.Count - 1));
            PagesChanged?.Invoke();
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>
    /// Its first child is the content; the second, the drawer, shows only while open.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        private bool _isOpen;

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override IEnumerable<Android.Views.View> VisibleChildren => _isOpen ? base.VisibleChildren : base.VisibleChildren.Take(1);

        /// <summary>
        /// The gravity is ignored in this stub; the real layout opens the drawer on that edge and
        /// throws when no drawer has that gravity.
        /// </summary>
        public void OpenDrawer(int gravity) => _isOpen = true;

        public void CloseDrawers() => _isOpen = false;
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// One tab a page of its pager, titled by the adapter; a tap on a tab selects its page.
    /// </summary>
    public class TabLayout : ViewGroup
    {
        private ViewPager _viewPager;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetupWithViewPager(ViewPager viewPager)
        {
            _viewPager = viewPager;
            viewPager.PagesChanged += BuildTabs;
            viewPager.PageSelected += (sender, e) => SelectTab();
            BuildTabs();
        }

        private void BuildTabs()
        {
            RemoveAllViews();
            for (var position = 0; position < _viewPager.Adapter.Count; position++)
            {
                var page = position;
                var tab = new TextView(Context) { Id = Android.Resource.Id.Text1, Text = _viewPager.Adapter.GetPageTitleFormatted(page)?.ToString() };
                tab.Click += (sender, e) => _viewPager.SetCurrentItem(page, true);
                AddView(tab);
            }
            SelectTab();
        }

        private void SelectTab()
        {
            for (var position = 0; position < ChildCount; position++)
                GetChildAt(position).Selected = position == _viewPager.CurrentItem;
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            toolbar.Title = toolbar.Title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            SupportActionBar = new ActionBar(toolbar);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.Support.V7.Widget.Toolbar _toolbar;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _toolbar = toolbar;
        }

        public string Title
        {
            get => _toolbar.Title;
            set => _toolbar.Title = value;
        }

        /// <summary>
        /// The flag is ignored: false still adds the up button here, where the real action bar
        /// shows or hides it according to the flag.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => _toolbar.ShowNavigationButton();
    }

    public class AlertDialog : Java.Lang.Object
    {
        private AlertDialog(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }
        internal string Title { get; private set; }
        internal string Message { get; private set; }
        internal List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public event EventHandler CancelEvent;

        public void Dismiss() => Android.Host.Dialogs.Remove(this);

        /// <summary>
        /// The back key on a dialog: it goes, and its cancel listeners hear of it.
        /// </summary>
        internal void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        internal string Describe() => "dialog: " + Title + " | " + Message?.Replace("\n", "\\n") + " | " + string.Join(" ", Buttons.Select(b => "[" + b.Text + "]"));

        internal void Click(string text)
        {
            var button = Buttons.First(b => b.Text == text);
            Dismiss();
            button.Handler?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                // Each call adds another button in this stub, where the real builder keeps one
                // positive button and a later call replaces the earlier one.
                _dialog.Buttons.Add((text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Insert(0, (text, handler));
                return this;
            }

            public AlertDialog Show()
            {
                Android.Host.Dialogs.Add(_dialog);
                Android.Host.Report(_dialog.Describe());
                return _dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// Shows its title, and the up button once the action bar asks for it; the up button
    /// selects the activity's "home" item, as on the device.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        private TextView _title;

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title
        {
            get => _title?.Text;
            set
            {
                if (_title == null)
                    AddView(_title = new TextView(Context));
                _title.Text = value;
            }
        }

        internal void ShowNavigationButton()
        {
            if (FindViewById(Android.Resource.Id.Home) != null)
                return;
            var up = new ImageButton(Context) { Id = Android.Resource.Id.Home };
            up.Click += (sender, e) => ((Activity)Context).OnOptionsItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home, "home"));
            AddView(up, 0);
        }
    }

    /// <summary>
    /// Builds and binds a row for every item of its adapter, reusing the holders of the rows it
    /// drops, as the device does when it recycles.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal int ScrollPosition { get; private set; }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            layout.RecyclerView = this;
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        public void SetAdapter(Adapter adapter)
        {
            _adapter = adapter;
            adapter.RecyclerView = this;
            BuildRows();
        }

        public Adapter GetAdapter() => _adapter;

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public void ScrollToPosition(int position)
        {
            var dy = position - ScrollPosition;
            ScrollPosition = position;
            foreach (var listener in _scrollListeners.ToList())
                listener.OnScrolled(this, 0, dy);
        }

        private void BuildRows()
        {
            var recycled = _holders.ToList();
            _holders.Clear();
            RemoveAllViews();
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                var holder = recycled.FirstOrDefault(h => h.ItemViewType == viewType);
                if (holder == null)
                    holder = _adapter.OnCreateViewHolder(this, viewType);
                recycled.Remove(holder);
                holder.ItemViewType = viewType;
                _adapter.OnBindViewHolder(holder, position);
                _holders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => RecyclerView?.BuildRows();

            public void NotifyItemChanged(int position)
            {
                if (RecyclerView != null && position < RecyclerView._holders.Count)
                    OnBindViewHolder(RecyclerView._holders[position], position);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
            internal int ItemViewType { get; set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }
    }

    /// <summary>
    /// Every row is on the screen; the first visible is the one last scrolled to.
    /// </summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        public int FindFirstVisibleItemPosition() => RecyclerView.ScrollPosition;

        public int FindLastVisibleItemPosition() => RecyclerView.ChildCount - 1;
    }
}
