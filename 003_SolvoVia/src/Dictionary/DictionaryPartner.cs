/*
 * Represents a dictionary partner by name and resolves partners from sense ids and from resources.
 * Get maps sense ids to the single predefined partner, GetAllAvailablePartners makes one partner
 * per directory under DictionaryPartners, and each partner can name its own logo resource.
 */
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia.Dictionary
{
    public class DictionaryPartner : StringHungarianBase<MobileSenseId>
    {
        public const string PARTNERS_PATH = "DictionaryPartners";

        public static DictionaryPartner IXNODEX = Create("Ixnodex");

        private DictionaryPartner(string partner) : base(partner)
        {
        }

        public static DictionaryPartner Get(MobileSenseId id)
        {
            // Only sense ids with this prefix map to a partner; every other id, including other
            // jallatia ids, gives null.
            if (id.value.StartsWith("jallatia|ixnodex_"))
            {
                return IXNODEX;
            }

            return null;
        }

        public static DictionaryPartner Create(string name)
        {
            // Verify rejects a null or empty name before construction.
            AlpDebug.Verify(!name.IsNullOrEmpty());
            return new DictionaryPartner(name);
        }

        public static List<DictionaryPartner> GetAllAvailablePartners()
        {
            return Platform.resources.GetListOfDirectories(PARTNERS_PATH).Select(Create).ToList();
        }
        
        public ResourceName GetWebSenseLogoResourceName()
        {
            // Always asks for the WEB_DEFAULT resolution.
            return ResourceName.DictionaryPartnerLogo(this, ImageResolution.WEB_DEFAULT);
        }
    }
}
