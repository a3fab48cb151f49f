/*
 * Presents one unit of a book: its title, word-count description, icon and learn and review
 * progress. FetchData caches the progress values, practice status and progress status, awaiting
 * the four model calls one after another. Until it runs, those read as their default values.
 * Title, activity and availability are read live from the model.
 */
using System.Globalization;
using System.Threading.Tasks;
using SolvoVia.Common;
using Mobile.Core.Tools;
using Mobile.Core.Tools.Extentions;
using Mobile.Tools;
using static Mobile.Tools.Localized;
using MobileBackend.UserData;
using Unit = MobileBackend.UserData.Unit;
using MobileBackend.DictionaryApi;

namespace Mobile.Core.ViewModel.Home
{
	public class UnitViewModel : IndexedViewModel<IUnit>
	{
		public UnitViewModel(IUnit model, IndexPath indexPath) : base(model, indexPath)
		{
		}

		double _learnProgress;
		double _reviewProgress;
		Unit.PracticeStatus _practiceStatus;
		UiProgressStatus _uiProgressStatus;

		public async Task FetchData()
		{
			_learnProgress = await Model.GetLearnProgress ();
			_reviewProgress = await Model.GetReviewProgress ();
			_practiceStatus = await Model.GetPracticeStatus ();
			_uiProgressStatus = await Model.GetUiProgressStatus ();
		}

		public bool IsEnabled
		{
			get
			{
				// The first row is always enabled, whatever the model's availability.
				if (IndexPath.Row == 0)
				{
					return true;
				}

				return Model.IsAvailable ();
			}
		}

		public double LearnProgress
		{
			get
			{
				return _learnProgress;
			}
		}

		public double ReviewProgress
		{
			get{
				return _reviewProgress;
			}
		}

		public string LearnProgressTitle
		{
			get
			{
				// The "P" format multiplies by 100, so 0.42 reads as 42 percent. The number format
				// comes from en-US after PercentZeroDigits.
				return Mobile.Tools.Localized.Dictionary.LearnProgressTitle + " " + LearnProgress.ToString("P", new CultureInfo ("en-US").PercentZeroDigits().NumberFormat); 
			}
		}

		public string ReviewProgressTitle
		{
			get{
				return Mobile.Tools.Localized.Dictionary.ReviewProgressTitle + " " + ReviewProgress.ToString("P", new CultureInfo ("en-US").PercentZeroDigits().NumberFormat);
			}
		}

		public Unit.PracticeStatus PracticeStatus
		{
			get{ 
				return _practiceStatus; 
			}
		}

		public File IconImageFile
		{
			get
			{
				// Review status takes precedence over active status when choosing the icon.
				if (IsInReview)
				{
					return File.FromPath ("Images/Controller/Home/unit_ip_blue");
				}

				return File.FromPath (IsActive ? "Images/Controller/Home/unit_ip" : "Images/Controller/Home/unit");
			}
		}

		public string Title
		{
			get
			{
				return Model.title;
			}
		}

		/// <summary>
		/// Fetches both counts even when the unit has no extra cards. The singular form is used
		/// only when the total is 1; for example, 12 and 3 with extra cards give "12 + 3 words".
		/// </summary>
		public async Task<string> GetDescription()
		{
			var numberOfWordsOfUnit = await Model.GetCardsCount ();
			var numberOfWordsExtra = await Model.GetExtraCardsCount ();
			var word = (numberOfWordsOfUnit + numberOfWordsExtra) == 1 ? Localization.Translate ("word") : Localization.Translate ("words");
			if (Model.hasExtraCards)
			{
				return numberOfWordsOfUnit + " + " + numberOfWordsExtra + " " + word;
			}
			return numberOfWordsOfUnit + " " + word;
		}

		public bool IsActive
		{
			get
			{
				return Model.isActive;
			}
		}

		public bool IsInReview
		{
			get
			{
				// Stays false until FetchData has loaded the progress status.
				return _uiProgressStatus == MobileBackend.UserData.UiProgressStatus.IN_REVIEW;
			}
		}

		public bool IsSelected
		{ 
			get; 
			set;
		}
	}
}
