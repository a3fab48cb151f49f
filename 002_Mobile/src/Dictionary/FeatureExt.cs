/*
 * Converts between unlockable features and book descriptions. Coursebooks map to coursebook
 * descriptions, and freemium dictionaries map to dictionary descriptions.
 */
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using MobileBackend.UserData;
using Mobile.Core.Model;
using MobileBackend.ExerciseContent;
using FreemiumDictionary = SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium.Dictionary;

namespace Mobile.Dictionary
{
	public static class FeatureExt
	{
		/// <summary>
		/// A Coursebook resolves its subject by content id. A freemium dictionary uses its own
		/// name, and any other unlockable falls back to the Essential dictionary.
		/// </summary>
		public static BookDescription GetBookDescription(
			this Unlockable unlockable)
		{
			if (unlockable is Coursebook)
			{
				return new CoursebookDescription(Subject.ById(
									(unlockable as Coursebook).coursebookContentId));
			}
			if(unlockable is FreemiumDictionary)
				return new DictionaryDescription(
									(unlockable as FreemiumDictionary).dictionaryName);

			return new DictionaryDescription(SolvoVia.Dictionary.DictionaryName.Essential);
		}

		public static Unlockable GetFeature(
			this SolvoVia.Dictionary.DictionaryName dictionaryName)
		{
			// Maps a dictionary name back to its single unlockable feature.
			return FreemiumMobileExtensions.GetSingleUnlockable(dictionaryName);
		}
	}
}
