using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using TELVERIX.Droid.Helpers;
using TELVERIX.Helpers.IOC;
using TELVERIX.Models;
using TELVERIX.MVVM.NavigationFramework;
using TELVERIX.Services;
using TELVERIX.ViewModels;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace TELVERIX.Droid.Views.Home
{
    /// <summary>
    /// The home page: the next videos to see and the subscriptions, each in a tab; the up button
    /// opens the user menu, the options menu the search page.
    /// </summary>
    [Activity(Label = "Channel Tracker")]
    public class HomeActivity : AppCompatActivity
    {
        /// <summary>
        /// Item ids for the options menu. Search and Add lead to the same page.
        /// </summary>
        private const int SearchMenuItemId = 1;
        private const int AddMenuItemId = 2;

        private DrawerLayout _drawerLayout;
        /// <summary>
        /// False until the first OnResume, so later resumes are reported as Back navigation.
        /// </summary>
        private bool _wasShown;

        public HomeViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.HomeLayout);

            ViewModel = new HomeViewModel();
            // The handler keeps the toolbar title in step with WelcomeHeaderText.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            AndroidViewHelpers.InitToolbar(this, FindViewById<Toolbar>(Resource.Id.toolbar));
            SupportActionBar.Title = ViewModel.WelcomeHeaderText;

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.home_drawerLayout);
            InitUserMenu();

            var viewPager = FindViewById<ViewPager>(Resource.Id.home_viewpager);
            var tabLayout = FindViewById<TabLayout>(Resource.Id.home_tablayout);
            viewPager.Adapter = new TabPagerAdapter(SupportFragmentManager,
                (Strings.Home_NextToSeePanelTitle, () => new Home_NextToSeeFragment()),
                (Strings.Home_SubscriptionsPanelTitle, () => new Home_SubscriptionsFragment()));
            tabLayout.SetupWithViewPager(viewPager);
            // ViewPager does not raise PageSelected for the page it starts on, so the first tab is
            // loaded below.
            viewPager.PageSelected += (sender, e) => LoadTab(e.Position);
            AndroidViewHelpers.ChangeFontInView(tabLayout);
            LoadTab(0);
        }

        private void LoadTab(int position)
        {
            if (position == 0)
                ViewModel.LoadNextEpisodesAsync(false);
            else
                ViewModel.LoadSubscriptionsAsync(false);
        }

        private void InitUserMenu()
        {
            var messageService = ServiceLocator.Resolve<IMessageService>();
            var navigationService = ServiceLocator.Resolve<INavigationService>();
            // A click indexes this list by position, so it must keep the adapter's order. Remove
            // ads and Say thank you both open the donation page.
            var items = new List<MenuItem>
            {
                new MenuItem(Strings.Home_UserMenu_About, Resource.Drawable.info, () => messageService.DisplayAboutAsync()),
                new MenuItem(Strings.Home_UserMenu_RemoveAds, Resource.Drawable.visibility_off, navigationService.NavigateToDonationPage),
                new MenuItem(Strings.Home_UserMenu_SayThankYou, Resource.Drawable.badges_md, navigationService.NavigateToDonationPage),
                new MenuItem(Strings.Global_ContactMe, Resource.Drawable.mail, () => messageService.OpenContactMeMailAsync()),
                new MenuItem(Strings.Global_FacebookPage, Resource.Drawable.facebook, messageService.OpenFacebookPage),
            };
            var userMenu = FindViewById<ListView>(Resource.Id.home_userMenuListView);
            userMenu.Adapter = new MenuItemArrayAdapter(this, items);
            userMenu.ItemClick += (sender, e) =>
            {
                // The drawer closes before the command runs, so a page it opens is not covered by
                // the drawer.
                _drawerLayout.CloseDrawers();
                items[e.Position].Command.Execute(null);
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The first resume reports New and every later one reports Back.
            ViewModel.OnNavigatedToAsync(_wasShown ? PageNavigationMode.Back : PageNavigationMode.New);
            _wasShown = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnNavigatedFrom();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.WelcomeHeaderText))
                SupportActionBar.Title = ViewModel.WelcomeHeaderText;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The order argument puts Search before Add.
            menu.Add(0, SearchMenuItemId, 0, Strings.Home_TopMenu_Search);
            menu.Add(0, AddMenuItemId, 1, Strings.Home_TopMenu_Add);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up button opens the user menu here instead of closing the page.
                case Android.Resource.Id.Home:
                    _drawerLayout.OpenDrawer(GravityCompat.Start);
                    return true;
                // Add has no page of its own. Channels are added from the search page.
                case SearchMenuItemId:
                case AddMenuItemId:
                    ServiceLocator.Resolve<INavigationService>().NavigateToSearchPage();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
