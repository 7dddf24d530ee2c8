using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using TELVERIX.Droid.Helpers;
using TELVERIX.Services;
using TELVERIX.ViewModels;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace TELVERIX.Droid.Views.Channel
{
    /// <summary>
    /// A channel's page: its videos grouped by month, and its info. A group's menu marks the
    /// group, alone or with all previous, as seen or not seen.
    /// </summary>
    [Activity(Label = "Channel Tracker")]
    public class ChannelActivity : AppCompatActivity
    {
        public ChannelViewModel ViewModel { get; private set; }

        /// <summary>
        /// The group menu while it is open, else null.
        /// </summary>
        public PopupMenu DisplayedPopupMenu { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.ChannelLayout);

            // The view model is built before base.OnCreate, so fragments restored there can
            // already reach it.
            var param = AndroidNavigationService.GetParameters<NavigateToChannelParam>(Intent);
            ViewModel = new ChannelViewModel();
            ViewModel.Init(param.ChannelId);

            base.OnCreate(savedInstanceState);

            AndroidViewHelpers.InitToolbar(this, FindViewById<Toolbar>(Resource.Id.toolbar));
            // The title comes from the navigation parameter, so it shows before the channel info
            // loads.
            SupportActionBar.Title = param.Title;

            var viewPager = FindViewById<ViewPager>(Resource.Id.channel_viewpager);
            var tabLayout = FindViewById<TabLayout>(Resource.Id.channel_tablayout);
            viewPager.Adapter = new TabPagerAdapter(SupportFragmentManager,
                (Strings.Channel_Episodes, () => new Channel_VideoListFragment()),
                (Strings.Channel_Info, () => new Channel_InfoFragment()));
            tabLayout.SetupWithViewPager(viewPager);
            AndroidViewHelpers.ChangeFontInView(tabLayout);

            // Both loads start without being awaited and run side by side.
            ViewModel.LoadInfoAsync();
            ViewModel.LoadVideosAsync();
        }

        public void DisplayVideoGroupMenu(VideoGroupViewModel group, View anchor)
        {
            // The Mark actions take no argument; they act on SelectedGroup, so it must be set
            // before any item is clicked.
            ViewModel.SelectedGroup = group;

            var popupMenu = new PopupMenu(this, anchor);
            // Each key is the item that Menu.Add returns, so a click finds its action by that
            // item. Menu order follows insertion order.
            var actions = new Dictionary<IMenuItem, Func<Task>>
            {
                [popupMenu.Menu.Add(Strings.VideoGroup_Menu_MarkGroupAsSeen_Content)] = ViewModel.MarkGroupAsSeenAsync,
                [popupMenu.Menu.Add(Strings.VideoGroup_Menu_MarkGroupAsNOTsSeen_Content)] = ViewModel.MarkGroupsAsNotSeenAsync,
                [popupMenu.Menu.Add(Strings.VideoGroup_Menu_MarkGroupAndPreviousAsSeen_Content)] = ViewModel.MarkGroupAsSeenWithPreviousAsync,
                [popupMenu.Menu.Add(Strings.VideoGroup_Menu_MarkGroupAndPreviousAsNotSeen_Content)] = ViewModel.MarkGroupAsNotSeenWithPreviousAsync,
            };
            popupMenu.MenuItemClick += (sender, e) => actions[e.Item]();
            // Cleared on dismiss, so DisplayedPopupMenu is non-null only while the menu is shown.
            popupMenu.DismissEvent += (sender, e) => DisplayedPopupMenu = null;
            DisplayedPopupMenu = popupMenu;
            popupMenu.Show();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any menu item, including the toolbar's up arrow, closes the page.
            Finish();
            return base.OnOptionsItemSelected(item);
        }
    }
}
