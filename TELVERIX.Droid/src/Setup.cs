/*
 * Prepares the Android app at startup. It first gives the data layer an app data folder, the
 * sign-in client values and a storage service for watched videos. Then it registers the Android
 * implementations of the shared service interfaces as singletons in the ServiceLocator.
 */
namespace TELVERIX.Droid
{
    using Android;
    using System;
    using GoogleAnalytics;
    using TELVERIX.Helpers.IOC;
    using TELVERIX.Droid.Services;
    using TELVERIX.Services;
    using DataAccess.Infra;
    using TELVERIX.DataAccess;
    using Plugin.InAppBilling.Abstractions;

    public static class Setup
    {
		private static bool _isInitialized;

		public const string ClientId = "YOUR_GOOGLE_SIGNIN_CLIENT_ID.apps.googleusercontent.com";

		public static void Initialize()
        {
			// Uses the Personal special folder and falls back to the application's internal files
			// directory when that path is null or empty.
			string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (String.IsNullOrEmpty(appDataFolder))
			{
				appDataFolder = Android.App.Application.Context.FilesDir.AbsolutePath;
			}

			// This runs on every call, before the guard, so each Initialize call applies these
			// values again with a new storage service.
			StandardQueryBase.SetAppValues(appDataFolder, 
                                           ClientId, 
                                           "YOUR_GOOGLE_SIGNIN_CLIENT_SECRET",
                                           new AndroidVideoWatchedStorageService());

			// The flag limits singleton registration to the first call.
			if (_isInitialized)
			{
				return;
			}
			_isInitialized = true;

			//Register Singletons
			ServiceLocator.RegisterSingleton<IPlatformInfoProviderBuilder>(new AndroidPlatformInfoProviderBuilder());
            ServiceLocator.RegisterSingleton<IMainThreadDispatcher>(new AndroidMainThreadDispatcher());
            ServiceLocator.RegisterSingleton<IMessageService>(new AndroidMessageService());
            ServiceLocator.RegisterSingleton<INetworkService>(new AndroidNetworkService());
            ServiceLocator.RegisterSingleton<INavigationService>(new AndroidNavigationService());

            ServiceLocator.RegisterSingleton<IInAppPurchaseManager>(new InAppPurchaseManager());
            ServiceLocator.RegisterSingleton<IInAppBillingVerifyPurchase>(new AndroidVerifyIAPPurchase());
        }
	}
}
