/*
 * Lists the word cards (UI patterns) of a unit, with extra cards placed in a second section. It
 * pushes the current display mode and the add-to-practice rule onto each word view model. The
 * constructor decides the source: when InitialModels is set, each fetch replaces it with all due
 * patterns. Otherwise the fetch loads the unit's cards, plus its extra cards when the unit has
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.UserData;
using MobileBackend.DictionaryApi;
using MobileBackend.ExerciseContent;
using Mobile.Core.Tools;
using Mobile.Tools;
using Mobile.Core.ViewModel.Dictionary;

namespace Mobile.Core.ViewModel.Home
{
	public class CardListViewModel : ListViewModel<UiPattern, WordViewModel>
	{
		public enum DictionaryListMode
		{
			Practice,
			ExpandedList,
			ReversePractice,
			WordsList
		}

		public UnitViewModel UnitViewModel { get; private set; }

		DictionaryListMode currentMode;
		private List<UiPattern> pv_extraModels = new List<UiPattern>();
		public List<UiPattern> InitialModels { get; private set; }
		private DictionaryApi Dictionary { get; set; }

		public CardListViewModel()
		{ 

		}

		public CardListViewModel(UnitViewModel unitViewModel)
			: this()
		{
			this.UnitViewModel = unitViewModel;
		}

		public CardListViewModel(List<UiPattern> patterns)
			: this()
		{
			InitialModels = patterns;
		}

		public bool UnitInfoNeeded { get { return !IsEmpty && (UnitViewModel != null); } }
		public bool ShowAddSenseButton { get { return IsEmpty; } }
		public bool LearningTabsEnabled { get { return Mobile.Tools.Application.mobileConfig.learningItemsTestViewsEnabled; } }
		/// <summary>
		/// The setter updates the word view models that already exist; GetViewModel applies the
		/// same mode to ones created later.
		/// </summary>
		public DictionaryListMode CurrentMode
		{
			get{ 
				return currentMode; 
			}
			set{
				currentMode = value;
				foreach (var viewModel in ViewModels)
				{
					viewModel.CurrentMode = currentMode;
				}
			}
		}

		/// <summary>
		/// Without initial models, UnitViewModel must be set, or reading its Model fails. The list
		/// passed to the constructor is never returned, because any non-null value triggers a
		/// reload of all due patterns.
		/// </summary>
		protected override async Task<List<UiPattern>> FetchModels()
		{
			if (InitialModels != null)
			{
				InitialModels = await UiPattern.GetAllDueUiPatterns();
				return InitialModels;
			} 

			// Created once on a background task and reused by later fetches.
			if (this.Dictionary == null)
			{
				this.Dictionary = await Task.Factory.StartNew (() => {
					return new DictionaryApi ();
				});
			}

			List<UiPattern> models = (await UnitViewModel.Model.GetCardsUiPatterns ()).ToList ();

			// The extra cards are remembered in pv_extraModels so that GetSections can split them
			// off.
			if (UnitViewModel.Model.hasExtraCards)
			{
				pv_extraModels = (await UnitViewModel.Model.GetExtraCardsUiPatterns ()).ToList ();
				models.AddRange (pv_extraModels);
			}

			return models;
		}

		/// <summary>
		/// The first section holds every model not found among the extra cards; a second section is
		/// added only when extra cards exist.
		/// </summary>
		public override List<List<UiPattern>> GetSections(List<UiPattern> models)
		{
			var notExtra = models.Where ((uiPattern) => {
				return !pv_extraModels.Contains(uiPattern);
			}).ToList();
		
			var sections = new List<List<UiPattern>> () { notExtra };
			if (pv_extraModels.Count > 0)
			{
			  	sections.Add (pv_extraModels);
			}

			return sections;
		}

		public override WordViewModel GetViewModel(IndexPath indexPath)
		{
			var viewModel = base.GetViewModel (indexPath);
			// Adding to practice is enabled when the unit is active, when the word is already
			// being practised, or when freemium allows it.
			viewModel.AddToPracticeEnabled = ((UnitViewModel != null) && UnitViewModel.IsActive)
					|| viewModel.IsPracticing || UserProfile.IsAddToPraticeAllowedByFreemium ();
			viewModel.CurrentMode = CurrentMode;
			return viewModel;
		}
	}
}
