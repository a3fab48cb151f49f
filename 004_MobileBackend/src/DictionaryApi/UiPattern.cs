/*
 * Builds the user-facing view of one translation in one language with a set of parts of speech,
 * and groups, orders and queries the dictionary senses behind it. The learningItemIds property
 * resolves the translation, language and poses into learning item ids once and caches them;
 * uiSenses wraps those ids as UiSense objects, and uiAvailableSenses keeps only senses from
 * dictionaries currently available to the user. GetUiSensesGroup takes those senses and splits
 * them into professional-topic, part-of-speech and per-dictionary groups for display. Progress,
 * definitions, translations and audio are all answered through the same cached ids, and most
 * methods read the current UserProfile on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using static SolvoVia.Dictionaries;
using static SolvoVia.Dictionaries.Oxford;
using SolvoVia.Dictionary;
using SolvoVia.Nlp;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.Common;
using MobileBackend.UserData;

namespace MobileBackend.DictionaryApi
{
    /// <summary>
    /// Equality compares translation, language, the pose set and the external flag, while ordering
    /// uses only translation text and paperPos, so equal patterns compare as zero but some unequal
    /// ones can too.
    /// </summary>
    public class UiPattern : IEquatable<UiPattern>, IComparable<UiPattern>
    {
        /// <summary>
        /// Cache for GetWikipediaUrl; null means not looked up yet, while an empty result is kept
        /// as a WikipediaUrl with isEmpty set.
        /// </summary>
        private WikipediaUrl wikipediaUrl;
        public readonly Language language;
        public readonly TranslationString translation;
        public readonly bool externalDictionary; //if just an external dictionary url

        /// <summary>
        /// Performs the lookup only on the first call and reuses the cached result afterwards.
        /// Returns null rather than an empty string when no article was found.
        /// </summary>
        public string GetWikipediaUrl()
        {
            if (wikipediaUrl == null)
            {
                wikipediaUrl = WikipediaUrl.Get(translation, language);
            }

            return wikipediaUrl.isEmpty ? null : wikipediaUrl.value;
        }

        /// <summary>
        /// Sorts the available senses, then builds groups in this order: IATE senses matching a
        /// chosen topic, one group per part-of-speech UI string for non-IATE senses, per-dictionary
        /// groups for senses whose part-of-speech string is empty, and finally IATE senses outside
        /// the chosen topics.
        /// </summary>
        public List<UiSensesGroup> GetUiSensesGroup()
        {
            var profile = UserProfile.Retrieve();
            // Sorting and filtering use the profile's dictionary languages and the publisher's
            // origin and sense priorities, so the order inside each group below follows this list.
            var uiSenses = ComparableMobileSense.FilterAndSortSenses(uiAvailableSenses, profile.dictionaryLanguages.ToArray(),
                UserProfile.publisherBranding.config.mobile.dictionaryOriginsPriority,
                UserProfile.publisherBranding.config.mobile.dictionarySensesSortingPriority).ToList();

            Func<UiPattern.UiSense, bool> isIateSense = s => s.senseId.dictionary == DictionaryName.Iate;

            // A sense matches when at least one of its subject domains is among the topics chosen
            // in the profile.
            Func<UiPattern.UiSense, bool> isSelectedTopic = s =>
                s.sense.subjectDomains.Intersect(profile.dictionaryTopics).Any();

            var otherGroups = new List<UiSensesGroup>();

            // These senses form the very first group; only the company dictionary group inserted
            // further down can come before it.
            var iateSenses_selectedTopics = uiSenses.Where(s => isIateSense(s) && isSelectedTopic(s)).ToList();

            if (iateSenses_selectedTopics.Any())
            {
                otherGroups.Add(new UiSensesGroup(Localization.Translate(""), Localization.Translate("Professional Dictionary"),
                    iateSenses_selectedTopics, UiSensesGroup.GroupType.DICTIONARY));
            }

            var posSenses = new List<Tuple<string, List<UiSense>>>();

            // Grouping is keyed on the UI string, not on the Pos value, so two Pos values that map
            // to the same string share one group. A sense with several poses is added to each of
            // their groups.
            foreach (var uiSense in uiSenses.Where(s => !isIateSense(s)))
            {
                foreach (var pos in uiSense.sense.pos)
                {
                    // Linear search on the title; with at most a handful of parts of speech per
                    // word this stays small.
                    var tuple = posSenses.FirstOrDefault(m => m.Item1 == pos.ToUiString());
                    if (tuple == null)
                    {
                        posSenses.Add(new Tuple<string, List<UiSense>>(pos.ToUiString(), new List<UiSense> {uiSense}));
                    }
                    else
                    {
                        tuple.Item2.Add(uiSense);
                    }
                }
            }

            var posSensesGroups = posSenses.Select(t => new UiSensesGroup(t.Item1, t.Item1, t.Item2, UiSensesGroup.GroupType.POS)).ToList();

            // When sortPosByNumberOfSenses is set, no sort happens here and groups stay in the
            // order their first sense appeared in the sorted list. Otherwise groups are ranked by
            // the index of their title in posesOrder, with 100 passed to IndexOf.
            if (!profile.registrationData.publisherBranding.config.mobile.sortPosByNumberOfSenses)
            {
                posSensesGroups = posSensesGroups
                    .OrderBy(g => posesOrder.IndexOf(g.title, 100))
                    .ToList(); //sort pos by priority
            }
            

            // Senses whose part of speech gives an empty UI string land in a group with an empty
            // title; that group is not shown itself but is split by dictionary below.
            var allOtherGroup = posSensesGroups.FirstOrDefault(g => g.title.IsNullOrEmpty());
            // If no such group exists, allOtherGroup is null and Except removes nothing.
            otherGroups.AddRange(posSensesGroups.Except(new[] {allOtherGroup}));

            if (allOtherGroup != null)
            {
                foreach (IGrouping<DictionaryName, UiSense> group in allOtherGroup.uiSenses.GroupBy(s => s.senseId.dictionary)
                )
                {
                    // The dictionary's single unlockable item supplies the group's titles; without
                    // one, or with an empty title, the group below is added with empty link name
                    // and title.
                    PublisherBrandingConfiguration.Freemium.Unlockable freemiumLanguage =
                        group.Key.GetSingleUnlockable();

                    if (freemiumLanguage != null && !freemiumLanguage.shortTitle.IsNullOrEmpty() &&
                        !freemiumLanguage.title.IsNullOrEmpty())
                    {
                        var mainDictionaryGroup = new UiSensesGroup(
                            freemiumLanguage.shortTitle,
                            freemiumLanguage.title,
                            group.ToList(),
                            UiSensesGroup.GroupType.DICTIONARY);

                        // Insert at 0 places the user's company dictionary ahead of every group
                        // built so far, including the IATE selected-topic group.
                        if (profile.company != null && profile.company.GetDictionary() == group.Key)
                        {
                            //put the classroom dictionary in the front
                            otherGroups.Insert(0, mainDictionaryGroup);
                        }
                        else
                        {
                            otherGroups.Add(mainDictionaryGroup);
                        }
                    }
                    else
                    {
                        otherGroups.Add(new UiSensesGroup("", "", group.ToList(), UiSensesGroup.GroupType.DICTIONARY));
                    }
                }
            }

            //Add all generic professional senses at the end
            var iateSenses_notselectedTopics = uiSenses.Where(s => isIateSense(s) && !isSelectedTopic(s)).ToList();

            if (iateSenses_notselectedTopics.Any())
            {
                otherGroups.Add(new UiSensesGroup(Localization.Translate("prof dict"),
                    Localization.Translate("Professional Dictionary"),
                    iateSenses_notselectedTopics, UiSensesGroup.GroupType.DICTIONARY));
            }

            return otherGroups;
        }

        /// <summary>
        /// Poses are compared as sets, so the order in which they were added makes no difference.
        /// </summary>
        public bool Equals(UiPattern other)
        {
            return translation == other.translation && language == other.language &&
                   poses.SetEquals(other.poses) && externalDictionary == other.externalDictionary;
        }

        /// <summary>
        /// Example: translations that differ only in letter case compare as equal text, so the
        /// result comes from comparing their paperPos strings.
        /// </summary>
        public int CompareTo(UiPattern other)
        {
            int result = string.Compare(translation.value, other.translation.value, StringComparison.OrdinalIgnoreCase);
            if (result != 0)
            {
                return result;
            }

            return paperPos.CompareTo(other.paperPos);
        }

        /// <summary>
        /// Exact type match is required, so an instance of a subclass never equals a UiPattern.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UiPattern) obj);
        }

        /// <summary>
        /// Goes through object.Equals, which handles null on either side before calling the
        /// overridden Equals.
        /// </summary>
        public static bool operator ==(UiPattern left, UiPattern right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UiPattern left, UiPattern right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Converts poses to UI strings, drops empty ones, orders them by posesOrder and removes
        /// duplicates before joining with ", ". Example: poses whose strings are the adjective and
        /// noun entries give the noun first, since noun precedes adjective in posesOrder.
        /// </summary>
        public string paperPos
        {
            get
            {
                return string.Join(", ", poses
                    .Select(p => p.ToUiString())
                    .Where(s => !s.IsNullOrEmpty())
                    .OrderBy(p => posesOrder.IndexOf(p, 100))
                    .Distinct());
            }
        }

        /// <summary>
        /// Unlike paperPos, keeps empty strings and duplicates and has no defined order, because it
        /// reads straight from the HashSet.
        /// </summary>
        public string[] PosList => poses.Select(p => p.ToUiString()).ToArray();

        /// <summary>
        /// A set, so CombinePoses and the constructors never store the same Pos twice.
        /// </summary>
        private readonly HashSet<Pos> poses = new HashSet<Pos>();

        //Needed for deserialization
        [UsedImplicitly]
        private UiPattern()
        {
        }
        
        /// <summary>
        /// Display order of parts of speech, stored as UI strings so it can be matched against
        /// group titles and paperPos entries.
        /// </summary>
        private static readonly string[] posesOrder = new Pos[]
        {
            Pos.NOUN_NON_INFLECTED,
            Pos.NOUN_PLURAL,
            Pos.VERB_NON_INFLECTED,
            Pos.ADJECTIVE,
            Pos.ADVERB,
            Pos.PRONOUN,
            Pos.PREPOSITION,
            Pos.CONJUNCTION,
            Pos.NUMBER,
            Pos.ABBREVIATION,
            Pos.ARTICLE,
            Pos.DETERMINER,
            Pos.EXCLAMATION,
            Pos.ORDINAL_NUMBER,
            Pos.COMBINING_FORM,
            Pos.INFINITIVE_MARKER,
            Pos.PREFIX,
            Pos.SHORT_FORM,
            Pos.SUFFIX,
            Pos.SYMBOL,
        }.Select(p => p.ToUiString()).ToArray();

        /// <summary>
        /// A titled list of senses; linkName is a shorter label and type tells whether the group
        /// came from a part of speech or from a dictionary.
        /// </summary>
        public class UiSensesGroup
        {
            public enum GroupType
            {
                POS,
                DICTIONARY
            }

            public readonly GroupType type;
            public readonly string linkName;
            public readonly string title;
            public readonly List<UiSense> uiSenses;

            public UiSensesGroup(string linkName, string title, List<UiSense> uiSenses, GroupType type)
            {
                this.linkName = linkName;
                this.title = title;
                this.uiSenses = uiSenses;
                this.type = type;
            }
        }

        /// <summary>
        /// Wraps one sense id and delegates content lookups to the MobileSense resolved from it.
        /// </summary>
        public class UiSense : ComparableMobileSense
        {
            public readonly MobileSenseId senseId;
            /// <summary>
            /// Resolved again on every access rather than stored.
            /// </summary>
            public MobileSense sense => MobileSense.ById(senseId);
            public readonly LearningItemId learningItemId;

            public UiSense(MobileSenseId senseId)
            {
                this.senseId = senseId;
                learningItemId = senseId.ToLearningItemId();
            }

            public Task<UiProgressStatus> GetUiProgressStatus()
            {
                return LearningItemProgress.GetUiProgressStatus(learningItemId);
            }

            /// <summary>
            /// The result is true whenever the sense has headword audio in either dialect; the
            /// profile's audio language only decides which check is met first.
            /// </summary>
            public bool HasAudio()
            {
                AudioGeoInfo profileLanguage = UserProfile.Retrieve().audioProfileLanguage;

                if (profileLanguage == AudioGeoInfo.BritishEnglish && sense.hasBritishHeadwordAudio) return true;
                if (profileLanguage == AudioGeoInfo.NorthAmericanEnglish && sense.hasNorthAmericanHeadwordAudio) return true;

                return sense.hasBritishHeadwordAudio || sense.hasNorthAmericanHeadwordAudio;
            }

            /// <summary>
            /// Example: a British request from a profile with North American audio and the American
            /// dictionary disabled still returns the American phonetic.
            /// </summary>
            internal MobilePhonetic GetMobilePhonetic(EnglishDialect dialect)
            {
                if (dialect == EnglishDialect.American)
                {
                    return sense.americanPhonetic;
                }

                UserProfile profile = UserProfile.Retrieve();
                if (!profile.registrationData.publisherBranding.config.mobile.enableAmericanDictionary &&
                    profile.audioProfileLanguage == AudioGeoInfo.NorthAmericanEnglish)
                {
                    return sense.americanPhonetic;
                }

                return sense.britishPhonetic;
            }

            /// <summary>
            /// Dialect must be a single dialect. When no phonetic exists the method returns a null
            /// Task, not a completed task holding null.
            /// </summary>
            public Task<string> GetAudioFile(EnglishDialect dialect)
            {
                AlpDebug.Verify(dialect != EnglishDialect.AllDialects);

                MobilePhonetic phonetic = GetMobilePhonetic(dialect);
                if (phonetic != null)
                {
                    return MobileResourceDownload.LoadAudio(phonetic.audioFileId);
                }
                return null;
            }

            #region implemented abstract members of ComparableMobileSense

            public override MobileSenseId GetId()
            {
                return senseId;
            }

            /// <summary>
            /// Builds origins from this sense's own dictionary and the profile's languages, then
            /// keeps only the translation strings from each service translation.
            /// </summary>
            public override Dictionary<Language, List<TranslationString>> GetTranslations()
            {
                MobileTranslation.TranslationsOrigins translationsOrigins =
                    MobileTranslation.TranslationsOrigins.Create(
                        new[] {sense.dictionary},
                        UserProfile.Retrieve().dictionaryLanguages.ToArray(),
                        UserProfile.GetAvailableTranslationServiceLanguages());

                var translations = new Dictionary<Language, List<TranslationString>>();
                foreach (KeyValuePair<Language, List<ServiceTranslation>> translation in sense.GetTranslations(
                    translationsOrigins, UserProfile.Retrieve().dictionaryLanguages.ToArray()))
                {
                    translations.Add(translation.Key,
                        translation.Value.Select(t => t.translationString).ToList());
                }

                return translations;
            }

            public override string GetDefinition()
            {
                return sense.GetDefinition(UserProfile.Retrieve().GetEnglishDialect());
            }

            public override bool HasImage()
            {
                return sense.hasImage;
            }

            /// <summary>
            /// Senses are always reported as not practiced here; progress is read through
            /// GetUiProgressStatus instead.
            /// </summary>
            public override bool IsPracticed()
            {
                return false;
            }

            public override string[] GetPosses()
            {
                return sense.pos.Select(p => p.ToUiString()).ToArray();
            }

            #endregion
        }

        public UiPattern(Language language, TranslationString translation)
        {
            this.language = language;
            this.translation = translation;
        }

        /// <summary>
        /// Ids are not looked up here; learningItemIds resolves them on first access.
        /// </summary>
        public UiPattern(Language language, TranslationString translation, Pos pos)
        {
            this.language = language;
            this.translation = translation;
            this.poses.Add(pos);
        }

        public UiPattern(Language language, TranslationString translation, IEnumerable<Pos> poses)
        {
            this.language = language;
            this.translation = translation;
            this.poses.AddRange(poses);
        }

        /// <summary>
        /// Pre-fills the id cache, so learningItemIds skips the translation lookup for this
        /// instance.
        /// </summary>
        public UiPattern(Language language, TranslationString translation, Pos pos, IEnumerable<LearningItemId>
            learningItemIds_)
            : this(language, translation, pos)
        {
            _learningItemIds = learningItemIds_.ToHashSet();
        }

        /// <summary>
        /// Uses Language.NULL and has no poses, so learningItemIds falls into the pos-less lookup.
        /// </summary>
        public UiPattern(TranslationString translation, bool externalDictionary)
        {
            this.language = Language.NULL;
            this.externalDictionary = externalDictionary;
            this.translation = translation;
        }

        public static UiPattern FromTranslation(MultiplePosesTranslation translation)
        {
            return new UiPattern(translation.language, translation.translation, translation.poses);
        }

        /// <summary>
        /// Adds the other pattern's poses without clearing cached ids, so ResetLearningItemIds is
        /// needed for the lookup to include them.
        /// </summary>
        public void CombinePoses(UiPattern other)
        {
            poses.AddRange(other.poses);
        }

        /// <summary>
        /// Only English patterns can report audio; a sense counts only if one of its headwords in
        /// any dialect equals the translation text exactly.
        /// </summary>
        public bool HasAudioFile()
        {
            if (isEnglish)
            {
                return uiAvailableSenses.Where(n => n.sense.GetHeadwords(EnglishDialect.AllDialects).Select(w => w.value)
                    .Contains(translation.value)).Any(n => n.HasAudio());
            }

            return false;
        }

        /// <summary>
        /// Uses the same headword match as HasAudioFile and takes the first matching sense with
        /// audio; First throws when none has any.
        /// </summary>
        public Task<string> GetAudioFile(EnglishDialect dialect)
        {
            return uiAvailableSenses
                .Where(n => n.sense.GetHeadwords(EnglishDialect.AllDialects).Select(w => w.value).Contains(translation.value))
                .First(s => s.HasAudio()).GetAudioFile(dialect);
        }

        /// <summary>
        /// IN_LEARNING wins at once, IN_REVIEW comes next, and NOT_IN_PRACTICE is returned when no
        /// id is in either state, including when there are no ids. Example: statuses review, none,
        /// learning give IN_LEARNING, stopping at the third.
        /// </summary>
        public async Task<UiProgressStatus> GetUiProgressStatus()
        {
            bool inReview = false;

            foreach (LearningItemId learningItemId in learningItemIds)
            {
                UiProgressStatus status = await LearningItemProgress.GetUiProgressStatus(learningItemId).ConfigureAwait(false);

                if (status == UiProgressStatus.IN_LEARNING)
                {
                    return status; //no need to continue to count everything once at least on of them is in learning
                }

                if (status == UiProgressStatus.IN_REVIEW)
                {
                    inReview = true;
                }
            }

            if (inReview)
            {
                return UiProgressStatus.IN_REVIEW;
            }

            return UiProgressStatus.NOT_IN_PRACTICE;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", translation, string.Join(",", poses));
        }

        /// <summary>
        /// Takes every active due progress, turns its ids into patterns and orders them by the
        /// sorting chosen in the profile.
        /// </summary>
        public static async Task<List<UiPattern>> GetAllDueUiPatterns()
        {
            LearningItemSorting sorting = UserProfile.Retrieve().learningItemSorting;
            var ids = (await LearningItemProgress.GetAllActiveDueItemProgresses().ConfigureAwait(false))
                .Select(p => p.learningItemId);
            return (await PersonalDictionary.SortLearningItems(ids.ToUiPatterns(), sorting).ConfigureAwait(false)).ToList();
        }

        /// <summary>
        /// English is removed from the target languages. Results from all ids are merged per
        /// language into sets, so a translation returned for several senses is kept once by
        /// ServiceTranslation's equality.
        /// </summary>
        public Dictionary<Language, HashSet<ServiceTranslation>> GetTranslations()
        {
            Dictionary<Language, HashSet<ServiceTranslation>> translations =
                new Dictionary<Language, HashSet<ServiceTranslation>>();

            Language[] dictionaryLanguages = UserProfile.Retrieve()
                .dictionaryLanguages.Except(new[] {Language.ENGLISH})
                .ToArray();

            Dictionary<TranslationsServiceName, Language[]> availableTranslationLanguages =
                UserProfile.GetAvailableTranslationServiceLanguages();

            foreach (LearningItemId learningItemId in learningItemIds)
            {
                // Each id gets origins limited to its own sense's dictionary.
                MobileTranslation.TranslationsOrigins translationsOrigins =
                    MobileTranslation.TranslationsOrigins.Create(new[] {learningItemId.sense.dictionary},
                        availableTranslationLanguages);

                foreach (
                    KeyValuePair<Language, List<ServiceTranslation>> translation in learningItemId.sense.GetTranslations(
                        translationsOrigins, dictionaryLanguages))
                {
                    if (!translations.ContainsKey(translation.Key))
                    {
                        translations.Add(translation.Key, new HashSet<ServiceTranslation>());
                    }
                    translations[translation.Key].AddRange(translation.Value);
                }
            }

            return translations;
        }

        /// <summary>
        /// Returns the first non-empty definition in the set's enumeration order, and an empty
        /// string when none is found. The null-conditional call skips ids whose sense does not
        /// resolve.
        /// </summary>
        public string GetDefinition()
        {
            UserProfile profile = UserProfile.Retrieve();
            foreach (LearningItemId learningItemId in learningItemIds)
            {
                string definition = learningItemId.sense?.GetDefinition(profile.GetEnglishDialect());
                if (!definition.IsNullOrEmpty())
                {
                    return definition;
                }
            }

            return "";
        }

        /// <summary>
        /// True when any available sense is marked as a key sense; senses from unavailable
        /// dictionaries are ignored.
        /// </summary>
        public bool isKeyword => uiAvailableSenses.Any(s => s.sense.isKeySense);

        /// <summary>
        /// True when at least one id appears in subject content for the current publisher branding
        /// and cultural region.
        /// </summary>
        public bool isInCoursebook
        {
            get
            {
                return learningItemIds.Any(lid => SubjectContent
                    .ByLearningItemId(UserProfile.publisherBranding, UserProfile.culturalRegion, lid).Any());
            }
        }

        public bool isEnglish => language == Language.ENGLISH;

        /// <summary>
        /// Cache for learningItemIds; null means not resolved yet.
        /// </summary>
        private HashSet<LearningItemId> _learningItemIds;

        public HashSet<LearningItemId> learningItemIds
        {
            get
            {
                if (_learningItemIds == null)
                {
                    // Lookup uses every enabled dictionary origin and user languages including
                    // expired ones, so ids can exist for dictionaries later filtered out by
                    // uiAvailableSenses.
                    var enabledDictionaries = UserProfile.publisherBranding.GetEnabledDictionaryOrigins();

                    var availableTranslation =
                        MobileTranslation.TranslationsOrigins.Create(enabledDictionaries,
                            UserProfile.GetUserLanguages(UserProfile.LanguageType.INCLUDE_EXPIRED),
                            UserProfile.GetAvailableTranslationServiceLanguages());

                    var newLearningItemIds = new HashSet<LearningItemId>();

                    // Without poses the lookup ignores part of speech; with poses one lookup runs
                    // per pose and the results are merged into one set.
                    if (poses.Count == 0)
                    {
                        //This happens when we are retrieving words that have not been looked up before
                        newLearningItemIds.AddRange(
                            MobileTranslation.SenseIdsByTranslation(availableTranslation, language, translation)
                                .Select(s => s.ToLearningItemId()));
                    }

                    foreach (var pos in poses)
                    {
                        newLearningItemIds.AddRange(
                            MobileTranslation.SenseIdsByTranslation(availableTranslation, language, translation, pos)
                                .Select(s => s.ToLearningItemId()));
                    }

                    _learningItemIds = newLearningItemIds;
                }

                return _learningItemIds;
            }
        }

        /// <summary>
        /// Only the id cache is cleared; uiSenses keeps any list it already built.
        /// </summary>
        public void ResetLearningItemIds()
        {
            _learningItemIds = null;
        }

        /// <summary>
        /// Built once from learningItemIds on first access to uiSenses and reused afterwards.
        /// </summary>
        [Transient]
        private List<UiSense> _uiSenses;

        public List<UiSense> uiSenses => _uiSenses ?? (_uiSenses = learningItemIds.Select(i => new UiSense(i.senseId)).ToList());

        /// <summary>
        /// Recomputed on every access, so a change in the user's available dictionaries shows up
        /// without resetting any cache.
        /// </summary>
        public List<UiSense> uiAvailableSenses
        {
            get
            {
                var availbleDictionaries = UserProfile.GetAvailableDictionaryOrigins();
                return uiSenses.Where(n => availbleDictionaries.Contains(n.senseId.dictionary)).ToList();
            }
        }

        /// <summary>
        /// True for both IN_LEARNING and IN_REVIEW.
        /// </summary>
        public async Task<bool> IsInPractice()
        {
            UiProgressStatus status = await GetUiProgressStatus().ConfigureAwait(false);
            return status != UiProgressStatus.NOT_IN_PRACTICE;
        }
    }
}
