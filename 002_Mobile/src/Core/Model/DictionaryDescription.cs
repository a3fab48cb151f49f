/*
 * Describes one bundled dictionary through the shared book-description interface. The constructor
 * fixes the dictionary kind once, and almost every property is recomputed from that kind on each
 * read. Cover name, levels and word count come from fixed per-kind branches. Name, description,
 * availability, purchase id and unlockables come from the freemium feature and unlockable lookups.
 * Image files are resolved on a background task from the cover name, and languages are the overlap
 * of the dictionary's supported languages with those the app configuration offers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using Mobile.Dictionary;
using SolvoVia.Configuration;
using static Mobile.Dictionary.FeatureExt;
using MobileBackend.UserData;
using System.Linq;
using Mobile.Tools;
using static SolvoVia.Configuration.PublisherBrandingConfiguration;

namespace Mobile.Core.Model
{
    public class DictionaryDescription : BookDescription
    {
        /// <summary>
        /// Set only in the constructor, and it may differ from the kind passed in because some
        /// kinds fall back to Essential.
        /// </summary>
        public readonly DictionaryName Type;

        /// <summary>
        /// Recomputed on every read from the fixed table in GetItemsCount, e.g. 185000 for Oald.
        /// </summary>
        public int WordsCount { get { return GetItemsCount(); } }
        public bool IsEssential { get { return Type == DictionaryName.Essential; } }
        public List<Language> Languages { get { return GetLanguages(); } }
        public override string Name { get { return GetName(); } }
        public override List<DifficultyLevel> Levels { get { return GetLevels(); } }
        /// <summary>
        /// Dictionaries are reported with a price of zero whatever the kind.
        /// </summary>
        public override double Price { get { return 0.0; } }
        public override string CoverImageName { get { return GetCover(); } }
        public override string Description { get { return  GetDescription(); } }

        public override Task<Mobile.Tools.File> CoverImageFile()
        {
            // The cover image adds a "-wizard" suffix to the cover base name, so Essential
            // resolves "Images/Covers/oxford-essential-dictionary-wizard"; the background image
            // below uses the bare name.
            return Task.Run(() => {
                return Mobile.Tools.File.FromPath("Images/Covers/" + this.CoverImageName + "-wizard");
            });
        }
        public override Task<Mobile.Tools.File> BackgroundImageFile()
        {
            return Task.Run(() => {
                return Mobile.Tools.File.FromPath("Images/Covers/" + this.CoverImageName);
            });
        }

        public override bool IsAvailable
        {
            get
            {
                // A kind with no registered feature is unavailable; otherwise the freemium
                // availability rule decides.
                var feature = Type.GetFeature ();
                if (feature == null) {
                    return false;
                }
                return FreemiumMobileExtensions.IsAvailable (feature);
            }
        }

        public DictionaryDescription (DictionaryName origin)
        {
            Type = origin;

            // Workaround till Oald, Business and Iate is not enabled in the unlockables
            if ((origin == DictionaryName.Oald && Freemium.GetFeature(origin) == null) ||
                (origin == DictionaryName.Business && Freemium.GetFeature(origin) == null) ||
                (origin == DictionaryName.Iate && Freemium.GetFeature(origin) == null))
            {
                // From here on every property describes Essential, so a Business request without a
                // feature reports 24000 words and the Essential cover.
                Type = DictionaryName.Essential;
            }
        }

        public override string PurchaseId {
            get {
                return FreemiumMobileExtensions.GetSinglePurchaseId (Type);
            }
        }

        public override List<Freemium.Unlockable> AllFeatures{
            get {
                // Finds the single unlockable for this kind, takes its SKU, and returns the
                // unlockables the freemium helper lists for that SKU.
                return FreemiumMobileExtensions.GetUnlockingFeatures (FreemiumMobileExtensions.GetSingleUnlockable (Type).GetSku());
            }
        }

        public override Freemium.Unlockable CurrentUnlockable {
            get {
                return FreemiumMobileExtensions.GetSingleUnlockable(Type);
            }
        }

        string GetName() {
            var feature = Type.GetFeature ();

            // Null when no feature is registered for the kind; GetDescription behaves the same
            // way.
            return feature?.title;
        }

        /// <summary>
        /// Maps each known kind to a cover asset base name; any other kind trips the debug
        /// assertion and yields null.
        /// </summary>
        string GetCover() {
            	if (Type == DictionaryName.Essential) {
					return "oxford-essential-dictionary";
				}
				if (Type == DictionaryName.Oald) {
					return "oxford-advanced-dictionary";
				}
				if (Type == DictionaryName.Business) {
					return "oxford-business-dictionary";
				}
				if (Type == DictionaryName.Iate) {
					return "iate-dictionary";
				}
				if (Type == DictionaryName.ChemnitzDeEn) {
					return "beolingus-dictionary";
				}
				AlpDebug.Assert(false, "Undefined dictionary type: GetCover");
				return null;
        }

        string GetDescription () {
            var feature = Type.GetFeature ();

            return feature?.description;
        }

        /// <summary>
        /// Essential is the only kind listed as basic, and the other known kinds are intermediate
        /// to advanced. A new one-element list is built on every read.
        /// </summary>
        List<DifficultyLevel> GetLevels ()
        {
            if (Type == DictionaryName.Essential) {
                return new List<DifficultyLevel>(){DifficultyLevel.BASIC_DICTIONARY};
            }
			if (Type == DictionaryName.Oald) {
                return new List<DifficultyLevel>(){DifficultyLevel.INTERMEDIATE_TO_ADVANCED};
            }
			if (Type == DictionaryName.Business) {
                return new List<DifficultyLevel>(){DifficultyLevel.INTERMEDIATE_TO_ADVANCED};
            }
			if (Type == DictionaryName.Iate) {
                return new List<DifficultyLevel>(){DifficultyLevel.INTERMEDIATE_TO_ADVANCED};
            }
			if (Type == DictionaryName.ChemnitzDeEn) {
                return new List<DifficultyLevel>(){DifficultyLevel.INTERMEDIATE_TO_ADVANCED};
            }

			AlpDebug.Assert(false, "Undefined dictionary type: GetLevels");
			return null;
        }

        /// <summary>
        /// Word counts are fixed figures here and are not read from the dictionary data; an unknown
        /// kind asserts and returns 0.
        /// </summary>
        int GetItemsCount ()
        {
            if (Type == DictionaryName.Essential) {
                return 24000;
            }
			if (Type == DictionaryName.Oald) {
                return 185000;
            }
			if (Type == DictionaryName.Business) {
                return 30000;
            }
			if (Type == DictionaryName.Iate) {
                return 507000;
            }
			if (Type == DictionaryName.ChemnitzDeEn) {
                return 235000;
            }

			AlpDebug.Assert(false, "Undefined dictionary type: GetItemsCount");
			return 0;
        }

        List<Language> GetLanguages()
        {
            // NOTE: Oald has no supported languages defined in the asset descriptions
            //       as it only supports english.
            if(Type == DictionaryName.Business || Type == DictionaryName.Oald) {
                // Business and Oald give null rather than an empty list, so callers of Languages
                // must handle null.
                return null;
            }

            var supportedLanguages =
                Type.GetSupportedLanguages ().Select (language => Language.Create (language)).ToList();

            var languages =
                Mobile.Tools.Application.mobileConfig.availableLanguages.Select(lang => Language.Create(lang)).ToList();
            
            // Intersect keeps the supported languages that also appear in the configured list, in
            // supported order, without duplicates and by Language equality; e.g. supported German
            // and French with configured French and Spanish gives just French.
            return supportedLanguages.Intersect (languages).ToList();
        }
    }
}
