/*
 * Describes two freemium features, the multilingual dictionary and essential add-to-practice. Each
 * is read from the global freemium configuration on every access. Both classes work the same way:
 * the purchase id is the id of the single in-app purchase in the unlockable's SKU, found through
 * VerifySingle, and availability is asked of the unlockable itself.
 */
using SolvoVia.Common;
using MobileBackend.UserData;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using Unlockable = SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium.Unlockable;

namespace Mobile.Core.Model
{
    public class MultilingualDescription : FeatureDescription
    {
        public override string PurchaseId {
            get {
                return ((Unlockable) Freemium.multilingualDictionary).GetSku().allInAppPurchases.VerifySingle().purchaseId;
            }
        }

        public override Unlockable CurrentUnlockable {
            get { return Freemium.multilingualDictionary; }
        }

        public override bool IsAvailable {
            get {
                return ((Unlockable) Freemium.multilingualDictionary).IsAvailable();
            }
        }
    }

    public class AddToPracticeDescription : FeatureDescription
    {
        public override string PurchaseId {
            get {
                return ((Unlockable) Freemium.essentialAddToPractice).GetSku().allInAppPurchases.VerifySingle().purchaseId;
            }
        }

        public override Unlockable CurrentUnlockable {
            get { return Freemium.essentialAddToPractice; }
        }

        public override bool IsAvailable {
            get {
                return ((Unlockable) Freemium.essentialAddToPractice).IsAvailable();
            }
        }
    }
}
