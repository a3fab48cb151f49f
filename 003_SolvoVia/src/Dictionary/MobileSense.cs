/*
 * Holds one dictionary sense as a document in the text database: its headwords, definition,
 * inflections, examples, phonetics and parts of speech. The id is not stored with the document, so
 * every loader (ById, ByDictionaryOrigin, ReadAll) sets it from the database key after reading.
 * For Oxford dictionaries, the dialect-aware getters combine these British fields with a companion
 * sense from the American database. That companion is loaded lazily and cached in _americanSense.
 * The indexed properties turn headwords, inflections and parts of speech into lookup entries, and
 * SubjectDomainExtensions maps subject domains to translated labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.Nlp;
using static SolvoVia.Dictionaries;
using JetBrains.Annotations;
using Newtonsoft.Json;
using static SolvoVia.TextDb;

namespace SolvoVia.Dictionary
{
//------------------------------------------------------------
// PUBLIC
//------------------------------------------------------------
	[SkipValidateEquals]
	[JsonMinimalSerialization]
	public class MobileSense : TextDb.IQueryable
	{
	    /// <summary>
	    /// Parts of speech; canAddToPractice reads only the first entry and calls First(), so it
	    /// needs at least one element.
	    /// </summary>
	    public readonly Pos[] pos;
	    
		public Phrase[] synonyms;


		// NOTE: We don't specify the JsonProperties so as to save space/bandwidth. Be careful never
		// to use the property names on the client side.
		private readonly Phrase[] headwords;
		private readonly string definition;

		/// <summary>
		/// Only this field carries an explicit serialized name; readers go through the
		/// wordInflectionsExceptBaseForm property, which returns a reordered copy.
		/// </summary>
		[JsonProperty("wordInflectionsExceptBaseForm")]
		private readonly string[] _wordInflectionsExceptBaseForm;

		[CanBeNull] public readonly MobilePhonetic britishPhonetic;
		[CanBeNull] public readonly MobilePhonetic americanPhonetic;
		private readonly Phrase[] examples;

		/// <summary>
		/// Not persisted. Once GetAmericanSense has run, this holds either the loaded American
		/// sense or an empty placeholder, so the database is queried at most once per instance.
		/// </summary>
		[Transient] private MobileSense _americanSense;

		public readonly bool hasImage;
		
		public readonly bool isKeySense;
		
		public SubjectDomain[] subjectDomains;
		
		public DictionaryPartner dictionaryPartner;
		
		[UsedImplicitly]
		private MobileSense()
		{
		}
		
		/// <summary>
		/// Transient, so a deserialized sense has no id until ById, ByDictionaryOrigin or ReadAll
		/// assigns one from the document key.
		/// </summary>
		[Transient]
		public MobileSenseId id { get; private set; }

		[OnSerializing]
		[UsedImplicitly]
		public void OnSerializing(StreamingContext context)
		{
			// On mobile, serializing throws unless the size estimator or a debug build is running
			// it.
			if (Platform.isMobile && !ObjectSizeEstimator.serializingForCheckingSize && !AlpDebug.isDebug)
				throw new InvalidOperationException("This object is not serializable");
		}
		
		public LearningItemId learningItemId => id.ToLearningItemId();

		public DictionaryName dictionary => id.dictionary;

		public IEnumerable<string> paperPos => pos.Select(p => p.ToUiString());

		string[] wordInflectionsExceptBaseForm
		{
			get
			{
				if (_wordInflectionsExceptBaseForm == null)
					return null;

				// Ranks each inflection by the position of the first suffix in
				// wordInflectionPriority that it ends with, or 100 when none matches; for example
				// "runs"(0), "running"(2) and "ran"(100) come out in that order, and ties keep
				// their stored order.
				return _wordInflectionsExceptBaseForm.OrderBy(n => wordInflectionPriority.IndexOf(n.EndsWith, 100)).ToArray();
			}
		}

		static readonly string[] wordInflectionPriority = {"s", "ed", "ing", "er", "est"};


		public bool hasBritishHeadwordAudio => britishPhonetic != null;

		public bool hasNorthAmericanHeadwordAudio => americanPhonetic != null;

		public bool isEssential => dictionary == DictionaryName.Essential;

		public bool isOald => dictionary == DictionaryName.Oald;

		public bool hasAmericanSense => GetAmericanSense() != null;

		public MobileSense GetCachedAmericanSense() => _americanSense;

		/// <summary>
		/// Only Oxford dictionaries have an American counterpart, read from the American database
		/// for this dictionary under the same raw id. A failed or null lookup caches an empty
		/// MobileSense, so callers get either the real sense or a placeholder with null fields.
		/// </summary>
		public MobileSense GetAmericanSense()
		{
			if (!dictionary.IsOxford())
				return null;

			if (_americanSense != null)
				return _americanSense;

			try
			{
				_americanSense = DocumentApi.GetDocument<MobileSense>(DatabaseName.Create(DictionaryName.American, id.dictionary), id.rawSenseId, true);
			}
			catch (Exception)
			{
				_americanSense = new MobileSense();
			}

			return _americanSense ?? (_americanSense = new MobileSense());
		}

		/// <summary>
		/// True only when definition, headwords, inflections and examples are all null or empty;
		/// unlike isEmpty, headwords count here and Wikipedia gets no exemption.
		/// </summary>
		public bool IsEmpty()
		{
			if (definition.IsNullOrEmpty())
				if (headwords == null || headwords.Length == 0)
					if ((_wordInflectionsExceptBaseForm == null) || (_wordInflectionsExceptBaseForm.Length == 0))
						if ((examples == null) || (examples.Length == 0))
							return true;

			return false;
		}

		/// <summary>
		/// British returns only the own headwords. Otherwise the own ones are also returned when
		/// the American sense has none; American returns the American ones, and AllDialects
		/// concatenates British then American without removing duplicates.
		/// </summary>
		public Phrase[] GetHeadwords(EnglishDialect dialect = EnglishDialect.AllDialects)
		{
			if (dialect == EnglishDialect.British)
				return headwords;

			if (GetAmericanSense()?.headwords == null || !GetAmericanSense().headwords.Any())
				return headwords;

			if (dialect == EnglishDialect.American)
				return GetAmericanSense().headwords;

			return headwords.Concat(GetAmericanSense().headwords).ToArray();
		}

		/// <summary>
		/// Any dialect other than American, or an American sense with no definition, yields the
		/// British definition.
		/// </summary>
		public string GetDefinition(EnglishDialect dialect)
		{
			AlpDebug.Verify(dialect != EnglishDialect.AllDialects);

			if (dialect == EnglishDialect.British)
				return definition;

			if (GetAmericanSense() == null || GetAmericanSense().definition.IsNullOrEmpty())
				return definition;

			if (dialect == EnglishDialect.American)
				return GetAmericanSense().definition;

			return definition;
		}

		public Phrase[] GetExamples(EnglishDialect dialect)
		{
			// Examples are stored as null when the constructor got an empty set, so the British
			// path substitutes an empty array.
			var all = examples ?? new Phrase[0];

			if (dialect == EnglishDialect.British)
				return all;

			if (GetAmericanSense()?.examples == null || !GetAmericanSense().examples.Any())
				return all;

			if (dialect == EnglishDialect.American)
				return GetAmericanSense().examples;

			return all.Concat(GetAmericanSense().examples).ToArray();
		}

		/// <summary>
		/// Follows the same dialect rules as GetHeadwords, using the suffix-ordered inflection list
		/// from each sense.
		/// </summary>
		public string[] GetWordInflections(EnglishDialect dialect)
		{
			if (dialect == EnglishDialect.British)
				return wordInflectionsExceptBaseForm;

			if (GetAmericanSense()?.wordInflectionsExceptBaseForm == null || !GetAmericanSense().wordInflectionsExceptBaseForm.Any())
				return wordInflectionsExceptBaseForm;

			if (dialect == EnglishDialect.American)
				return GetAmericanSense().wordInflectionsExceptBaseForm;

			return wordInflectionsExceptBaseForm.Concat(GetAmericanSense().wordInflectionsExceptBaseForm).ToArray();
		}

		/// <summary>
		/// Returns null when the chosen phonetic is missing; any dialect other than American reads
		/// the British one.
		/// </summary>
		public string GetTranscription(EnglishDialect dialect)
		{
			AlpDebug.Verify(dialect != EnglishDialect.AllDialects);

			if (dialect == EnglishDialect.American)
				return americanPhonetic?.transcription;

			return britishPhonetic?.transcription;
		}

		public IEnumerable<TranslationString> GetTranslationsExceptExtraServices(Language language)
		{
			// Limits the translation origins to this sense's own dictionary and keeps only the
			// translated strings, dropping the service name.
			return MobileTranslation.BySenseId(MobileTranslation.TranslationsOrigins.Create(new[] {id.dictionary}), language, id)
				.Select(t => t.translationString);
		}

		public IEnumerable<ServiceTranslation> GetTranslations(MobileTranslation.TranslationsOrigins origin, Language language)
		{
			return MobileTranslation.BySenseId(origin, language, id);
		}

		/// <summary>
		/// A language gets a key only when it has at least one translation; the same language
		/// appearing twice in languages makes Dictionary.Add throw.
		/// </summary>
		public Dictionary<Language, List<ServiceTranslation>> GetTranslations(MobileTranslation.TranslationsOrigins origin, Language[] languages)
		{
			var result = new Dictionary<Language, List<ServiceTranslation>>();
			foreach (var language in languages)
			{
				var values = GetTranslations(origin, language).ToList();
				if (values.Any())
					result.Add(language, values);
			}
			return result;
		}

		/// <summary>
		/// Wikipedia senses never count as empty; for the others, only the definition and examples
		/// are checked.
		/// </summary>
		public bool isEmpty => dictionary != DictionaryName.Wikipedia &&
							string.IsNullOrWhiteSpace(definition) && examples.None();

		public bool canAddToPractice
		{
			get
			{
				// The excluded parts of speech are checked against the first entry only, so a
				// sense whose other entries match is still allowed.
				var firstPos = pos.First();
				if (firstPos == Pos.SYMBOL ||
				    firstPos == Pos.ARTICLE ||
				    firstPos == Pos.SUFFIX ||
				    firstPos == Pos.INFINITIVE_MARKER)
					return false;

				// Verify there are no headword too long, contain meta characters or that can't be typed in this 
				// english keyboard.
				return GetHeadwords().Any(h => h.value.Length <= 60 &&
				                               !SentenceWord.HasMetadataCharacters(h.value) &&
				                               h.words.Any(w => w.isUiKeyboardCompatible));
			}
		}

		// Used for indexing
		[PrimaryKey]
		private string rawId => id.rawSenseId;

		/// <summary>
		/// For each headword of every dialect and each part of speech, yields one entry for the
		/// headword and one per inflection; for example, 2 headwords, 1 part of speech and 3
		/// inflections give 2 × (1 + 3) = 8 entries.
		/// </summary>
		[UsedImplicitly]
		// Used for indexing
		[Indexed(Indexed.ComparerType.CASE_INSENSITIVE, new[] {TextDbFile.FileType.INDEXED_PROPERTY, TextDbFile.FileType.DOCUMENT})]
		internal IEnumerable<MobileTranslation.EnglishToSense> englishToSense
		{
			get
			{
				// Empty senses and senses missing headwords or parts of speech contribute nothing
				// to the index.
				if (isEmpty || headwords == null || pos == null)
					yield break;

				foreach (var headword in GetHeadwords())
					foreach (var p in pos)
					{
						yield return new MobileTranslation.EnglishToSense(headword, p);
						foreach (var inflection in GetWordInflections(EnglishDialect.AllDialects))
							yield return new MobileTranslation.EnglishToSense(inflection, p);
					}
			}
		}

		/// <summary>
		/// Repeats the englishToSense pairs, but only for key senses, so that lookups can be
		/// limited to them.
		/// </summary>
		[UsedImplicitly]
		// Used for indexing
		[Indexed(Indexed.ComparerType.CASE_INSENSITIVE, new[] {TextDbFile.FileType.INDEXED_PROPERTY, TextDbFile.FileType.DOCUMENT})]
		internal IEnumerable<MobileTranslation.EnglishToKeySense> englishToKeySense
		{
			get
			{
				if (!isKeySense)
					yield break;

				foreach (var p in englishToSense)
					yield return new MobileTranslation.EnglishToKeySense(p.translation, p.pos);
			}
		}
//------------------------------------------------------------
// CONSTRUCTOR
//------------------------------------------------------------

		public MobileSense(MobileSenseId id, ISet<Phrase> headwords, ISet<Pos> pos, Phrase definition,
		               IEnumerable<Phrase> wordInflectionsExceptBaseForm, bool isKeySense, ISet<Phrase> examples,
		               MobilePhonetic britishPhonetic, MobilePhonetic americanPhonetic,
		               bool hasImage, SubjectDomain[] subjectDomains,
		               Phrase[] synonyms)
		{
			this.id = id;
			this.headwords = headwords.ToArray();
			this.definition = (string)definition;
			this.pos = pos.ToArray();
			_wordInflectionsExceptBaseForm = wordInflectionsExceptBaseForm.Select(ph => ph.value).ToArray();
			this.isKeySense = isKeySense;
			// An empty example set is stored as null rather than an empty array, which the getters
			// handle.
			this.examples = examples.Any() ? examples.ToArray() : null;
			this.britishPhonetic = britishPhonetic;
			this.americanPhonetic = americanPhonetic;
			this.hasImage = hasImage;
			this.subjectDomains = subjectDomains;
			this.synonyms = synonyms;
		}

		
		/// <summary>
		/// Passes null subject domains to the main constructor and also sets the equal-sense ids,
		/// the partner and the American companion.
		/// </summary>
		public MobileSense(MobileSenseId id, ISet<Phrase> headwords, ISet<Pos> pos, Phrase definition,
		               IEnumerable<Phrase> wordInflectionsExceptBaseForm, bool isKeySense, ISet<Phrase> examples,
		               MobilePhonetic britishPhonetic, MobilePhonetic americanPhonetic,
		               bool hasImage,
		               Phrase[] synonyms,
					   MobileSenseId[] equalSenseIds,
		               DictionaryPartner dictionaryPartner,
		               MobileSense americanSense) : this(id, headwords, pos, definition, wordInflectionsExceptBaseForm, isKeySense, examples, britishPhonetic, americanPhonetic, hasImage, null, synonyms)
		{
			this.equalSenseIds = equalSenseIds;
			this.dictionaryPartner = dictionaryPartner;
			_americanSense = americanSense;
			// The supplied American sense receives this sense's id. When no American sense is
			// given, an empty placeholder is cached, so GetAmericanSense never queries the
			// database for this instance.
			if (americanSense != null)
				_americanSense.id = id;
			else
				_americanSense = new MobileSense();
		}

		/// <summary>
		/// Sets neither id nor parts of speech; each null argument leaves its field null.
		/// </summary>
		public MobileSense(ISet<Phrase> headwords, Phrase definition,
		               IEnumerable<Phrase> wordInflectionsExceptBaseForm, ISet<Phrase> examples)
		{
			if (headwords != null)
				this.headwords = headwords.ToArray();

			this.definition = (string)definition;
			if (wordInflectionsExceptBaseForm != null)
			_wordInflectionsExceptBaseForm = wordInflectionsExceptBaseForm.Select(ph => ph.value).ToArray();
			if (examples != null)
				this.examples = examples.Any() ? examples.ToArray() : null;
		}

		/// <summary>
		/// Only the constructor that takes equalSenseIds sets this; otherwise it stays null.
		/// </summary>
		public readonly MobileSenseId[] equalSenseIds;

//------------------------------------------------------------
// PUBLIC
//------------------------------------------------------------

		public static MobileSense ById(MobileSenseId mobileSenseId)
		{
			// Looks the document up in the database named for the id's dictionary, keyed by the
			// raw id. A missing document yields null, and a found one gets the id it was looked up
			// by.
			var sense = DocumentApi.GetDocument<MobileSense>(DatabaseName.Create(mobileSenseId.dictionary), mobileSenseId.rawSenseId, true);
			if (sense != null)
				sense.id = mobileSenseId;
			return sense;
		}

		public static IEnumerable<MobileSense> ByDictionaryOrigin(DictionaryName dictionaryOrigin)
		{
			foreach (var document in Query<MobileSense>.GetAll(DatabaseName.Create(dictionaryOrigin)))
			{
				// Item1 is the document key and Item2 the document; the id is rebuilt from the
				// queried dictionary and that key.
				document.Item2.id = new MobileSenseId(dictionaryOrigin, document.Item1);
				yield return document.Item2;
			}
		}

		public static IEnumerable<MobileSense> ByTranslation(MobileTranslation.TranslationsOrigins origins, Language language, TranslationString translation, [CanBeNull] Pos pos)
		{
			// Each resolved id is turned into a sense through its sense property, which runs ById,
			// so there is one database read per id and the result may contain nulls.
			var senseIds = MobileTranslation.SenseIdsByTranslation(origins, language, translation, pos);
			return senseIds.Select(s => s.sense);
		}

		public override string ToString() => id + " " + definition;

		public static IEnumerable<MobileSense> ReadAll()
		{
			// Reads every dictionary in turn, lazily, through the single-dictionary overload.
			return DictionaryName.GetAll().SelectMany(ReadAll);
		}

		public static IEnumerable<MobileSense> ReadAll(DictionaryName[] dictionary)
		{
			return dictionary.SelectMany(ReadAll);
		}

		public static IEnumerable<MobileSense> ReadAll(DictionaryName dictionary)
		{
			// Same id assignment as ByDictionaryOrigin, but reads through DocumentApi.ReadAll.
			return DocumentApi.ReadAll<MobileSense>(DatabaseName.Create(dictionary))
				.Select(t =>
				        {
					        var val = t.Item2;
					        val.id = new MobileSenseId(dictionary, t.Item1);
					        return val;
				        });
		}
	}

	public static class SubjectDomainExtensions
	{
		/// <summary>
		/// The labels are translated once, when the class is first initialized.
		/// </summary>
		public static readonly Dictionary<SubjectDomain, string> topicToUiStringMapping = new Dictionary<SubjectDomain, string>
		{
			{SubjectDomain.AGRICULTURE_FORESTRY_AND_FISHERIES, "Agriculture, Forestry and Fisheries".Translate()},
			{SubjectDomain.AGRI_FOODSTUFFS, "Agri-Foodstuffs".Translate()},
			{SubjectDomain.BUSINESS_AND_COMPETITION, "Business and Competition".Translate()},
			{SubjectDomain.ECONOMICS, "Economics".Translate()},
			{SubjectDomain.EDUCATION_AND_COMMUNICATIONS, "Education and Communications".Translate()},
			{SubjectDomain.EMPLOYMENT_AND_WORKING_CONDITIONS, "Employment and Working Conditions".Translate()},
			{SubjectDomain.ENERGY, "Energy".Translate()},
			{SubjectDomain.ENVIRONMENT, "Environment".Translate()},
			{SubjectDomain.EUROPEAN_UNION, "European Union".Translate()},
			{SubjectDomain.FINANCE, "Finance".Translate()},
			{SubjectDomain.GEOGRAPHY, "Geography".Translate()},
			{SubjectDomain.INDUSTRY, "Industry".Translate()},
			{SubjectDomain.INTERNATIONAL_ORGANISATIONS, "International Organisations".Translate()},
			{SubjectDomain.INTERNATIONAL_RELATIONS, "International Relations".Translate()},
			{SubjectDomain.LAW, "Law".Translate()},
			{SubjectDomain.POLITICS, "Politics".Translate()},
			{SubjectDomain.PRODUCTION_TECHNOLOGY_AND_RESEARCH, "Production, Technology and Research".Translate()},
			{SubjectDomain.SCIENCE, "Science".Translate()},
			{SubjectDomain.SOCIAL_QUESTIONS, "Social Questions".Translate()},
			{SubjectDomain.TRADE, "Trade".Translate()},
			{SubjectDomain.TRANSPORT, "Transport".Translate()}
		};

		public static string ToUiString(this SubjectDomain domain)
		{
			// A domain missing from the mapping fails the debug check and yields an empty string
			// rather than null.
			var str = topicToUiStringMapping.GetOrDefault(domain);
			return AlpDebug.Verify(str != null) ? str : "";
		}
	}
}
