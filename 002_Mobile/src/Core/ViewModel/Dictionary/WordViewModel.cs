/*
 * Wraps one word pattern for list display: its text, part of speech, flags, practice state,
 * translations and definition. It also carries out actions such as playing audio and adding or
 * removing the word's senses from practice. Practice state lives in _ProgressStatus, which only
 * FetchProgressStatus sets. IsPracticing, IsLearning and IsInReview read that cached value, so
 * they reflect the last fetch. Every practice action fetches the status first, then acts on the
 * learning items of all senses at once. CurrentMode, set by the caller, blanks translations and
 * definitions in words-list mode and drives the practice-view flag.
 */
using System;
using System.Threading.Tasks;
using SolvoVia.Common;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries;
using Mobile.Core.Tools;
using MobileBackend.UserData;
using System.Diagnostics;
using Mobile.Tools;
using MobileBackend.DictionaryApi;
using File = Mobile.Tools.File;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class WordViewModel : IndexedViewModel<UiPattern>
	{
		public static readonly string BulletImagePathBronze = "Images/Controller/Dictionary/Cell/bullet-brown";
		public static readonly string BulletImagePathGreen = "Images/Controller/Dictionary/Cell/bullet-green";
		public static readonly string BulletImagePathBlue = "Images/Controller/Dictionary/Cell/bullet-blue";

		/// <summary>
		/// ReplaceText uses these two characters to mask a word: spaces are kept, and every other
		/// character becomes the replacement.
		/// </summary>
		private const char replacementChar = '~';
		private const char emptyChar = ' ';

		public WordViewModel (UiPattern word, IndexPath indexPath) : base (word, indexPath)
		{
		}

		private bool IsLoading { get; set; }

		public async Task FetchAsync ()
		{
			await FetchProgressStatus ();
		}


		public bool IsBilingual {
			get {
				return false;
			}
		}

		public string WordText {
			get {
				return (string) Model.translation;
			}
		}

		public string POSText {
			get  {
				return Model.paperPos;
			}
		}

		public string [] POSTextItems {
			get  {
				return Model.PosList;
			}
		}

		public bool IsKeyword {
			get {
				return Model.isKeyword;
			}
		}


		public bool IsAWL { get { return false; } }

		public string WordPOS {
			get {
				return POSText;
			}
		}

		public bool IsEnglish {
			get { return this.Model.isEnglish; }
		}

		public bool CanPractice {
			get { return IsEnglish; } 
		}

		public File FlagImageFile {
			get {
				return File.FromPath (Mobile.Core.Model.Language.GetFlagImagePath (Model.language));
			}
		}


		public bool IsInCoursebook
		{
			get {
				return Model.isInCoursebook;
			}
		}

		/// <summary>
		/// Before any FetchProgressStatus call, this compares against the enum's default value.
		/// </summary>
		public bool IsPracticing {
			get {
				return _ProgressStatus != UiProgressStatus.NOT_IN_PRACTICE;
			}
		}
		public bool IsLearning {

			get {
				return _ProgressStatus == UiProgressStatus.IN_LEARNING;
			}
		}

		public bool IsInReview {
			get {
				return _ProgressStatus == UiProgressStatus.IN_REVIEW;
			}
		}

		public bool AddToPracticeEnabled { get; set; }

		public bool IsGoogleTranslate { 
			get {
				return Model.externalDictionary; 
			}
		}

		private UiProgressStatus _ProgressStatus;

		/// <summary>
		/// True only when the freemium config blocks translation for the first sense and the list
		/// is not in words-list mode. It reads uiSenses[0], so the pattern needs at least one
		/// sense.
		/// </summary>
		public bool ShowTranslationAvailable {
			get {
				return
				!(UserProfile.publisherBranding.config.freemium.IsTranslationAvailable (Model.uiSenses [0].sense)) &&
				!(CurrentMode == Home.CardListViewModel.DictionaryListMode.WordsList);
			}
		}

		public Home.CardListViewModel.DictionaryListMode CurrentMode { get; set; }

		public bool IsPracticeViewMode {
			get { return CurrentMode == Home.CardListViewModel.DictionaryListMode.Practice || CurrentMode == Home.CardListViewModel.DictionaryListMode.ReversePractice; }
		}
	

		/// <summary>
		/// Green when the word is in practice, otherwise bronze.
		/// </summary>
		public File BulletImageFile () {
			return File.FromPath (IsPracticing ? BulletImagePathGreen : BulletImagePathBronze);
		}

		/// <summary>
		/// With audio, fetches the file for the user's English dialect and hands it to the player.
		/// Any failure while fetching or playing falls back to speaking WordText, as does a word
		/// with no audio. A null player fetches the file but plays nothing and speaks nothing.
		/// </summary>
		public async Task PlayAudio (Action<File> player, ITextToSpeech textToSpeech)
		{
			if (HasAudioFile) {
				try {
					var file = await GetAudioFile ();

					player?.Invoke (file);

				} catch (Exception e) {
					Debug.WriteLine (e);
					textToSpeech.Speak (WordText, null);
				}
			} else {
				textToSpeech.Speak (WordText, null);
			}

		}

		private bool HasAudioFile { get {
				return Model.HasAudioFile ();
			} }

		private Task<File> GetAudioFile ()
		{

			// If the model task faults, reading t.Result rethrows, so this task faults too and
			// PlayAudio falls back to speech.
			return Model.GetAudioFile (UserProfile.Retrieve().GetEnglishDialect())
				.ContinueWith(
				t => File.FromPath(t.Result)
			);


		}

		/// <summary>
		/// Toggles practice for every sense. The status is refreshed first, so the choice uses the
		/// current state. Task.WhenAll starts every add or remove at once, and a failure surfaces
		/// only after all of them end.
		/// </summary>
		public async Task ActivateOrDeactivate ()
		{
			await FetchProgressStatus ();

			var senses = Model.uiSenses;
			var tasks = IsPracticing
				? (from uiSense in senses
				   select uiSense.learningItemId.RemoveFromPractice ()
				  )
				: (from uiSense in senses
				   select uiSense.learningItemId.AddToPractice ()
				  );

			await Task.WhenAll (tasks);
		}

		/// <summary>
		/// Adds every sense only when the word is not already practicing, so repeated calls do
		/// nothing more.
		/// </summary>
		public async Task Activate ()
		{
			await FetchProgressStatus ();

			var senses = Model.uiSenses;
			if (!IsPracticing) {
				await Task.WhenAll (from uiSense in senses
				                    select uiSense.learningItemId.AddToPractice ());
			}
		}

		/// <summary>
		/// Removes every sense only when the word is practicing.
		/// </summary>
		public async Task Deactivate ()
		{
			await FetchProgressStatus ();

			var senses = Model.uiSenses;
			if (IsPracticing) {
				await Task.WhenAll (from uiSense in senses
				                    select uiSense.learningItemId.RemoveFromPractice ());
			}
		}

		public async Task FetchProgressStatus ()
		{
			_ProgressStatus = await Model.GetUiProgressStatus ();
		}

		/// <summary>
		/// Walks the purchased languages in order and keeps those with translations. The index j is
		/// the language's position in the purchased list, not in the result. For example, with
		/// purchased [de, fr, es] and translations for de and es, the rows get j values 0 and 2.
		/// </summary>
		public List<TranslationViewModel> GetTranslation ()
		{
			List<TranslationViewModel> translation = new List<TranslationViewModel> ();

			if (CurrentMode == Home.CardListViewModel.DictionaryListMode.WordsList) {
				return translation;
			}

			var translations = Model.GetTranslations ();

			var languages = UserProfile.GetUserLanguages (UserProfile.LanguageType.ONLY_PURCHASED).ToList ();


			for (int j = 0; j < languages.Count; j++) {

				if (translations.ContainsKey (languages [j])) {
					Translation tempTranslation = new Translation (languages [j], translations [languages [j]].Select (t => t.translationString));

					translation.Add (new TranslationViewModel (tempTranslation, IndexPath.Create (0, j)));
				}


			}
			return translation;

		}

		/// <summary>
		/// Empty in words-list mode, otherwise the pattern's own definition.
		/// </summary>
		public string GetDefinition ()
		{
			if (CurrentMode == Home.CardListViewModel.DictionaryListMode.WordsList)
				return string.Empty;
			else
				return this.Model.GetDefinition ();
		}

		/// <summary>
		/// Masks a word while keeping its shape. For example, "ice cream" becomes "~~~ ~~~~~". Only
		/// the plain space is kept, so tabs are masked too, and null gives an empty string.
		/// </summary>
		public string ReplaceText (string text)
		{
			if (text == null) {
				return string.Empty;
			}

			string finalText = string.Empty;

			// spaces stay, every other character is replaced

			for (int i = 0; i < text.Length; i++) {

				var textChar = (text [i].Equals (emptyChar)) ? emptyChar : replacementChar;

				finalText += textChar.ToString ();
			}
			return finalText;

		}

		/// <summary>
		/// The flag is hidden for English words when the American dictionary is enabled in the app
		/// config.
		/// </summary>
		public bool HideFlag {
			get {
				return this.Model.isEnglish && Application.mobileConfig.enableAmericanDictionary;
			}
		}

		public string FlagName {
			get {
				// "american" only when the user's dialect is American and the first sense has an
				// American form; otherwise "us". It reads uiSenses[0], so the pattern needs at
				// least one sense.
				return UserProfile.Retrieve().GetEnglishDialect() == SolvoVia.EnglishDialect.American && this.Model.uiSenses [0].sense.hasAmericanSense ? "american" : "us";
			}
		}

		/// <summary>
		/// Converts the configured seconds to milliseconds, so 30 becomes 30000.
		/// </summary>
		public int GetLearningDurationInMiliSec ()
		{
			return Application.mobileConfig.learningItemsExamModeDurationInSeconds*1000;
		}
	}
}
