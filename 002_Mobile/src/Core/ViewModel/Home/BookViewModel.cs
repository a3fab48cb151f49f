/*
 * Presents one Subject (a book) on the home screen: titles, unit and card counts, purchase state,
 * cover and background images, and due-practice information. Most properties read straight through
 * to the model. Due counts and the next due date are only filled in by FetchAsync, so until it
 * completes DueCardsCount is zero and DueDate holds the construction time. Equality and hashing go
 * by the subject id string, so two view models for the same subject compare equal. BookNamesModel
 * maps image names to cover names for the obsolete GetImageFileName property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using Mobile.Core.Tools;
using Mobile.Core.Tools.Extentions;
using Mobile.Home;
using Mobile.Tools;
using static Mobile.Tools.Localized;
using MobileBackend.Common;
using static MobileBackend.MobileFeedbackApi;
using MobileBackend.UserData;
using Unit = MobileBackend.UserData.Unit;
using MobileBackend.ExerciseContent;
using MobileBackend.DictionaryApi;


namespace Mobile.Core.ViewModel.Home
{
	public class BookViewModel : IndexedViewModel<Subject>
	{
		/// <summary>
		/// Passes Model.image through BookNamesModel, so names missing from its table come back
		/// unchanged.
		/// </summary>
		[Obsolete("Use Task <File> CoverImageFile () instead")]
		public string GetImageFileName
		{
			get
			{ 
				return BookNamesModel.GetRelevantCoverName(Model.image);
			}
		}
		/// <summary>
		/// ImageDefaultFile builds its File from this path; the background path sits beside it as a
		/// constant.
		/// </summary>
		public const string DEFAULT_COVER_IMAGE_PATH = "Images/Covers/no_cover";
		public const string DEFAULT_BACKGROUND_IMAGE_PATH = "Images/Covers/no_cover_background";

		public File ImageDefaultFile
		{ 
			get
			{
				return File.FromPath (DEFAULT_COVER_IMAGE_PATH);
			} 
		}

		/// <summary>
		/// Starts at the local construction time. FetchAsync replaces it with the nearest due date
		/// in local time, and NearestDueDateMessage reads it.
		/// </summary>
		protected DateTime DueDate {get;set;}

		public BookViewModel (Subject model, IndexPath indexPath) : base(model, indexPath) 
		{
			DueDate = DateTime.Now;
		}

		public virtual string Name
		{
			get
			{
				return Model.fullTitle;
			}
		}

		public string ShortName
		{
			get
			{
				return Model.title;
			}
		}

		public int UnitCount
		{
			get{ 
				return Model.units.Count; 
			}
		}

		public virtual int CardCount
		{
			get
			{
				return Model.cardsCount;
			}
		}

		public int Progress
		{
			get
			{
				return 80;
			}
		}

		public bool IsDictionary
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Both return the model's task as is, so the caller must await it to know when the change
		/// has finished.
		/// </summary>
		public Task DeActivate ()
		{
			return Model.DeActivate ();
		}

		public Task Activate ()
		{
			return Model.Activate (true);
		}

		public virtual Task<PracticeSession> StartPractice ()
		{
			return Model.StartPractice ();
		}

		/// <summary>
		/// Write-only: the value goes onto the model and cannot be read back through this view
		/// model.
		/// </summary>
		public DateTime TargetEndLearnDate
		{
			set 
			{ 
				Model.targetEndLearnDate = value;
			}
		}

		public string LevelDescription 
		{ 
			get { return Model.subTitle; } 
		}

		public string Id
		{
			get{ return Model.subjectId.value; }
		}

		public string Description
		{
			get
			{ 
				return Model.description;
			}
		}

		/// <summary>
		/// Returns false when the other view model, its model or its subject id is null. This
		/// instance's own Model and subjectId must be non-null, or the comparison throws.
		/// </summary>
		public bool Equals(BookViewModel that)
		{
			if (that == null || that.Model == null || that.Model.subjectId == null)
			{
				return false;
			}
			return (Model.subjectId.value == that.Model.subjectId.value);
		}

		/// <summary>
		/// Accepts any BookViewModel, including subclasses, and then compares subject ids, so a
		/// subclass instance for the same subject is equal.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj == null || !(obj is BookViewModel))
			{
				return false;
			}
			return Equals ((BookViewModel)obj);
		}

		/// <summary>
		/// Hashes the same subject id string that Equals compares, so equal view models hash alike.
		/// It throws if the model or the id is null.
		/// </summary>
		public override int GetHashCode ()
		{
			return Model.subjectId.value.GetHashCode ();
		}

		/// <summary>
		/// Uses the same availability test as IsPurchased, then picks one of the two translated
		/// labels.
		/// </summary>
		public string PurchasedOrDemo
		{
			get{ 
				return Model.subjectId.IsAvailable() ? Localization.Translate("Purchased"): Localization.Translate("Demo");
			}
		}
		public bool IsRecentlyAdded { get; set; }
		public bool IsRecentlyRemoved { get; set; }

		/// <summary>
		/// BooksViewModel.DownloadCovers fills this property after CoverImageFile completes; until
		/// then it stays null unless a caller sets it.
		/// </summary>
		public File Cover { get; set; }

		/// <summary>
		/// The continuation turns the downloaded path into a File. If the download task faults,
		/// reading t.Result throws inside the continuation, so the returned task faults as well.
		/// </summary>
		public  virtual Task<File> CoverImageFile()
		{
			return MobileResourceDownload.GetCover (Model).ContinueWith ((t) => File.FromPath (t.Result));
		}

		public virtual Task<File> BackgroundImageFile()
		{
			return MobileResourceDownload.GetBackground (Model).ContinueWith ((t) => File.FromPath (t.Result));
		}
			
		/// <summary>
		/// Only FetchAsync or a subclass sets these counts. IsDue, CanPractice and
		/// PracticeButtonTitle read the due count, and NearestDueDateMessage reads the active
		/// count.
		/// </summary>
		public int DueCardsCount{ get; protected set; } 
		protected int ActiveDueCardsCount{ get; set;}

		public bool IsDue
		{
			get
			{
				return DueCardsCount > 0; 
			}
		}

		/// <summary>
		/// Awaits the model's due-card info and then copies the due count, the nearest due date
		/// converted to local time, and the active card count. Readers see the old values until the
		/// await finishes.
		/// </summary>
		public virtual async Task FetchAsync()
		{
			DueCardInfo dueCardInfo = await Model.GetDueCardInfo ();

			DueCardsCount = dueCardInfo.dueCardsCount;

			var nextDueDate = dueCardInfo.nearestDueDate;

			DueDate = nextDueDate.ToLocalTime();
			ActiveDueCardsCount = dueCardInfo.activeCardsCount;
		}

		public virtual string DueCardsCountTitle
		{
			get{ 
				return Mobile.Tools.Localized.Home.PracticeButton; 
			}
		}

		/// <summary>
		/// Empty when cards are due now, when the book has no cards, or when it has no active
		/// cards. Otherwise it shows the next practice date, for example DueDate 5 March gives "05
		/// March" inside the translated sentence.
		/// </summary>
		public virtual string NearestDueDateMessage
		{
			get{
				if (IsDue || CardCount == 0 || ActiveDueCardsCount == 0)
				{
					return "";
				}
				return DueDateToString(DueDate);
			}
		}
		public bool CanProceedInPractice
		{
			get
			{
				return true;
			}
		}

		public bool CanPractice
		{
			get
			{
				return IsDue;
			}
		}

		/// <summary>
		/// Any nonzero due count selects the practice title; zero selects the add-units title.
		/// </summary>
		public virtual string PracticeButtonTitle
		{
			get{
				return DueCardsCount != 0 ? Mobile.Tools.Localized.Home.PracticeUnit : Mobile.Tools.Localized.Home.AddUnitsButtonTitle;
			}
		}

		/// <summary>
		/// This base version only runs onPractice, and only when it is non-null; onAddWords is not
		/// called here.
		/// </summary>
		public virtual void InvokePracticeAction(System.Action onPractice, System.Action onAddWords)
		{
			if (onPractice != null)
			{
				onPractice ();
			}
		}

		/// <summary>
		/// Formats with the invariant culture, so the month name stays in English whatever the
		/// device culture; 7 January becomes "07 January" and is passed as the argument to the
		/// translated template.
		/// </summary>
		protected string DueDateToString(DateTime date)
		{
			return Localization.Translate ("Next practice on {0}", date.ToString ("dd MMMM", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Not translated; 3 units and 120 cards give "3 units, 120 words".
		/// </summary>
		public string UnitsAndWordsDescr { get { return string.Format ("{0} units, {1} words", UnitCount, CardCount); } }

		public bool IsPurchased
		{
			get
			{
				return Model.subjectId.IsAvailable();
			}
		}

		/// <summary>
		/// A null next unit shows the units list; otherwise the activation dialog opens for that
		/// unit. The method has no await, so the callback runs synchronously before the returned
		/// task completes, and an exception it throws is captured in that task. Both callbacks must
		/// be non-null.
		/// </summary>
		public async Task ProceedAutoActivation(System.Action showUnitsList, System.Action<Unit> showUnitActivationDialog)
		{
			Unit nextUnitToActivate = Model.GetNextUnitToActivate ();
			if (nextUnitToActivate == null)
			{
				showUnitsList ();
			}
			else
			{
				showUnitActivationDialog (nextUnitToActivate);
			}
		}
	}

	/// <summary>
	/// A static lookup from subject image names to cover names.
	/// </summary>
	internal static class BookNamesModel
	{
		/// <summary>
		/// Builds the table twice per call, once for ContainsKey and once for the indexer. For
		/// example, "prime_time_5" gives "prime-time-5" and an unknown name comes back unchanged. A
		/// null name throws from ContainsKey.
		/// </summary>
		public static string GetRelevantCoverName(string name)
		{
			if (CoverNames ().ContainsKey (name))
			{
				return CoverNames () [name];
			} 
			return name;
		}

		/// <summary>
		/// Builds a new dictionary on each call. Add throws on a repeated key, so each key may
		/// appear only once. Several entries map to themselves, and some keys share one cover name.
		/// </summary>
		static Dictionary<string, string> CoverNames() 
		{
			var coverNames = new Dictionary<string, string> ();
			coverNames.Add("navigate_a2_elementary", "navigate-a2-elementary");
			coverNames.Add("navigate_b1_pre_intermediate", "navigate-b1-pre");
			coverNames.Add("navigate_b1_plus_intermediate", "navigate-b1-plus-intermediate");
			coverNames.Add("english_file_pre_intermediate", "english-file-pre-intermediate");
			coverNames.Add("english_file_intermediate", "english-file-intermediate");
			coverNames.Add("english_file_intermediate_plus", "english-file-intermediate-plus");
			coverNames.Add("english_file_upper_intermediate", "english-file-upper-intermediate");
			coverNames.Add("headway_academic_skills_level_1", "headway-academic-skills-l1");
			coverNames.Add("headway_academic_skills_level_2", "headway-academic-skills-l2");
			coverNames.Add("headway_academic_skills_level_3", "headway-academic-skills-l3");
			coverNames.Add("international_express_pre_intermediate", "international-express-pre-intermediate");
			coverNames.Add("international_express_intermediate", "international-express-intermediate");
			coverNames.Add("international_express_upper_intermediate", "international-express-upper-intermediate");
			coverNames.Add("milestones_in_english_a1", "milestones_in_english_a1");
			coverNames.Add("milestones_in_english_a2", "milestones-in-english-a2");
			coverNames.Add("milestones_in_english_b1", "milestones-in-english-b1");
			coverNames.Add("milestones_in_english_b2", "milestones_in_english_b2");
			coverNames.Add("consumer_coursebook", "essential-vocabulary");
			coverNames.Add("prime_time_5_transition", "prime-time-5-transition");
			coverNames.Add("prime_time_5", "prime-time-5");
			coverNames.Add("prime_time_6", "prime-time-6");
			coverNames.Add("prime_time_7", "prime-time-7");
			coverNames.Add("prime_time_8", "prime-time-8");
			coverNames.Add("get_it_right_wellerel", "wellerel-abitur");
			coverNames.Add("get_it_right_vallevia", "vallevia-preparation-abitur");
			coverNames.Add("my_business_gartelin", "gartelin-business-english");
			coverNames.Add("talk_tech_gartelin", "gartelin-talk-tech");
			coverNames.Add("milestones_in_english_b1_demo", "milestones-in-english-b1");
			coverNames.Add("q_skills_for_success_level_2_demo", "q_skills_for_success_level_2");
			coverNames.Add("vocabulary_practice_pre_intermediate_demo", "vocabulary-practice-pre-intermediate-demo");
			coverNames.Add("vocabulary_practice_teens_2_demo", "vocabulary-practice-teens-2-demo");
			coverNames.Add("english_file_elementary", "english_file_elementary");
			coverNames.Add("english_plus_level_2", "english_plus_level_2");
			coverNames.Add("milestones_in_english_b1_plus", "milestones_in_english_b1_plus");
			coverNames.Add("voyage_a2", "voyage_a2");
			coverNames.Add("voyage_b1", "voyage_b1");
			coverNames.Add("voyage_b1_plus", "voyage_b1_plus");
			coverNames.Add("q_skills_for_success_level_0", "q_skills_for_success_level_0");
			coverNames.Add("q_skills_for_success_level_1", "q_skills_for_success_level_1");
			coverNames.Add("q_skills_for_success_level_2", "q_skills_for_success_level_2");
			coverNames.Add("q_skills_for_success_level_3", "q_skills_for_success_level_3");
			coverNames.Add("starter_business", "coach_start");
			coverNames.Add("intermediate_business", "coach_inter");
			coverNames.Add("advanced_business", "coach_adv");
			coverNames.Add("academic_word_list", "academic_word_list");
			coverNames.Add("business_starter", "business_start");
			coverNames.Add("business_intermediate", "business_inter");
			coverNames.Add("business_advanced", "business_adv");
			coverNames.Add("business_keywords", "business_keywords");
			coverNames.Add("headway_elementary", "headway_elementary");
			coverNames.Add("headway_pre_intermediate", "headway_pre-intermediate");
			coverNames.Add("headway_intermediate", "headway_intermediate");
			coverNames.Add("headway_plus_elementary", "headway_elementary_plus");
			coverNames.Add("headway_plus_pre_intermediate", "headway_pre-intermediate_plus");
			coverNames.Add("headway_plus_intermediate", "headway_intermediate_plus");
			coverNames.Add("headway_beginner", "headway_beginner");
			coverNames.Add("topics_beginner", "topics_begin");
			coverNames.Add("headway_plus_beginner", "headway_plus_beginner");
			coverNames.Add("topics_advanced", "topics_adv");
			coverNames.Add("cefr_vocabulary_list_level_2", "cefr_vocabulary_list_level_2");
			coverNames.Add("vocabulary_practice_elementary", "vocab_practice_elementary");
			coverNames.Add("vocabulary_practice_pre_intermediate", "vocabulary-practice-pre-intermediate-demo");
			coverNames.Add("vocabulary_practice_intermediate", "vocab_practice_intermediate");
			coverNames.Add("vocabulary_practice_intermediate_plus", "vocab_practice_intermediate_plus");
			coverNames.Add("vocabulary_practice_upper_intermediate", "vocab_practice_upper_intermediate");
			coverNames.Add("vocabulary_practice_teens_2", "vocabulary-practice-teens-2-demo");
			return coverNames;
		}
	}
}
