// Stand-in for Plugin.InAppBilling (v2.x, Android): Plugin.InAppBilling (CrossInAppBilling, InAppBillingImplementation).
// Answers unpaid: products are listed for the asked ids, nothing is ever owned, and every purchase
// ends as cancelled by the user. There is no way to add a purchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        private static readonly Lazy<IInAppBilling> implementation =
            new Lazy<IInAppBilling>(() => new InAppBillingImplementation(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static IInAppBilling Current => implementation.Value;
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        // The price every listed product carries, in the currency of the machine's region.
        private const long ListPriceMicros = 4990000;

        /// <summary>
        /// Ignores its arguments in this stub; the plugin's implementation hands the purchase
        /// activity's result to the pending PurchaseAsync.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            // Always true without reaching a billing service, unlike the plugin, which reports
            // whether the connection to Google Play succeeded.
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.FromResult(0);
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var region = RegionInfo.CurrentRegion;
            decimal price = ListPriceMicros / 1000000m;
            IEnumerable<InAppBillingProduct> products = (productIds ?? new string[0])
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .Select(id => new InAppBillingProduct
                {
                    ProductId = id,
                    Name = id,
                    Description = string.Empty,
                    CurrencyCode = region.ISOCurrencySymbol,
                    MicrosPrice = ListPriceMicros,
                    LocalizedPrice = region.CurrencySymbol + price.ToString("0.00", CultureInfo.CurrentCulture)
                })
                .ToList();
            return Task.FromResult(products);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(new List<InAppBillingPurchase>());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.UserCancelled));
        }
    }
}
