/*
 * Groups the app's user-facing strings by role into button labels, titles and messages. Every
 * property calls Localization.Translate with an English key on each read, so nothing is cached and
 * the text follows whatever localization is active at that moment.
 */
using System.Collections.Generic;

using SolvoVia.Common;
using static SolvoVia.Dictionaries;


namespace Mobile.Core.Tools
{
	public static class CommonResources
	{
		/// <summary>
		/// Button labels. The English text is the key passed to Translate, so editing the wording
		/// here changes which entry is looked up.
		/// </summary>
		public static class ButtonText
		{
			public static string AddToPractice {get {return Localization.Translate ("ADD TO PRACTICE");} }
			public static string RemoveFromPractice {get {return Localization.Translate ("REMOVE FROM PRACTICE");} }

			public static string StartPractice {get {return Localization.Translate ("START PRACTICE");} }
            /// <summary>
            /// This key spells "PRACTISE" with an s, while the neighbouring keys use "PRACTICE".
            /// </summary>
            public static string PracticeItem { get { return Localization.Translate("PRACTISE WORD"); } }
			public static string FinishPractice {get {return Localization.Translate ("FINISH PRACTICE");} }

			public static string Yes {get { return Localization.Translate ("Yes");} }
			public static string No  {get { return Localization.Translate ("No");} }
			public static string Ok  {get { return Localization.Translate ("OK");} }
		    public static string Leave {get {return Localization.Translate("Leave");}}
            public static string Cancel { get { return Localization.Translate("Cancel"); } }
            public static string Undo { get { return Localization.Translate("UNDO"); } }
        }

		/// <summary>
		/// Screen and dialog headings, with uppercase and title-case keys kept exactly as written.
		/// </summary>
		public static class Title
		{
            public static string Dictionary {get {return Localization.Translate("Dictionary");}}

			public static string Done {get {return Localization.Translate ("DONE!");}}

			public static string TotalScore {get {return Localization.Translate ("TOTAL SCORE");}}

			public static string Oops {get { return Localization.Translate ("Oops!");}}
			public static string MyWordList {get { return Localization.Translate ("My Word List");}}
		}

		/// <summary>
		/// Longer dialog messages, each translated as a whole sentence.
		/// </summary>
		public static class Message
		{
            public static string CantConnect {
                get {
                    return Localization.Translate ("We couldn't connect to the server. Please check your Internet connection.");
                }
            }

			public static string CantPracticeWord {get { return Localization.Translate ("This word cannot be added to your practice queue yet. We're improving this feature continuously – please try again another time."); }}

			public static string ConfirmFinishSession {get { return Localization.Translate("Are you sure you want to quit practice?"); }}
		}
	}
}
