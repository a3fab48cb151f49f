/*
 * Adapts a coursebook Subject to the BookDescription model by wrapping it in a BookViewModel built
 * at IndexPath.Zero. Names, counts and images come from that view model, and purchase id,
 * unlockable and feature list come from its Model's single unlockable. Availability is looked up
 * separately, by content id, in the global freemium subject list.
 */
using System;
using System.Collections.Generic;
using Mobile;
using Mobile.Core.ViewModel.Home;
using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using SolvoVia.Configuration;
using SolvoVia.Common;
using SolvoVia.Content;
using System.Threading.Tasks;
using Mobile.Tools;
using Unlockable = SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium.Unlockable;

namespace Mobile.Core.Model
{
    public class CoursebookDescription : BookDescription
    {
        public override string Name 
        {
            get { return BookModel.ShortName; }
        }

        private BookViewModel BookModel;

		public string Id
		{
			get { return BookModel.Id; }
		}

        /// <summary>
        /// Returns "" whenever the view model's description is null or empty, so this property
        /// never yields null.
        /// </summary>
        public override string Description { 
            get {
                if(!string.IsNullOrEmpty(BookModel.Description)) {
                    return BookModel.Description;
                }
                return "";
            }
        }

        public override string CoverImageName 
        {
            get { return BookModel.GetImageFileName; }
        }

        /// <summary>
        /// Coursebooks carry no price in this model; the value is always 0.
        /// </summary>
        public override double Price
        {
            get { return 0; }
        }

        /// <summary>
        /// Builds a new one-element list holding UNKNOWN on every call, so a caller that changes
        /// the list does not affect later reads.
        /// </summary>
        public override List<DifficultyLevel> Levels
        {
            get {
                var levels = new List<DifficultyLevel>();
                levels.Add(DifficultyLevel.UNKNOWN);
                return levels;
            }
        }

        public string LevelDescription { 
            get { 
                return BookModel.LevelDescription; 
            } 
        }

        public int UnitCount { 
            get { 
                return BookModel.UnitCount; 
            } 
        }
        public int CardCount { 
            get { 
                return BookModel.CardCount; 
            } 
        }

        public override string PurchaseId
        {
            get { return BookModel.Model.GetSinglePurchaseId(); }
        }

        public override List<Unlockable> AllFeatures
        {
            get { return CurrentUnlockable.GetSku().GetUnlockingFeatures(); }
        }

        public override Unlockable CurrentUnlockable
        {
            get { return BookModel.Model.GetSingleUnlockable(); }
        }

        /// <summary>
        /// Uses VerifySingle to find the freemium subject whose coursebook content id equals this
        /// book's Id, then asks that subject, as an Unlockable, whether it is available. This
        /// lookup is separate from CurrentUnlockable, which comes from the book's own model.
        /// </summary>
        public override bool IsAvailable {
            get {
                var subject = Freemium.allSubjects.VerifySingle(f => f.coursebookContentId.value.Equals(Id));
                return ((Unlockable) subject).IsAvailable();
            }
        }

        public CoursebookDescription(Subject subject) {
            BookModel = new BookViewModel(subject, Core.Tools.IndexPath.Zero);
        }

        public override Task<File> CoverImageFile() {
            return BookModel.CoverImageFile();
        }

        public override Task<File> BackgroundImageFile() {
            return BookModel.BackgroundImageFile();
        }
    }
}
