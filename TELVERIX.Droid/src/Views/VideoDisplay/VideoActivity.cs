/*
 * Plays one video in a WebView sized to the screen width at 16:9, above a tab strip and a pager of
 * information pages. OnCreate builds the VideoViewModel, reads the NavigateToVideoParam carried by
 * the Intent and initializes the model with it, then sets up the toolbar, the WebView and the
 * pager. Page fragments read the model through the public ViewModel property, and each page
 * selection asks the model to load its information. The WebView's state is kept in the
 * saved-instance bundle.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using TELVERIX.Domain;
using TELVERIX.Droid.Helpers;
using TELVERIX.Services;
using TELVERIX.ViewModels;
using static Android.Support.V4.View.ViewPager;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace TELVERIX.Droid.Views.VideoDisplay
{
    /// <summary>
    /// The listed configuration changes, such as rotation, do not recreate the activity, so
    /// OnCreate is not rerun and the playing video is kept.
    /// </summary>
    [Activity(Label = "Channel Tracker", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class VideoActivity : AppCompatActivity
    {
        public VideoViewModel ViewModel { get; private set; }
        public NavigateToVideoParam Param { get; private set; }
        private WebView _webView;
        private ViewPager _viewPager;
        private TabLayout _tabLayout;
        private int _selectedViewPagePageIndex;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window features must be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.VideoLayout);

            if (ViewModel == null)
            {
                ViewModel = new VideoViewModel();
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            // Read before Init and before the title check below, which both use it.
            Param = AndroidNavigationService.GetParameters<NavigateToVideoParam>(Intent);

            ViewModel.Init(Param);

            base.OnCreate(savedInstanceState);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            AndroidViewHelpers.InitToolbar(this, toolbar);

            if (!string.IsNullOrEmpty(Param.Title))
            {
                SupportActionBar.Title = Param.Title;
            }

            // Not awaited: InitWebview runs until it first awaits reading the HTML asset, then
            // InitViewPager continues while the file is read.
            InitWebview(savedInstanceState);
            InitViewPager();
        }

        private void InitViewPager()
        {
            _viewPager = FindViewById<ViewPager>(Resource.Id.video_viewpager);
            _tabLayout = FindViewById<TabLayout>(Resource.Id.video_tablayout);
            SetViewPagerAdapter();
            _tabLayout.SetupWithViewPager(_viewPager);
            _viewPager.PageSelected += ViewPager_PageSelected;
            AndroidViewHelpers.ChangeFontInView(_tabLayout);
        }

        private void SetViewPagerAdapter()
        {
            // A second call resets to the first page and recounts. Because the adapter's
            // GetItemPosition returns PositionNone, NotifyDataSetChanged rebuilds every page.
            if (_viewPager.Adapter != null)
            {
                _viewPager.SetCurrentItem(0, false);
                ((VideoViewPagerAdapter)_viewPager.Adapter).ComputeMax();
                _viewPager.Adapter.NotifyDataSetChanged();
            }
            else
            {
                var adapter = new VideoViewPagerAdapter(SupportFragmentManager);
                _viewPager.Adapter = adapter;
            }
            // Setting up the first page does not raise PageSelected, so the action for page 0 is
            // run here.
            ExecuteViewPagerSelectedPageAction(0);
        }

        private void ViewPager_PageSelected(object sender, PageSelectedEventArgs e)
        {
            var position = e.Position;

            ExecuteViewPagerSelectedPageAction(position);

            AndroidViewHelpers.ChangeFontInView(_tabLayout);
        }

        private void ExecuteViewPagerSelectedPageAction(int position)
        {
            //Les actions effectuées quand le viewpage se met sur une nouvelle page

            _selectedViewPagePageIndex = position;
            // Not awaited; the fragment sees the result through the model's IsLoadingInfo and
            // Video property changes.
            ViewModel.LoadInfoAsync();
        }


        private async System.Threading.Tasks.Task InitWebview(Bundle savedInstanceState)
        {
            _webView = FindViewById<WebView>(Resource.Id.webview);
            var bgChrome = FindViewById<ViewGroup>(Resource.Id.fullscreen_custom_content);

            float aspectRatio = (16f / 9f);
            // Height from screen width: a 1080 px wide screen gives 1080 / 1.777… = 607.5, stored
            // as 607 px.
            var divideHeight = Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels / aspectRatio;

            _webView.LayoutParameters.Height = (int)divideHeight;

            _webView.SetWebChromeClient(new VideoWebChromeClient(bgChrome));
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.SetAppCacheEnabled(true);
            _webView.Settings.AllowFileAccess = true;

            // A fresh start loads the player page; after recreation the WebView's saved state is
            // restored instead of reloading it.
            if (savedInstanceState == null)
            {
                using (TextReader streamReader = new StreamReader(Assets.Open("videoplayer.html")))
                {
                    var html = await streamReader.ReadToEndAsync();
                    // Every %1 in the template becomes the embed address for Param.VideoId.
                    html = html.Replace("%1", "http://www.youtube.com/embed/" + Param.VideoId);

                    _webView.LoadData(html, "text/html", "UTF-8");
                }
            }
            else
            {
                _webView.RestoreState(savedInstanceState);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the WebView's history and page into the same bundle that OnCreate and
            // OnRestoreInstanceState read back.
            _webView.SaveState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            _webView.RestoreState(savedInstanceState);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Pauses and resumes the page along with the activity; the null check covers calls
            // made before InitWebview has found the view.
            _webView?.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _webView?.OnResume();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every menu item, including the toolbar's up arrow, closes the activity.
            Finish();
            return base.OnOptionsItemSelected(item);
        }
    }
}
