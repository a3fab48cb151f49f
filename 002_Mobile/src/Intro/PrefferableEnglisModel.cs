/*
 * Pairs an English dialect with its localized display name and a selected flag for list display.
 */
using SolvoVia;
using Mobile.Tools;

namespace Mobile.Intro
{
	public class PrefferableEnglisModel
	{
		public string Name
		{
			get
			{
				switch (EnglishDialect)
				{
					case EnglishDialect.British:
						return Localized.Settings.BritishLanguage;
					case EnglishDialect.American:
						return Localized.Settings.AmericanLanguage;
				}
				// Any dialect other than British or American shows the British name.
				return Localized.Settings.BritishLanguage;
			}
		}

		public bool Selected { get; set; }
		public EnglishDialect EnglishDialect { get; private set; }

		public PrefferableEnglisModel(EnglishDialect englishDialect, bool selected)
		{
			EnglishDialect = englishDialect;
			Selected = selected;
		}
	}
}
