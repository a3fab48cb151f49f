/*
 * Immutable description of one default-hint option, made of the hint value, a localized title and
 * an image path, which is empty for all three built-in options. Factory maps a hint value to its
 * matching option.
 */
using SolvoVia.Common;
using SolvoVia.UserData;

namespace Mobile.Settings
{
	public class HintSettingItem
	{
		public readonly UserDefaultHint Hint;
		public readonly string Title;
		public readonly string ImagePath;

		public HintSettingItem(UserDefaultHint defaultHint, string title, string imagePath)
		{
			this.Hint = defaultHint;
			this.Title = title;
			this.ImagePath = imagePath;
		}

		public static HintSettingItem TranslationHintSettingItem()
		{
			return new HintSettingItem (
				UserDefaultHint.Translation,
				Localization.Translate ("Translation or Definition"),
				"");
		}

		public static HintSettingItem DefinitionHintSettingItem()
		{
			return new HintSettingItem (
				UserDefaultHint.Definition,
				Localization.Translate ("Definition"),
				"");
		}

		public static HintSettingItem NoHintSettingItem()
		{
			return new HintSettingItem (
				UserDefaultHint.None,
				Localization.Translate ("No"),
				"");
		}

		public static HintSettingItem Factory(UserDefaultHint type)
		{
			switch (type)
			{
				case UserDefaultHint.Translation:
					return TranslationHintSettingItem ();
				case UserDefaultHint.Definition:
					return DefinitionHintSettingItem ();
				// Any value other than Translation or Definition, including None, gives the "No"
				// option.
				default:
					return NoHintSettingItem ();
			}

		}
	}
}
