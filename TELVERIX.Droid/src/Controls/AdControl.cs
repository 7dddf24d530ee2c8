/*
 * Shows a banner ad inside a frame, or hides itself once the in-app purchase manager reports that
 * ad removal was bought. Init inflates the layout, takes its first child as the host for the
 * AdView, subscribes weakly to the manager's ValueChanged event and runs ManageVisibility.
 * ManageVisibility either tears the AdView down or builds it once and calls Reload.
 * MiroviaAdListener swaps a placeholder text and the AdView as loads succeed or fail, and its
 * IsAdDisplayed flag decides whether a tap on the control opens the donation page.
 */
using System;
using Android.Content;
using Android.Gms.Ads;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using TELVERIX.Helpers;
using IOC = TELVERIX.Helpers.IOC;
using TELVERIX.Helpers.WeakSubscription;
using TELVERIX.Services;

namespace TELVERIX.Droid.Controls
{
    public class AdControl : FrameLayout
    {
        public const string BannerId = "ca-app-pub-0000000000000000/0000000000";

        public const string AppId = "ca-app-pub-0000000000000000~0000000000";

        private static bool _Initialized = false;

        /// <summary>
        /// Resolved once when the class is first used and shared by every instance, so all ad
        /// controls follow the same purchase state.
        /// </summary>
        private static readonly IInAppPurchaseManager _IaAppPurchaseManager = IOC.ServiceLocator.Resolve<IInAppPurchaseManager>();

        private AdView _adView;
        private TextView _adControlPlaceholder;
        private MiroviaAdListener _adListener;
        private bool _disposed;
        private ViewGroup _childViewGroup;
        private WeakEventSubscription<IInAppPurchaseManager, EventArgs> _valueChangeSubscription;

        public AdControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }

        public AdControl(Context context)
            : base(context)
        {
            Init();
        }

        public AdControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public AdControl(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public AdControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public void Init()
        {
            Inflate(Context, Resource.Layout.AdControlLayout, this);

            // The AdView is added to and removed from this first child of the inflated layout, not
            // from the frame itself.
            _childViewGroup = GetChildAt(0) as ViewGroup;
            _valueChangeSubscription = _IaAppPurchaseManager.WeakSubscribe("ValueChanged", _IaAppPurchaseManager_ValueChanged);

            if (!_Initialized)
            {
                // Runs before ManageVisibility, so the ads SDK is set up before the first AdView
                // loads.
                MobileAds.Initialize(Context, AppId);
            }
            ManageVisibility();
        }

        void _IaAppPurchaseManager_ValueChanged(object sender, EventArgs e)
        {
            // Any exception from updating the views is caught and dropped, so it does not
            // propagate back to the code raising the event.
            try
            {
                if (!_disposed)
                {
                    ManageVisibility();
                }
            }
            catch (Exception)
            {

            }
        }

        protected override void Dispose(bool disposing)
        {
            // Set before the base call so that ValueChanged events arriving afterwards skip
            // ManageVisibility.
            _disposed = true;
            base.Dispose(disposing);
        }

        internal void Reload()
        {
            // Before ManageVisibility has built the ad there is no listener and nothing to load,
            // so the call does nothing.
            if (_adListener == null)
            {
                return;
            }

            // Cleared first so that taps go to the donation page until OnAdLoaded reports the new
            // ad.
            _adListener.IsAdDisplayed = false;

            AdRequest adRequest = CreateAdRequest();
            _adView?.LoadAd(adRequest);
        }

        void ManageVisibility()
        {
            // Bought: the control is hidden, stops reacting to taps, and the AdView is detached
            // and disposed; the listener and placeholder are left as they are.
            if (_IaAppPurchaseManager.IsRemoveAdsBuyed)
            {
                Visibility = ViewStates.Gone;
                Click -= AdControl_Click;

                if (_adView != null)
                {
                    _childViewGroup.RemoveView(_adView);
                    _adView.Dispose();
                    _adView = null;
                }
            }
            else
            {
                // Not bought and no AdView yet: build it once. Later ValueChanged events with the
                // same state find _adView set and change nothing.
                if (_adView == null)
                {
                    Clickable = true;
                    Click += AdControl_Click;

                    _adControlPlaceholder = FindViewById<TextView>(Resource.Id.adControlTextView);
                    _adControlPlaceholder.Text = Strings.AdControl_Placeholder;
                    // While this listener is being built _adView is still null, so its constructor
                    // only makes the placeholder visible.
                    _adListener = new MiroviaAdListener(this);
                    _adView = new AdView(Context)
                    {
                        AdUnitId = BannerId,
                        AdSize = AdSize.Banner,
                        AdListener = _adListener,
                    };

                    _adView.SetMinimumWidth(320);

                    var lp = new LinearLayout.LayoutParams(
                        LinearLayout.LayoutParams.MatchParent,
                        LinearLayout.LayoutParams.MatchParent);

                    _adView.LayoutParameters = lp;

                    _childViewGroup.AddView(_adView, lp);

                    Invalidate();

                    // Reload has to run after the listener and AdView exist; called earlier it
                    // would return without requesting an ad.
                    Reload();
                }
            }

        }

        internal static AdRequest CreateAdRequest()
        {
            // A fresh request with no targeting options is built for every load.
            return (new AdRequest.Builder()).Build();
        }

        void AdControl_Click(object sender, System.EventArgs e)
        {
            // While an ad is showing, taps on the frame do nothing here; only the placeholder
            // state leads to the donation page.
            if (!_adListener.IsAdDisplayed)
            {
                IOC.ServiceLocator.Resolve<INavigationService>().NavigateToDonationPage();
            }
        }

        internal class MiroviaAdListener : AdListener
        {
            private readonly AdControl _adControl;

            /// <summary>
            /// False from construction and after each Reload or failed load; true only after
            /// OnAdLoaded.
            /// </summary>
            internal bool IsAdDisplayed { get; set; }

            public MiroviaAdListener(AdControl adControl)
            {
                _adControl = adControl;
                if (_adControl._adControlPlaceholder != null)
                {
                    _adControl._adControlPlaceholder.Visibility = ViewStates.Visible;
                }

                if (_adControl._adView != null)
                {
                    _adControl._adView.Visibility = ViewStates.Gone;
                }
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                base.OnAdFailedToLoad(errorCode);
                IsAdDisplayed = false;

                if (_adControl._adControlPlaceholder != null)
                {
                    _adControl._adControlPlaceholder.Visibility = ViewStates.Visible;
                }

                if (_adControl._adView != null)
                {
                    _adControl._adView.Visibility = ViewStates.Gone;
                }
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();
                IsAdDisplayed = true;

                if (_adControl._adControlPlaceholder != null)
                {
                    _adControl._adControlPlaceholder.Visibility = ViewStates.Gone;
                }

                if (_adControl._adView != null)
                {
                    _adControl._adView.Visibility = ViewStates.Visible;
                }
            }

            public override void OnAdLeftApplication()
            {
                base.OnAdLeftApplication();
            }
        }
    }
}
