/*
 * Maps a dictionary origin to a short localized label and a longer localized title, both computed
 * once in the constructor and kept in read-only fields next to the origin. The two lookups are
 * parallel if/else chains over the same seven origins. Oald and ChemnitzDeEn get the same label
 * and the same full title, so the origin field is the only way to tell them apart. Any other
 * origin falls back to a default text.
 */
using SolvoVia.Dictionary;
using SolvoVia.Common;
using static Mobile.Tools.Localized;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class DictionaryForUISensesFeature
	{
		public readonly
		string Name;
		public readonly
		string FullName;
		public readonly
		DictionaryName Origin;

		public DictionaryForUISensesFeature (DictionaryName origin)
		{
			Name = this.GetOriginTitle (origin);
			FullName = this.GetOriginFullTitle (origin);
			Origin = origin;
		}

		/// <summary>
		/// Short labels go through Translate with a key. An origin outside the chain gets the
		/// translation of an empty key.
		/// </summary>
		private string GetOriginTitle (DictionaryName origin)
		{ 
			if (origin == DictionaryName.Essential) {
				return Localization.Translate ("Basic");
			} else if (origin == DictionaryName.Oald) {
				return Localization.Translate ("Advanced");
			} else if (origin == DictionaryName.Business) { 
				return Localization.Translate ("Business");
			} else if (origin == DictionaryName.Iate) { 
				return Localization.Translate ("Professional");
			} else if (origin == DictionaryName.ChemnitzDeEn) {
				return Localization.Translate ("Advanced");
			} else if (origin == DictionaryName.Jallatia) {
				return Localization.Translate ("Jallatia");
			} else if (origin == DictionaryName.Laureate) {
				return Localization.Translate("Laureate");
			}
			return Localization.Translate ("");
		}

		/// <summary>
		/// Full titles come from the prebuilt Localized.Dictionary strings rather than Translate
		/// keys. Only an unmatched origin goes through Translate, with the key "Dictionary".
		/// </summary>
		private string GetOriginFullTitle (DictionaryName origin)
		{ 
			if (origin == DictionaryName.Essential) {
				return Mobile.Tools.Localized.Dictionary.SenseBasicDictionary;
			} else if (origin == DictionaryName.Oald) {
				return Mobile.Tools.Localized.Dictionary.SenseAdvancedDictionary;
			} else if (origin == DictionaryName.Business) { 
				return Mobile.Tools.Localized.Dictionary.SenseBusinessDictionary;
			} else if (origin == DictionaryName.Iate) { 
				return Mobile.Tools.Localized.Dictionary.SenseEUDictionary;
			} else if (origin == DictionaryName.ChemnitzDeEn) {
				return Mobile.Tools.Localized.Dictionary.SenseAdvancedDictionary;
			} else if (origin == DictionaryName.Jallatia) {
				return Mobile.Tools.Localized.Dictionary.JallatiaDictionary;
			} else if (origin == DictionaryName.Laureate) {
				return Mobile.Tools.Localized.Dictionary.LaureateDictionary;
			} 
			return Localization.Translate ("Dictionary");
		}
	}
}
