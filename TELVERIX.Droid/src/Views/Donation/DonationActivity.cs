using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using TELVERIX.Droid.Helpers;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace TELVERIX.Droid.Views.Donation
{
    /// <summary>
    /// The purchases: remove ads, the combo pack and a one-time thank you, at the last prices
    /// the store gave.
    /// </summary>
    [Activity(Label = "Channel Tracker")]
    public class DonationActivity : AppCompatActivity
    {
        private IInAppPurchaseManager _purchaseManager;
        private Button _removeAdsButton;
        private Button _comboButton;
        private Button _thankYouButton;

        /// <summary>
        /// OnCreate returns to the system at the await; the second ShowPrices runs once init
        /// completes.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DonationLayout);

            AndroidViewHelpers.InitToolbar(this, FindViewById<Toolbar>(Resource.Id.toolbar));
            SupportActionBar.Title = Strings.Donation_PageTitle;
            FindViewById<TextView>(Resource.Id.donation_explanation).Text = Strings.Donation_ExplanationText;

            _purchaseManager = ServiceLocator.Resolve<IInAppPurchaseManager>();
            _removeAdsButton = FindViewById<Button>(Resource.Id.donation_removeAdsButton);
            _comboButton = FindViewById<Button>(Resource.Id.donation_comboButton);
            _thankYouButton = FindViewById<Button>(Resource.Id.donation_thankYouButton);
            // The buy calls are not awaited; the buttons stay enabled while one runs.
            _removeAdsButton.Click += (sender, e) => _purchaseManager.BuyRemoveAds();
            _comboButton.Click += (sender, e) => _purchaseManager.BuyComboAsync();
            _thankYouButton.Click += (sender, e) => _purchaseManager.BuyThankYouAsync();

            // First shows the prices saved on an earlier run, so the buttons have text at once.
            ShowPrices();
            // Restores the purchases and reads the store's prices.
            await _purchaseManager.EnsureInitAsync();
            // Shown again, since init may have replaced the saved prices.
            ShowPrices();
        }

        private void ShowPrices()
        {
            _removeAdsButton.Text = Strings.Donation_Button_RemoveAds + " - " + LocalSettingsService.IAP_LastSeenRemoveAdsPrice;
            _comboButton.Text = Strings.Donation_Button_Combo + " - " + LocalSettingsService.IAP_LastSeenComboPrice;
            _thankYouButton.Text = Strings.Donation_Button_SayThankYou + " - " + LocalSettingsService.IAP_LastSeenThankYouPrice;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any menu item, including the up arrow, closes the page.
            Finish();
            return base.OnOptionsItemSelected(item);
        }
    }
}
