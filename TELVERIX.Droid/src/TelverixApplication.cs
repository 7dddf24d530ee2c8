using System;
using Android.App;
using Android.Runtime;
using Plugin.CurrentActivity;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;

namespace TELVERIX.Droid
{
    /// <summary>
    /// Starts the app: follows the current activity, joins the platform services, and sends the
    /// user back to the sign-in page when Google withdraws the authorization.
    /// </summary>
    [Application]
    public class TelverixApplication : Application
    {
        private bool _isDisplayingLostAuthorization;

        public TelverixApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            CrossCurrentActivity.Current.Init(this);
            Setup.Initialize();
            // Restores the purchases, so that ads stay hidden for a user who removed them.
            ServiceLocator.Resolve<IInAppPurchaseManager>().EnsureInitAsync();
            RemoteQueryBase.AuthorizationLost += RemoteQueryBase_AuthorizationLost;
        }

        /// <summary>
        /// Every refused request raises this, from its own thread: one dialog is shown, on the main
        /// thread, and once the user has read it the sign-in page opens.
        /// </summary>
        private void RemoteQueryBase_AuthorizationLost(object sender, EventArgs e)
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(async () =>
            {
                if (_isDisplayingLostAuthorization)
                    return;
                _isDisplayingLostAuthorization = true;
                await ServiceLocator.Resolve<IMessageService>().DisplayLostAuthorizationTextAsync();
                _isDisplayingLostAuthorization = false;
                ServiceLocator.Resolve<INavigationService>().NavigateToStartupPage();
            });
        }
    }
}
