/*
 * Lets the user choose the audio accent, British or North American English, and saves the choice
 * in the user profile. Table rows index straight into the fixed Models list. The selected index is
 * read fresh from the profile on every access. Display names come from the Name extension, which
 * translates each value.
 */
using System.Linq;
using System.Collections.Generic;
using static SolvoVia.Dictionaries.Oxford;
using MobileBackend.UserData;
using Mobile.Core.Tools;
using Mobile.Core.Model;
using SolvoVia.Common;

namespace Mobile.Settings
{
	public class AudioProfileLanguageViewModel
	{
		/// <summary>
		/// List order is row order: row 0 is British English and row 1 is North American English.
		/// </summary>
		private static readonly List<AudioGeoInfo> Models = new List<AudioGeoInfo>()
		{
			AudioGeoInfo.BritishEnglish,
			AudioGeoInfo.NorthAmericanEnglish
		};

		public int SelectedIndex 
		{
			get 
			{ 
				
				var userProfile = UserProfile.Retrieve ();
				// FindIndex returns -1 when the stored value is not in the list, and then no row
				// counts as selected.
				return Models.FindIndex(geoInfo => geoInfo == userProfile.audioProfileLanguage);
			}
			set 
			{
				SaveSelectedAudioProfile(value);
			}
		}

		public void SaveSelectedAudioProfile (int pos)
		{
			var userProfile = UserProfile.Retrieve ();
			// pos must be within 0 to Count-1, because the indexer throws for any other value.
			userProfile.audioProfileLanguage = Models[pos];
			userProfile.Store ();
		}

		public int NumberOfRows
		{
			get { return Models.Count; }
		}

		public bool IsSelected(IndexPath indexPath)
		{
			return SelectedIndex == indexPath.Row;
		}

		public string TitleAt(IndexPath indexPath)
		{
			return Models[indexPath.Row].Name ();;
		}

		public List<string> GetTitles ()
		{
			return Models.Select (a => a.Name()).ToList ();
		}
	}

	public static class AudioGeoInfoExtensions
	{
		public static string Name(this AudioGeoInfo info)
		{
			switch (info)
			{
				case AudioGeoInfo.BritishEnglish:
					return Localization.Translate ("British English");
				case AudioGeoInfo.NorthAmericanEnglish:
					return Localization.Translate ("American English");
				// Any value not listed is shown with the British English name.
				default:
					return Localization.Translate ("British English");
			}
		}
	}
}
