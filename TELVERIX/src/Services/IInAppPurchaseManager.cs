/*
 * Contract for in-app purchases: initialisation, an ownership flag per product (the thank-you flag
 * is also settable), purchase methods, and a change event.
 */
using System;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace TELVERIX.Services
{
    public interface IInAppPurchaseManager
    {
        Task EnsureInitAsync();
        void ReInit();


        bool IsRemoveAdsBuyed { get; }
        bool IsComboBuyed { get; }
        bool IsUICustomizeBuyed { get; }
        bool IsThankYouBuyed { get; set; }


        Task<bool> BuyUiCustomizeAsync();
        Task<bool> BuyThankYouAsync();
        Task<bool> BuyComboAsync();

        Task BuyRemoveAds();

        event EventHandler<EventArgs> ValueChanged;

    }
}
