/*
 * Keeps the user's chosen dictionary languages and the candidate lists they are picked from, in
 * two modes: registration, where picks live only in memory, and normal, where every change is
 * written to the user profile. FetchModels builds the Google Translate list, reloads the selection
 * from the profile, then builds the registration and full candidate lists. The full list leaves
 * out selected languages, so normal-mode changes rebuild it. GetViewModel takes a row from one of
 * three lists and stamps it with the current selection state. Selected languages also appear as
 * section headers, rebuilt after changes, whose callbacks reorder or remove them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using MobileBackend;
using MobileBackend.DictionaryApi;
using MobileBackend.UserData;

using AppLanguage = SolvoVia.Dictionaries.Language;

namespace Mobile.Core.ViewModel.Dictionary
{
    public class LanguagesViewModel : ListViewModel<Language>
	{
		public LanguagesViewModelMode Mode{ get; private set; }
		public List<string> LanguageDescription;

		public LanguagesViewModel(LanguagesViewModelMode mode)
		{
			Mode = mode;
			// Loads the selection at construction so SelectedModels and SectionHeaders exist
			// before FetchModels runs.
			ReloadSelectedLanguages();
		}

		//
		// public properties
		//
		public List<Language> AllModels { get; private set; }

		public List<Language> RegistrationModels { get; private set; }

		public List<Mobile.Settings.LanguageViewModel> AllViewModels { get; private set; }

		public List<Mobile.Settings.LanguageViewModel> RegistrationViewModels { get; private set; }

		public List<Mobile.Settings.LanguageViewModel> GoogleTranslateModels { get; private set; }

		public AppLanguage AutoDetectLanguage { get; set; }

        public List<SelectedLanguageHeaderViewModel> SectionHeaders { get; set; }

		/// <summary>
		/// Selected languages occupy rows of section 0, so three selected gives (0, 2); with none
		/// selected the path is IndexPath.Infinity.
		/// </summary>
		public IndexPath LastSelectedIndexPath 
		{ get { return SelectedCount <= 0 ? IndexPath.Infinity : IndexPath.Create(0, SelectedCount - 1); } }

		public List<Language> SelectedModels { get; private set; }

		public bool IsSelectionEnabled
		{
			get 
			{ 
				// Registration allows adding while fewer than two are selected, normal mode while
				// fewer than three; with two selected in normal mode this is still true.
				return Mode == LanguagesViewModelMode.Registration ? SelectedModels.Count < 2
					: SelectedModels.Count < 3; 
			}
		}

		protected override Task<List<Language>> FetchModels()
		{     
			// Order matters: InitAllViewModels excludes SelectedModels, so the selection must be
			// reloaded first, and it also rebuilds the headers.
			InitGTLanguages();      
			ReloadSelectedLanguages(); 
			InitRegistrationModels();
			InitAllViewModels();

			// The list is already built synchronously; the task only wraps it.
			return Task.Factory.StartNew(() => AllModels);
		}

		//
		// public methods
		//
		public void ReloadSelectedLanguages()
		{
			// Any exception while reading the profile is swallowed, leaving the previous selection
			// and headers in place.
			try 
			{
				SelectedModels = GetLanguages();
				InitHeaders();
			}
			catch (Exception) 
			{
			}
		}

		public List<Language> GetLanguages()
		{
			// Expired languages are included, so they still count toward the selection limits.
			return UserProfile.GetUserLanguages(UserProfile.LanguageType.INCLUDE_EXPIRED).Select(x => Language.Create(x)).ToList();
		}

		public Mobile.Settings.LanguageViewModel GetViewModel(IndexPath indexPath, bool autoDetect = false)
		{
			Mobile.Settings.LanguageViewModel viewModel;

			if (autoDetect) {
				// The auto-detect list starts with the NULL-language entry at row 0; a row past
				// any list's end yields null.
				viewModel = indexPath.Row < GoogleTranslateCount ? GoogleTranslateModels.ElementAt(indexPath.Row) : null;
			} else if (Mode == LanguagesViewModelMode.Registration) {
				viewModel = indexPath.Row < RegistrationCount ? RegistrationViewModels.ElementAt(indexPath.Row) : null;
			} else {
				viewModel = indexPath.Row < AllCount ? AllViewModels.ElementAt(indexPath.Row) : null;
			}

			if (viewModel == null) {
				return null;
			}


			// The cached view model is mutated on every call; selection is matched by language
			// Type.
			viewModel.Selected = SelectedModels.Any(m => m.Type == viewModel.Model.Type);
			// Rows are enabled when the multilingual feature is available, or when exactly one
			// language is selected.
			viewModel.Enabled = Mobile.Tools.Application.config.freemium.multilingualDictionary
            	.IsAvailable()
            	|| SelectedCount == 1;

			viewModel.IsAutoDetect = (viewModel.Model.Type == AutoDetectLanguage);
			viewModel.IsSelectionEnabled = IsSelectionEnabled;

			return viewModel;
		}

		public Mobile.Settings.LanguageViewModel GetViewModel(Language model)
		{
			// The row is the model's position in AllModels, then resolved through the
			// mode-dependent lookup above.
			return GetViewModel(GetIndexPath(model));
		}

		public IndexPath GetIndexPath(Language model)
		{
			return IndexPath.Create(0, AllModels.IndexOf(model));
		}

		public async Task SelectOrDeselect(IndexPath indexPath)
		{
			var viewModel = GetViewModel(indexPath);

			if (viewModel == null)
				return;

            // Nothing changes until the language's resource is confirmed available.
            var resourceAvailable = await viewModel.IsResourceAvailable();
            if (!resourceAvailable)
                return;

			// An unselected row is added only under the mode's cap; at the cap the tap does
			// nothing, while a selected row is always deselected.
			if (IsSelectionEnabled && !viewModel.Selected) 
			{
				await Select(viewModel.Model);
			}
			else if (viewModel.Selected)
			{
				await Deselect(viewModel.Model);
			}

			// Headers are rebuilt in every case so titles and move flags match the new selection.
			InitHeaders();
		}

		public async Task Select(Language language)
		{
			// English is never added, and a language already in the list is ignored.
			if (language.Type == AppLanguage.ENGLISH || SelectedModels.Contains(language))
				return;

			if (Mode == LanguagesViewModelMode.Registration)
			{
				// A third pick in registration replaces the second, keeping the first: [A, B] plus
				// C gives [A, C].
				if (SelectedCount == 2)
				{
					SelectedModels.RemoveAt(1);
				}
				SelectedModels.Add(language);

				// Registration picks skip the profile write and the candidate-list rebuild.
				return;
			}

			SelectedModels.Add(language);
			// The whole ordered selection is written, then AllModels is rebuilt so the new
			// language leaves the candidate list.
			UserProfile.SetUserLanguages(SelectedModels.Select(lang => lang.Type));

			InitAllViewModels();
		}

		public async Task Deselect(Language model)
		{
			// English can never be removed.
			if (model.Type == AppLanguage.ENGLISH)
				return;

			if (Mode == LanguagesViewModelMode.Registration)
			{
				SelectedModels.Remove(model);
				return;
			}

			SelectedModels.Remove(model);
			UserProfile.SetUserLanguages(SelectedModels.Select(lang => lang.Type));

			InitAllViewModels();
		}

		public async Task Deselect(IndexPath indexPath)
		{
			// The row indexes SelectedModels directly, as header rows do.
			await Deselect(GetSelectedModel(indexPath));
		}

		public bool IsSelected(IndexPath indexPath)
		{
			return SelectedModels.Contains(GetModel(indexPath));
		}

        public bool IsEnglishVisible
        {
            get
            {
				// English is shown only while the American dictionary is disabled.
				return !Mobile.Tools.Application.mobileConfig.enableAmericanDictionary;
            }
        }

        public int UserLangugeCounter
        {
            get
            {
				return SelectedModels.Count();
            }
        }

		public int SelectedCount
		{
			get { return SelectedModels.Count; }
		}

		public int AllCount
		{
			get { return AllModels.Count; }
		}

		public int GoogleTranslateCount
		{
			get { return GoogleTranslateModels == null ? 0 : GoogleTranslateModels.Count; }
		}

		public int RegistrationCount
		{
			get { return RegistrationModels == null ? 0 : RegistrationModels.Count; }
		}

		public int SectionHeadersCount
		{
			get { return SectionHeaders == null ? 0 : SectionHeaders.Count; }
		}

		public bool AllLanguagesEnabled 
		{ 
			get { return Banners.FreemiumBannerViewModel.MultilingualDictionaryAvailable; }
		}

		/// <summary>
		/// At least two languages are required, the default plus one more.
		/// </summary>
		public bool MustAddLanguage { get { return SelectedCount < 2; } }

		public Language GetSelectedModel(IndexPath indexPath)
		{ 
			// The row must be below SelectedCount.
			return SelectedModels[indexPath.Row]; 
		}

		public async Task DownloadModel(Mobile.Settings.LanguageViewModel vm)
		{
			// The language is queued for download before it is selected, so in normal mode it is
			// persisted right away.
			await Mobile.Downloads.ResourceDownloadService.Shared.AddLanguageToDownloadQueue(vm.Model);
			await Select(vm.Model);
		}
			
		//
		// private methods
		//
		private void InitHeaders()
		{
			// The same list instance is reused, so anyone holding SectionHeaders sees the rebuilt
			// contents.
			if (SectionHeaders == null) {
				SectionHeaders = new List<SelectedLanguageHeaderViewModel>();
			}
			else {
				SectionHeaders.Clear();
			}

			var userLanguages = SelectedModels;

			CrateDescriptionList(SelectedCount);

			for (int i = 0; i < userLanguages.Count; i++)
			{
				// Rows 0 and 1 are flagged as not movable up, so a language is not offered a move
				// into the default slot; row 2 may move up to row 1. Moving down needs a following
				// row and a non-English language.
				var canMoveToTop = (i > 1);
                var canMoveToBottom = (i < userLanguages.Count - 1 && userLanguages[i].Type != AppLanguage.ENGLISH);

				SelectedLanguageHeaderViewModel vm = new SelectedLanguageHeaderViewModel(
					new SelectedLanguageHeader(LanguageDescription[i], canMoveToTop, canMoveToBottom))
				{
					Language = userLanguages[i]
				};

				vm.MoveToTop += (obj) => {

					// Headers are found by instance; a header from an earlier rebuild gives -1 and
					// is ignored.
					var indexOfVM = SectionHeaders.IndexOf(obj);

					if (indexOfVM < 1)
						return;

					SelectedModels.Swap(indexOfVM, indexOfVM - 1);

					UserProfile.SetUserLanguages(SelectedModels.Select(arg => arg.Type));
					// Rebuilding reassigns descriptions and flags to the new order.
					InitHeaders();

				};
				vm.MoveToBottom += (obj) => {
					var indexOfVM = SectionHeaders.IndexOf(obj);

					// The last header cannot move down, and neither can the default at index 0.
					if (indexOfVM > SectionHeaders.Count - 2 || indexOfVM < 1)
						return;

					SelectedModels.Swap(indexOfVM, indexOfVM + 1);

					UserProfile.SetUserLanguages(SelectedModels.Select(arg => arg.Type));
					InitHeaders();
				};
				// Deletion goes through Deselect, so English stays and normal mode persists and
				// rebuilds.
				vm.Delete += async (obj) => {
					await Deselect(obj.Language);
				};

                SectionHeaders.Add(vm);
			}
		}

		private void CrateDescriptionList(int count)
		{
			// Descriptions follow position: 0 is the default, 1 the hint, later ones extra search
			// languages. At least two entries exist, so count 4 gives four and
			// LanguageDescription[i] is in range for every selected index.
			LanguageDescription = new List<string> { 
				"Default language".Translate(),
				AllLanguagesEnabled ? "Translation hint during practice and dictionary search".Translate() : "Translation hint during practice".Translate()
			};

			for (int i = 2; i < count; i++)
			{
				LanguageDescription.Add("Additional dictionary search".Translate());
			}
		}

		private void InitAllViewModels()
		{
			// Except compares by equality, dropping already selected languages and duplicates.
			AllModels = LanguageList.GetOrderedAlphabeticalWithoutEnglish()
				.Except(SelectedModels).ToList();
			AllModels = AllModels.Except(SelectedModels).ToList();
			// Each view model carries its own row within AllModels.
			AllViewModels = AllModels.Select(m => new Mobile.Settings.LanguageViewModel(m, IndexPath.Create(0, AllModels.IndexOf(m)))).ToList();
			InitHeaders();
		}

		private void InitRegistrationModels()
		{
			// The registration list is not filtered by the selection, and FARSI is appended after
			// the alphabetical entries.
			RegistrationModels = LanguageList.GetOrderedAlphabeticalWithoutEnglish();
			RegistrationModels.Add(Model.Language.Create(AppLanguage.FARSI));
			RegistrationViewModels = RegistrationModels.Select(m => new Mobile.Settings.LanguageViewModel(m, IndexPath.Create(0, RegistrationModels.IndexOf(m)))).ToList();
		}

		private void InitGTLanguages()
		{
			GoogleTranslateModels = new List<Mobile.Settings.LanguageViewModel>();

			// A NULL-language entry at IndexPath.Zero leads the list.
			Language language = Language.Create(AppLanguage.NULL);
			GoogleTranslateModels.Add(new Mobile.Settings.LanguageViewModel(language, IndexPath.Zero));

			AppLanguage[] googleTranslateLanguages = DictionaryApi.GetGoogleTranslateAvailableLanguages();
			// Languages are sorted by enum name, not by display name.
			googleTranslateLanguages = googleTranslateLanguages.OrderBy((AppLanguage lang) => lang.ToString()).ToArray<AppLanguage>();

			for (int i = 0; i < googleTranslateLanguages.Length; i++)
			{
				Language language2 = Language.Create(googleTranslateLanguages[i]);

				if (language2 != null)
				{
					GoogleTranslateModels.Add(new Mobile.Settings.LanguageViewModel(language2, IndexPath.Create(0, i+1)));
				}
			}
		}

        /// <summary>
        /// Holds a header's title and whether its up and down moves are offered.
        /// </summary>
        public class SelectedLanguageHeader
        {
			public String Title { get; set; }

			public bool CanMoveToTop { get; set; }

			public bool CanMoveToBottom { get; set; }

            public SelectedLanguageHeader(String title, bool canMoveTop, bool canMoveBottom)
            {
				Title = title;
				CanMoveToTop = canMoveTop;
				CanMoveToBottom = canMoveBottom;
            }
        }

        /// <summary>
        /// Wraps one selected language for a section header; InitHeaders assigns its move and
        /// delete callbacks.
        /// </summary>
        public class SelectedLanguageHeaderViewModel : IndexedViewModel<SelectedLanguageHeader>
        {
			public Action<SelectedLanguageHeaderViewModel> MoveToTop { get; set; }

			public Action<SelectedLanguageHeaderViewModel> MoveToBottom { get; set; }

			public Action<SelectedLanguageHeaderViewModel> Delete { get; set; }

            public SelectedLanguageHeader SelectedLanguageHeader { get; set; }

            public Language Language { get; set; }

            public SelectedLanguageHeaderViewModel(SelectedLanguageHeader selectedLanguageHeader)
            {
				SelectedLanguageHeader = selectedLanguageHeader;
            }

            public string HeaderText => SelectedLanguageHeader?.Title;

            /// <summary>
            /// A header holds one selected language, so its section has one row, or none without a
            /// language.
            /// </summary>
            public int RowsCount => Language == null ? 0 : 1;

            public Mobile.Settings.LanguageViewModel GetViewModel(int row)
            {
                // Builds a fresh view model on each call rather than reusing one.
                return new Mobile.Settings.LanguageViewModel(Language, IndexPath.Create(0, row));
            }
        }
	}
}
