using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Net.Http;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Helpers;
using TELVERIX.MVVM;
using GoogleAnalytics;
using TELVERIX.Helpers.IOC;
using System.Threading.Tasks;
using TELVERIX.AsyncHelpers;
using System.Linq;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace TELVERIX.Services
{
    public static class ErrorManagementService
    {
        /// <summary>
        /// Aggregate exceptions are unpacked and each inner one is reported on its own,
        /// recursively.
        /// </summary>
        public static void RecordExceptionForAnalytic(this Exception exception, string categ,string action)
        {
            var exAsAgg = exception as AggregateException;
            if (exAsAgg != null)
            {
                foreach (var ex in exAsAgg.InnerExceptions)
                {
                    ex.RecordExceptionForAnalytic(categ, action);
                }
            }
            else
            {
                // Lost connection and cancellation are dropped and never reported.
                if (exception.HResult == -2147012889) { return; } // Device is no longer Online

                if (exception is OperationCanceledException) { return; }

                if (exception is NotFoundException)
                {
                    EasyTracker.GetTracker().SendEvent("NotFoundException", "[" + categ + "::" + action + "] ", exception.ToString(), 0L);
                    return;
                }

                if (exception is HttpRequestException)
                {
                    EasyTracker.GetTracker().SendEvent("HttpRequestException", "[" + categ + "::" + action + "] ", exception.ToString(), 0L);
                    return;
                }

                // These network and image-download messages are sent as plain events under one
                // category, not as exceptions.
                if (exception.ToString().IndexOf("Square.Picasso.DownloaderResponseException") != -1
                    || exception.ToString().IndexOf("fanart.tv") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: SSL handshake timed out") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: connect timed") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: Failed to decode stream") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: Unable to resolve host") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: Cannot reset at") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: recvfrom failed: EINTR (Interrupted system call)") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: stream") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: stream") != -1
                    || exception.ToString().IndexOf("Java.IO.IOException: timeout at") != -1
                    )
                {
                    EasyTracker.GetTracker().SendEvent("PicassoException", "[" + categ + "::" + action + "] ", exception.ToString(), 0L);
                    return;
                }

                if (exception is NotAuthorizedException)
                {
                    EasyTracker.GetTracker().SendEvent("NotAuthorizedException", "[" + categ + "::" + action + "] ", exception.ToString(), 0L);
                    return;
                }

                // Anything not matched above is sent as a non-fatal exception with its category
                // and action prefix.
                var send = "[" + categ + "::" + action + "] " + exception;
                EasyTracker.GetTracker().SendException(send, false);
            }
        }
    }

    /// <summary>
    /// Every store operation takes the same lock and disconnects when it finishes, so two
    /// operations never share a connection.
    /// </summary>
    public class InAppPurchaseManager : IInAppPurchaseManager
    {
        private const string ProductCodeRemoveAds = "telverix.removeads";
        private const string ProductCodeCombo = "telverix.combo";
        private const string ProductCodeUICustomize = "telverix.uicustomize";
        private const string ProductCodeThankYou = "telverix.thankyou";

        private readonly AsyncLock _serviceConnectionAsyncLock = new AsyncLock();

        private Task _initTask;

        private bool _isRemoveAdsBuyed;
        private bool _isUICustomizeBuyed;

        /// <summary>
        /// Flags are only ever set to true here, so a lost connection leaves earlier values
        /// untouched.
        /// </summary>
        private async Task InitAsync()
        {
            using (await _serviceConnectionAsyncLock.LockAsync())
            {
                try
                {
                    // Connect to the store.
                    // This will resolve items and restore receipts from the OS store.
                    var connected = await CrossInAppBilling.Current.ConnectAsync();
                    // When it cannot connect, it returns without raising ValueChanged, and the
                    // finally block still disconnects.
                    if (!connected) { return; }

                    // get which products are available for purchase
                    // NOTE: you may retrieve more than one product at a time, by passing a list of strings
                    var infoTask = CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase,
                        ProductCodeRemoveAds,
                        ProductCodeCombo,
                        ProductCodeThankYou,
                        ProductCodeUICustomize);

                    // Try to restore purchases
                    var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase, ServiceLocator.Resolve<IInAppBillingVerifyPurchase>());

                    // Check for null/failure
                    if (purchases == null) { throw new ArgumentNullException(nameof(purchases)); }

                    foreach (var purchase in purchases)
                    {
                        if (ProductCodeRemoveAds.Equals(purchase.ProductId, StringComparison.OrdinalIgnoreCase) && purchase.State == PurchaseState.Purchased) { IsRemoveAdsBuyed = true; }
                        if (ProductCodeUICustomize.Equals(purchase.ProductId, StringComparison.OrdinalIgnoreCase) && purchase.State == PurchaseState.Purchased) { IsUICustomizeBuyed = true; }
                        if (ProductCodeThankYou.Equals(purchase.ProductId, StringComparison.OrdinalIgnoreCase) && purchase.State == PurchaseState.Purchased) { IsThankYouBuyed = true; }
                        // The combo also unlocks removing ads and customization.
                        if (ProductCodeCombo.Equals(purchase.ProductId, StringComparison.OrdinalIgnoreCase) && purchase.State == PurchaseState.Purchased)
                        {
                            IsComboBuyed = true;
                            IsRemoveAdsBuyed = true;
                            IsUICustomizeBuyed = true;
                        }
                    }

                    var info = await infoTask;
                    if (info == null) { return; }

                    foreach (var productInfo in info)
                    {
                        // The prices are cached so the UI can show the last known price when
                        // offline. There is no price kept for UI customization.
                        if (ProductCodeRemoveAds.Equals(productInfo.ProductId, StringComparison.OrdinalIgnoreCase)) { LocalSettingsService.IAP_LastSeenRemoveAdsPrice = productInfo.LocalizedPrice; }
                        if (ProductCodeCombo.Equals(productInfo.ProductId, StringComparison.OrdinalIgnoreCase)) { LocalSettingsService.IAP_LastSeenComboPrice = productInfo.LocalizedPrice; }
                        if (ProductCodeThankYou.Equals(productInfo.ProductId, StringComparison.OrdinalIgnoreCase)) { LocalSettingsService.IAP_LastSeenThankYouPrice = productInfo.LocalizedPrice; }
                    }

                    RaiseValueChanged();
                }
                catch(Exception ex)
                {
                    ex.RecordExceptionForAnalytic("InAppPurchaseManager", "InitAsync");
                }
                finally
                {
                    await CrossInAppBilling.Current?.DisconnectAsync();
                }
            }
        }

        /// <summary>
        /// If a previous init task failed, the init is started again once. A second failure goes to
        /// the caller.
        /// </summary>
        public async Task EnsureInitAsync()
        {
            try
            {
                if(_initTask == null)
                {
                    ReInit();
                }

                await _initTask;
            }
            catch
            {
                ReInit();
                await _initTask;
            }
        }

        public void ReInit()
        {
           _initTask =  InitAsync();
        }

        public bool IsRemoveAdsBuyed
        {
            get
            {
                return _isRemoveAdsBuyed;
            }

            set
            {
                _isRemoveAdsBuyed = value;
            }
        }

        public bool IsComboBuyed { get; set; }

        public bool IsUICustomizeBuyed
        {
            get
            {
                return _isUICustomizeBuyed;
            }

            set
            {
                _isUICustomizeBuyed = value;
            }
        }

        public async Task<bool> BuyUiCustomizeAsync()
        {
            using (await _serviceConnectionAsyncLock.LockAsync())
            {
                try
                {
                    // Connect to the store.
                    // This will resolve items and restore receipts from the OS store.
                    await CrossInAppBilling.Current.ConnectAsync();
                    
                    // Purchase a product using its product Id and the type of purchase to make (consumable or non-consumable)
                    // NOTE: They do not have to be set up as different items in the store
                    var payload = "whatFor"; // payload is required and should contain any additional information needed to handle the purchase once it has been completed, such as what the purchase is for, the purchasing user, etc.
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(ProductCodeUICustomize, ItemType.InAppPurchase, payload, ServiceLocator.Resolve<IInAppBillingVerifyPurchase>());
                    if (purchase != null)
                    {
                        // True is returned whenever the store gave back a purchase, even one that
                        // is not in the Purchased state.
                        IsUICustomizeBuyed = purchase.State == PurchaseState.Purchased;
                        RaiseValueChanged();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ex.RecordExceptionForAnalytic("AndroidInAppPurchaseManager", "BuyUiCustomizeAsync");
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }

            return false;
        }

        public async Task<bool> BuyThankYouAsync()
        {
            using (await _serviceConnectionAsyncLock.LockAsync())
            {
                try
                {
                    // Connect to the store.
                    // This will resolve items and restore receipts from the OS store.
                    await CrossInAppBilling.Current.ConnectAsync();

                    // Purchase a product using its product Id and the type of purchase to make (consumable or non-consumable)
                    // NOTE: They do not have to be set up as different items in the store
                    var payload = "whatFor"; // payload is required and should contain any additional information needed to handle the purchase once it has been completed, such as what the purchase is for, the purchasing user, etc.
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(ProductCodeThankYou, ItemType.InAppPurchase, payload, ServiceLocator.Resolve<IInAppBillingVerifyPurchase>());
                    if (purchase != null)
                    {
                        IsThankYouBuyed = purchase.State == PurchaseState.Purchased;
                        RaiseValueChanged();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ex.RecordExceptionForAnalytic("AndroidInAppPurchaseManager", "BuyThankYouAsync");
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }

            return false;
        }

        public async Task<bool> BuyComboAsync()
        {
            using (await _serviceConnectionAsyncLock.LockAsync())
            {
                try
                {
                    // Connect to the store.
                    // This will resolve items and restore receipts from the OS store.
                    await CrossInAppBilling.Current.ConnectAsync();

                    // Purchase a product using its product Id and the type of purchase to make (consumable or non-consumable)
                    // NOTE: They do not have to be set up as different items in the store
                    var payload = "whatFor"; // payload is required and should contain any additional information needed to handle the purchase once it has been completed, such as what the purchase is for, the purchasing user, etc.
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(ProductCodeCombo, ItemType.InAppPurchase, payload, ServiceLocator.Resolve<IInAppBillingVerifyPurchase>());
                    if (purchase != null)
                    {
                        // A combo purchase sets all three flags at the same time, so a combo that
                        // is not yet purchased clears them.
                        IsUICustomizeBuyed = IsRemoveAdsBuyed = IsComboBuyed = purchase.State == PurchaseState.Purchased;
                        RaiseValueChanged();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ex.RecordExceptionForAnalytic("AndroidInAppPurchaseManager", "BuyComboAsync");
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }

            return false;
        }

        public async Task BuyRemoveAds()
        {
            using (await _serviceConnectionAsyncLock.LockAsync())
            {
                try
                {
                // Connect to the store.
                // This will resolve items and restore receipts from the OS store.
                await CrossInAppBilling.Current.ConnectAsync();
                
                // Purchase a product using its product Id and the type of purchase to make (consumable or non-consumable)
                // NOTE: They do not have to be set up as different items in the store
                    var payload = "whatFor"; // payload is required and should contain any additional information needed to handle the purchase once it has been completed, such as what the purchase is for, the purchasing user, etc.
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(ProductCodeRemoveAds, ItemType.InAppPurchase, payload, ServiceLocator.Resolve<IInAppBillingVerifyPurchase>());
                    if (purchase != null)
                    {
                        IsRemoveAdsBuyed = purchase.State == PurchaseState.Purchased;
                        RaiseValueChanged();
                    }
                }
                catch (Exception ex)
                {
                    ex.RecordExceptionForAnalytic("AndroidInAppPurchaseManager", "BuyRemoveAds");
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
        }

        public event EventHandler<System.EventArgs> ValueChanged;
        protected virtual void RaiseValueChanged()
        {
            // Copy to a temporary variable to be thread-safe.
            var onValueChanged = ValueChanged;
            if (onValueChanged != null)
                onValueChanged(this, System.EventArgs.Empty);
        }

        public bool IsThankYouBuyed { get; set; }

        /// <summary>
        /// This blocks on the disconnect while holding the lock.
        /// </summary>
        public async Task UnbindAsync()
        {
            using (await this._serviceConnectionAsyncLock.LockAsync())
            {
                CrossInAppBilling.Current.DisconnectAsync().Wait();
            }
        }
    }
}
