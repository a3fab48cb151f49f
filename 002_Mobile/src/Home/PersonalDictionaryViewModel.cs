/*
 * Presents the personal dictionary as a book view model with no underlying book model; its counts
 * and due date come from PersonalDictionary. FetchAsync must run first: until then CardCount is
 * zero, so the practice button offers adding words. Practice starts through PersonalDictionary.
 * The card list is built from a PersonalUnit whose data is fetched first.
 */
using System;
using SolvoVia.Common;
using static MobileBackend.MobileFeedbackApi;
using MobileBackend.UserData;
using Mobile.Core.ViewModel;
using Mobile.Core.ViewModel.Home;
using System.Threading.Tasks;
using Mobile.Tools;
using Mobile.Core.Tools;

namespace Mobile.Home
{
	public sealed class PersonalDictionaryViewModel : BookViewModel
	{

		int pv_cardsCount;

		public PersonalDictionaryViewModel() : base(null, IndexPath.Zero)
		{

		}

		public override string Name
		{
			get
			{
				return Localized.Home.PersonalDictionaryTitle;
			}
		}

		public override Task<File> CoverImageFile()
		{
			return Task.Run(() => File.FromPath("Images/Covers/personal_dictionary-wizard")); // IGNORE LOC WARNING
		}
		public override Task<File> BackgroundImageFile()
		{
			return Task.Run(() => File.FromPath(""));
		}

		public override int CardCount
		{
			get
			{
				return pv_cardsCount;
			}
		}

		public async override Task FetchAsync()
		{
			// DueCardsCount and DueDate are inherited members filled here, and the due date is
			// stored in local time.
			DueCardsCount = await PersonalDictionary.GetDueCardsCount();
			var dueDate = await PersonalDictionary.GetNearestDueDate();
			DueDate = dueDate.ToLocalTime();
			pv_cardsCount = await PersonalDictionary.GetAllCardsCount();
		}

		public async Task<CardListViewModel> GetCardListViewModel()
		{

			UnitViewModel unitVM = new UnitViewModel(new PersonalUnit(), IndexPath.Zero);
			await unitVM.FetchData();
			return new CardListViewModel(unitVM);
		}

		public async override Task<PracticeSession> StartPractice()
		{
			return await PersonalDictionary.StartPractice();
		}

		public override string DueCardsCountTitle
		{
			get
			{
				return base.DueCardsCountTitle;
			}
		}

		public override string NearestDueDateMessage
		{
			get
			{
				// Due cards come first and show no message; otherwise an empty dictionary gets its
				// own text before any date is formatted.
				if (IsDue)
				{
					return "";
				}
				if (CardCount == 0)
				{
					return "No words in the dictionary yet".Translate();
				}
				return DueDateToString(DueDate);
			}
		}

		public override string PracticeButtonTitle
		{
			get
			{
				// Uses the same condition as InvokePracticeAction, so the label matches the
				// action: with no cards, or nothing due, it offers adding words.
				if (pv_cardsCount == 0 || !IsDue)
				{
					return Localized.Home.AddWordsButtonTitle;
				}
				return Localized.Home.PracticeUnit;
			}
		}

		public override void InvokePracticeAction(Action onPractice, Action onAddWords)
		{
			if (pv_cardsCount == 0 || !IsDue)
			{
				onAddWords?.Invoke();
				return;
			}
			onPractice?.Invoke();
		}
	}
}
