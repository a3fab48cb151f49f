/*
 * Defines the abstract models behind purchasable items. PurchaseDescription reads the freemium
 * settings from the global user profile's publisher branding on every access. It exposes the
 * purchase id, availability, feature list and current unlockable for subclasses to override, and
 * its two flags ask that unlockable which unlocking screen applies. BookDescription adds display
 * data, loading of the cover and background images, and equality by name.
 */
using System.Collections.Generic;
using Mobile.Core;
using Mobile.Core.ViewModel;
using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using System.Threading.Tasks;
using Mobile.Tools;

namespace Mobile.Core.Model
{
    public abstract class BookDescription : PurchaseDescription
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string CoverImageName { get; }

        public abstract double Price { get; }

        public abstract List<DifficultyLevel> Levels { get; }

        public abstract Task<File> CoverImageFile();

        public abstract Task<File> BackgroundImageFile();

        /// <summary>
        /// Two book descriptions are equal when their Names match, whatever their concrete
        /// subclasses; GetHashCode hashes the same Name, so equal books hash alike in sets and
        /// dictionaries.
        /// </summary>
        public override bool Equals(object obj)
        {
			BookDescription objectAsBook = obj as BookDescription;

            if (objectAsBook != null)
            {
                return objectAsBook.Name == Name;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

	public abstract class PurchaseDescription
	{
        protected SolvoVia.Configuration.PublisherBrandingConfiguration Config { get { return MobileBackend.UserData.UserProfile.publisherBranding.config; } }
        protected SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium Freemium { get { return Config.freemium; } }

        /// <summary>
        /// These are virtual get-only auto-properties with no initializer, so without an override
        /// they return null or false.
        /// </summary>
        public virtual string PurchaseId { get; }

        public virtual bool IsAvailable { get; }

        public virtual List<SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium.Unlockable> AllFeatures { get; }

        public virtual SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium.Unlockable CurrentUnlockable { get; }

        public bool IsIndividualFeature {
            get {
                return CurrentUnlockable.IsIndividualInlockingScreen();
            }
        }

        public bool IsMultipleFeature {
            get {
                return CurrentUnlockable.IsMultipleInlockingScreen();
            }
        }
    }
}
