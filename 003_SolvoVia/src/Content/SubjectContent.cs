/*
 * Describes coursebook subjects, each made of ordered units that list learning items. A static
 * table maps title and subtitle pairs to subject ids. Subjects are read from a per-branding
 * database, filtered and sorted by ReadAll, and cached by branding and cultural region. ById,
 * ByUnitId and ByLearningItemId all search that list. Under unit tests, subjects built by the
 * constructor go into testSubjects, which ReadAll puts ahead of the database subjects or, for a
 * unit-test branding, returns alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using JetBrains.Annotations;
using static SolvoVia.TextDb;
using System.Collections.Concurrent;
using SolvoVia.Configuration;


namespace SolvoVia.Content
{
	/// <summary>
	/// A coursebook with its units and the learning items they hold.
	/// </summary>
	public class SubjectContent : TextDb.IQueryable
	{
#pragma warning disable S1075 // URIs should not be hardcoded
		/// <summary>
		/// Each row is title, subtitle, subject id, then a publisher branding or null. A null
		/// branding makes the row usable by any branding in GetCoursebookIds. An empty subtitle is
		/// stored as "" so that it can match an empty subtitle exactly. Some rows share a title and
		/// subtitle and differ only in branding.
		/// </summary>
		static readonly string[,] RAW_IDS = new[,] {
			{"English File",					"Elementary",					"english_file_elementary",					null},
			{"English File",					"Pre-intermediate",				"english_file_pre_intermediate",			null},
			{"English File",					"Intermediate",					"english_file_intermediate",				null},
			{"English File",					"Intermediate Plus",				"english_file_intermediate_plus",			null},
			{"English File",					"Upper-intermediate",				"english_file_upper_intermediate",			null},
			{"English Plus",					"2",							"english_plus_level_2",						null},
			{"English Plus",					"4",							"english_plus_level_4",						null},
			{"International Express",			"Pre-intermediate",				"international_express_pre_intermediate",	null},
			{"International Express",			"Intermediate",					"international_express_intermediate",		null},
			{"International Express",			"Upper-intermediate",			"international_express_upper_intermediate",	null},
			{"Milestones in English",			"A1",							"milestones_in_english_a1",					null},
			{"Milestones in English",			"A2",							"milestones_in_english_a2",					null},
			{"Milestones in English",			"B1",							"milestones_in_english_b1",					null},
			{"Milestones in English",			"B1+",							"milestones_in_english_b1_plus",			null},
			{"Milestones in English",			"B2",							"milestones_in_english_b2",					null},
			{"Navigate",						"A1 Beginner",					"navigate_a1_beginner",						null},
			{"Navigate",						"A2 Elementary",				"navigate_a2_elementary",					null},
			{"Navigate",						"B1 Pre-intermediate",			"navigate_b1_pre_intermediate",				null},
			{"Navigate",						"B1+ Intermediate",				"navigate_b1_plus_intermediate",			null},
			{"Navigate",						"B2 Upper-intermediate",		"navigate_b2_upper_intermediate",			null},
			{"Navigate",						"C1 Advanced",					"navigate_c1_advanced",						null},
			{"Q: Skills for Success",			"Level 0",						"q_skills_for_success_level_0",				null},
			{"Q: Skills for Success",			"Level 1",						"q_skills_for_success_level_1",				null},
			{"Q: Skills for Success",			"Level 2",						"q_skills_for_success_level_2",				null},
			{"Q: Skills for Success",			"Level 3",						"q_skills_for_success_level_3",				null},
			{"Voyage",							"A1",							"voyage_a1",								null},
			{"Voyage",							"A2",							"voyage_a2",								null},
			{"Voyage",							"B1",							"voyage_b1",								null},
			{"Voyage",							"B2",							"voyage_b2",								null},
			{"Voyage",							"B1+",							"voyage_b1_plus",							null},
			{"Voyage",							"C1",							"voyage_c1",								null},
			{"Essential Vocabulary",			"",								"consumer_coursebook",						null},
			{"Prime Time",						"5 Transition",					"prime_time_5_transition",					null},
			{"Prime Time",						"5",							"prime_time_5",						        null},
			{"Prime Time",						"6",							"prime_time_6",						        null},
			{"Prime Time",						"7",							"prime_time_7",						        null},
			{"Prime Time",						"8",							"prime_time_8",						        null},
			{"Advanced Vocabulary",				"",								"get_it_right_wellerel",				null},
			{"Abitur Language Practice",		"",								"get_it_right_vallevia",					null},
			{"My Business",						"",								"my_business_privitia1",				null},
			{"Talk Tech!",						"Technical English for Industry and Trade",							"talk_tech_privitia1",				null},
			{"Vocabulary Practice",				"Pre-intermediate",				"vocabulary_practice_pre_intermediate_demo",null},
			{"Vocabulary Practice",				"Teens 2",						"vocabulary_practice_teens_2_demo",     	null},
			{"Vocabulary Practice",				"Teens 4",						"vocabulary_practice_teens_4",     	null},
			{"Academic Word List",				"",								"academic_word_list",					null},
			{"Headway",				        	"Beginner",						"headway_beginner",						null},
			{"Headway",				        	"Elementary",					"headway_elementary",					null},
			{"Headway",				        	"Pre-intermediate",				"headway_pre_intermediate",				null},
			{"Headway",				        	"Intermediate",					"headway_intermediate",					null},
			{"Headway Plus",		        	"Beginner",						"headway_plus_beginner",				null},
			{"Headway Plus",		        	"Elementary",					"headway_plus_elementary",				null},
			{"Headway Plus",		        	"Pre-intermediate",				"headway_plus_pre_intermediate",		null},
			{"Headway Plus",		        	"Intermediate",					"headway_plus_intermediate",			null},
			{"Vocabulary Practice",				"Elementary",					"vocabulary_practice_elementary",       null},
			{"Vocabulary Practice",				"Intermediate",					"vocabulary_practice_intermediate",     null},
			{"Vocabulary Practice",				"Intermediate Plus",			"vocabulary_practice_intermediate_plus",null},
			{"Vocabulary Practice",				"Upper-intermediate",			"vocabulary_practice_upper_intermediate",null},
			{"Topics: Beginner",				"",								"topics_beginner",				        null},
			{"Topics: Advanced",				"",								"topics_advanced",				    null},
			{"Business Topics",					"",								"advanced_business",				null},
			{"Business Topics",					"",								"advanced_business_valmetra",			"JallatiaValmeTra"},
			{"Business Glossary",				"",								"business_glossary",				"JallatiaValmeTra"},
			{"Fashion Glossary",				"",								"fashion_glossary",				    "JallatiaValmeTra"},
			{"Business Keywords",				"",								"business_keywords",                null},
			{"CEFR Vocabulary List",			"Level 2 BETA",					"cefr_vocabulary_list_level_2",     null},
			{"Business Result",					"Starter",						"business_result_starter",			null},
			{"Business Result",					"Elementary",					"business_result_elementary",		null},
			{"Business Result",					"Pre-intermediate",				"business_result_pre_intermediate",	null},
			{"Business Result",					"Intermediate",					"business_result_intermediate",		null},
			{"Business Result",					"Upper-intermediate",			"business_result_upper_intermediate",null},
			{"Business Result",					"Advanced",						"business_result_advanced",			null},
			{"English File",					"Beginner",						"english_file_beginner",			null},
			{"English Plus",					"1",							"english_plus_1",					null},
			{"Vocabulary Practice",				"Beginner",						"vocabulary_practice_beginner",     null},
			{"Vocabulary Practice",				"Teens 1",						"vocabulary_practice_teens_1",      null},
			{"Pelmerix",							"",								"pelmerix_coursebook",      			null},
			{"Kern AG:\u00A0Automotive (Demo)",	"",								"kern_ag_automotive",      			null},
			{"ALNEVEX Coursebook",					"",								"alnevex_coursebook",					null},
			{"Vocabulary Practice",				"Teens 3",						"vocabulary_practice_teens_3",      null},
			{"English Plus",					"3",							"english_plus_3",					null},
			{"Step Forward",						"Introductory Level",			"step_forward_introductory_level",			null},
			{"Step Forward",						"Level 1",						"step_forward_level_1",			null},
			{"Step Forward",						"Level 2",						"step_forward_level_2",			null},
            {"Step Forward",						"Level 3",					"step_forward_level_3",			null},
            {"Step Forward",						"Level 4",						"step_forward_level_4",			null},
			{"Vision Level 2",						"A2 / B1 (Trial)",					"vision_level_2_a2_b1",			null},
		};
#pragma warning restore S1075 // URIs should not be hardcoded

		/// <summary>
		/// One row of RAW_IDS, with its subject id already wrapped as a SubjectId.
		/// </summary>
		public class SubjectInfo
		{
			public readonly string title;
			public readonly string subtitle;
			/// <summary>
			/// Marked obsolete so that instances come from allSubjects and not from other callers.
			/// </summary>
			[Obsolete("Only to be used from CoursebookSubject.allSubjects")]
			public SubjectInfo(string title, string subtitle, string subjectId, string publisherBranding)
			{
				this.title = title;
				this.subtitle = subtitle;
				this.subjectId = new SubjectId(subjectId);
				this.publisherBranding = publisherBranding;
			}

			/// <summary>
			/// The image id is the subject id string itself.
			/// </summary>
			public string imageId => subjectId.value;
			public readonly SubjectId subjectId;
			public readonly string publisherBranding;
		}

		[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
		public readonly SubjectId id;
		public readonly string title;
		public readonly string subTitle;
		public readonly string image;
		public readonly string description;
		public readonly UserData.CulturalRegions culturalRegions;
		public readonly bool generalWordList;
		public readonly List<UnitContent> units;
		public readonly CefrLevel[] subjectCefrLevels;
		public readonly EnglishDialect englishDialect;
		[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
		public readonly PublisherBranding publisher;
		public readonly int order;
		/// <summary>
		/// Private and not used by the queries below, which walk units directly; the Indexed
		/// attribute exposes every unit's learning item ids as an index key.
		/// </summary>
		[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
		IEnumerable<LearningItemId> cards => units.SelectMany(u => u.cards);
		/// <summary>
		/// Same as cards, but for unit ids; ByUnitId scans this list in memory.
		/// </summary>
		[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
		IEnumerable<UnitId> unitIds => units.Select(u => u.id);
		/// <summary>
		/// Title "T" with subtitle "S" gives "T S"; a null or empty subtitle gives just "T".
		/// </summary>
		public string fullTitle => title + (subTitle.IsNullOrEmpty() ? "" : " " + subTitle);
		/// <summary>
		/// Counts every card entry in every unit, so an item that appears in two units counts
		/// twice.
		/// </summary>
		public int cardsCount => units.Sum(u => u.cards.Count);

		/// <summary>
		/// Parameterless constructor kept for deserialization by the document store.
		/// </summary>
		[UsedImplicitly]
		SubjectContent()
		{
		}

		internal SubjectContent(PublisherBranding publisher_, SubjectId id, string title, string subTitle, string image, string description, IEnumerable<UnitContent> units, UserData.CulturalRegions culturalRegions,
			bool generalWordList, CefrLevel[] subjectCefrLevels, EnglishDialect subjectDialect, int order_)
		{
			publisher = publisher_;
			this.id = id;
			this.title = title;
			this.subTitle = subTitle;
			this.image = image;
			this.description = description;
			// Copied into a list so the caller's sequence is read only once.
			this.units = units.ToList();
			this.culturalRegions = culturalRegions;
			this.generalWordList = generalWordList;
			this.subjectCefrLevels = subjectCefrLevels;
			englishDialect = subjectDialect;
			// Scaling leaves gaps between subjects: an order_ of 3 is stored as 30. ReadAll sorts
			// by this value.
			order = order_ * 10;
			// Only unit-test runs register the new subject, so testSubjects stays empty otherwise.
			if (Platform.isUnitTest)
				testSubjects.Add(this);
		}

		public override string ToString()
		{
			return publisher.value + " " + fullTitle;
		}

		public bool Contains(LearningItemId learningItemId)
		{
			return units.Any(u => u.Contains(learningItemId));
		}

		/// <summary>
		/// Each dictionary entry becomes one unit: the key is passed as the unit's name and the
		/// tuple's two collections go to UnitContent in that order. The image id defaults to the
		/// subject id.
		/// </summary>
		public static SubjectContent CreateCoursebookSubject<TCollection>(SubjectId subjectId, PublisherBranding publisherBranding, string title, string subTitle, string description, Dictionary<string, Tuple<TCollection, TCollection>> units,
			UserData.CulturalRegions culturalRegions, bool generalWordList, CefrLevel[] subjectCefrLevels, EnglishDialect subjectDialect, int order_) where TCollection : IEnumerable<LearningItemId>
		{
			var unitsContents = new List<UnitContent>();
			var image = subjectId.value;

			int unutsCount = 0;
			foreach (var u in units)
			{
				// Units are numbered in the order the dictionary enumerates them: the first gets
				// 1000, the second 1100, the third 1200.
				var order = unutsCount * 100 + 1000;
				unitsContents.Add(new UnitContent(subjectId, u.Key, u.Value.Item1, u.Value.Item2, order));
				unutsCount++;
			}
			return new SubjectContent(publisherBranding, subjectId, title, subTitle, image, description, unitsContents, culturalRegions,
				generalWordList, subjectCefrLevels, subjectDialect, order_);
		}

		/// <summary>
		/// Lazily creates a new SubjectInfo for every RAW_IDS row on each enumeration. Repeated
		/// calls give new objects, not cached ones.
		/// </summary>
		public static IEnumerable<SubjectInfo> allSubjects
		{
			get
			{
				for (int i = 0; i < RAW_IDS.GetLength(0); i++)
					yield return new SubjectInfo(RAW_IDS[i, 0], RAW_IDS[i, 1], RAW_IDS[i, 2], RAW_IDS[i, 3]);
			}
		}

#pragma warning disable 618 // Obsolete.
		[ObsoleteAttribute("Unit test access only")]
		internal static readonly List<SubjectContent> testSubjects = new List<SubjectContent>();
#pragma warning restore 618 // Obsolete.

		[CanBeNull]
		public static SubjectContent ById(PublisherBranding branding, UserData.CulturalRegions userCulturalRegion, SubjectId subjectId)
		{
			// Test subjects are checked first, by id, before the branding's database list is
			// consulted.
			if (Platform.isUnitTest)
			{
				var subjectContent = testSubjects.Find(s => s.id == subjectId);
				if (subjectContent != null)
					return subjectContent;
			}
			// ReadAll also puts test subjects first, so a test id can match on this path as well.
			// Returns null when no subject has the id.
			return ReadAll(branding, userCulturalRegion).VerifySingleOrDefault(s => s.id == subjectId);
		}

		public static SubjectContent ByUnitId(PublisherBranding branding, UserData.CulturalRegions userCulturalRegion, UnitId unitId)
		{
			// Unlike ById, uses VerifySingle and is not marked CanBeNull, so a unit id is expected
			// to belong to exactly one subject.
			return ReadAll(branding, userCulturalRegion).VerifySingle(s => s.unitIds.Any(uid => uid == unitId));
		}

		public static IEnumerable<SubjectContent> ByLearningItemId([CanBeNull] PublisherBranding branding, UserData.CulturalRegions userCulturalRegion, LearningItemId learningItemId)
		{
			// Lazy: Contains is evaluated per subject only as the result is enumerated. One
			// learning item can appear in several subjects.
			return ReadAll(branding, userCulturalRegion).Where(s => s.Contains(learningItemId));
		}

		/// <summary>
		/// Keyed by branding value plus cultural region text. Each list is filtered and sorted once
		/// per key and kept until ResetCache.
		/// </summary>
		static ConcurrentDictionary<string, List<SubjectContent>> subjectContentsCache = new ConcurrentDictionary<string, List<SubjectContent>>();
		/// <summary>
		/// Swaps in a new empty dictionary, so the next ReadAll reloads from the database.
		/// </summary>
		internal static void ResetCache() => subjectContentsCache = new ConcurrentDictionary<string, List<SubjectContent>>();

		public static IEnumerable<SubjectContent> ReadAll(PublisherBranding branding, UserData.CulturalRegions userCulturalRegion)
		{
			var testSubjects = SubjectContent.testSubjects;
			// A unit-test branding never reaches the database or the cache and sees only the
			// subjects registered by the constructor.
			if (Platform.isUnitTest && branding.IsUnitTestConfig())
				return testSubjects;
			// The region enum is appended as text, so the same branding with two regions gives two
			// cache entries.
			var key = branding.value + userCulturalRegion;
			// Runs only when the key is missing. It reads every document from the database named
			// after the branding and keeps the subject half of each tuple.
			var subjectsAndConfigurations = subjectContentsCache.GetOrAdd(key, () => DocumentApi.ReadAll<SubjectContent>(DatabaseName.Create(branding.value))
				.Select(n => n.Item2)
				.Where(s => userCulturalRegion == UserData.CulturalRegions.None || s.culturalRegions.HasFlag(userCulturalRegion))
				.Where(s => branding.config.freemium.allSubjects.Any(c => c.coursebookContentId == s.id))
				.OrderBy(s => s.order)
				.ToList());
			// Test subjects come first even outside unit tests; there the list is empty.
			return testSubjects.Concat(subjectsAndConfigurations);
		}

		/// <summary>
		/// Leaves id and image unchanged when no row matches.
		/// </summary>
		static void GetCoursebookIds(string publisherBranding, string title, string subTitle, ref SubjectId id, ref string image)
		{
			// A row tied to this branding wins. Only when none is found does it fall back to a row
			// with a null branding and the same title and subtitle.
			var info = allSubjects.VerifySingleOrDefault(s => s.title == title && s.subtitle == subTitle && s.publisherBranding == publisherBranding)
				?? allSubjects.VerifySingleOrDefault(s => s.title == title && s.subtitle == subTitle && s.publisherBranding == null);

			if (info != null)
			{
				id = info.subjectId;
				image = info.imageId;
			}
		}
	}
}
