/*
 * Runs dictionary searches for the mobile client and handles related lookups and text translation.
 * The asynchronous Search cancels the previous search and starts a worker thread. The worker
 * enumerates the synchronous Search, which calls SearchImpl, and puts each result into a
 * ResultBuffer. Meanwhile the caller's loop drains that buffer about every 50 ms and hands each
 * batch to the UI callback. One cancellation source per instance links these steps, and each new
 * search replaces it. The static helpers get languages, dictionary origins and the saved
 * translation language from UserProfile on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using SolvoVia.Nlp;
using static SolvoVia.TextDb;
using JetBrains.Annotations;
using MobileBackend.UserData;
using TranslationsOrigins = SolvoVia.Dictionary.MobileTranslation.TranslationsOrigins;

namespace MobileBackend.DictionaryApi {
    public class DictionaryApi : IDisposable {

        /// <summary>
        /// Token source of the most recent asynchronous search. Each new search replaces it, and
        /// CancelSearch sets it to null.
        /// </summary>
        [CanBeNull]
        CancellationTokenSource previousSearchCancellation;

        #region miscellaneous
        public static void Initialize() {
        }

        /// <summary>
        /// A null language set falls back to purchased languages only, and a null dictionary set
        /// falls back to the profile's available origins. The search receives
        /// SUGGESTIONS_RESULT_LIMIT, which is 5.
        /// </summary>
        internal IEnumerable<MultiplePosesTranslation> SearchImpl(string userInput, [CanBeNull] ISet<Language> languages, [CanBeNull] ISet<DictionaryName> dictionaries, CancellationToken cancel) {
            languages = languages ?? purchasedProfileDictionaryLanguages;
            dictionaries = dictionaries ?? profileDictionaryOrigins;

            Logger.Info("Searching for {0} in dictionaries {1} for languages {2}",
                userInput,
                string.Join(", ", dictionaries),
                string.Join(", ", languages));

            var origins = TranslationsOrigins.Create(dictionaries, languages, availableTranslationServiceLanguages);
            return MultiplePosesTranslation.Search(userInput, origins, SUGGESTIONS_RESULT_LIMIT, cancel);
        }
        #endregion

        #region SEARCH

        /// <summary>
        /// Longest time the UI loop waits before it drains the buffer again when the worker is
        /// still running.
        /// </summary>
        const int UI_REFRESH_INTERVAL_MILLISECONDS = 50;
        const int SUGGESTIONS_RESULT_LIMIT = 5;

        /// <summary>
        /// The translations are mapped to UiPattern lazily, so no searching happens until the
        /// caller enumerates the result.
        /// </summary>
        public IEnumerable<UiPattern> Search(string userInput, [CanBeNull] ISet<Language> languages, [CanBeNull] ISet<DictionaryName> dictionaries, CancellationToken cancel = default(CancellationToken)) {
            var searchResults = SearchImpl(userInput, languages, dictionaries, cancel).Select(UiPattern.FromTranslation);
            return AddExternalSearchPatterns(userInput, searchResults);
        }

        /// <summary>
        /// Yields every pattern unchanged and checks each one against the input with a
        /// case-insensitive ordinal comparison. Only after the last pattern does it add an
        /// external-translation pattern, and only if nothing matched exactly and both the freemium
        /// and branding flags allow it. For example, the input "Apple" with a result "apple" gets
        /// no extra pattern.
        /// </summary>
        IEnumerable<UiPattern> AddExternalSearchPatterns(string userInput, IEnumerable<UiPattern> uiPatterns) {
            bool exactMatch = false;
            foreach (var pattern in uiPatterns) {
                if (string.Compare(userInput, pattern.translation.value, StringComparison.OrdinalIgnoreCase) == 0) {
                    exactMatch = true;
                }
                yield return pattern;
            }
            if (!exactMatch && UserProfile.freemium.multilingualDictionary.IsAvailable() && UserProfile.publisherBranding.config.mobile.googleTranslateSearchEnabled) {
                yield return new UiPattern(userInput, true);
            }
        }

        public async Task Search(string userInput, Action<List<UiPattern>> itemHandler, HashSet<Language> languages = null) {
            previousSearchCancellation?.Cancel(); // cancel any previous search first
            // The new source is stored before work starts, so a later Search, CancelSearch or
            // Dispose can stop this search.
            var currentSearchCancellation = (previousSearchCancellation = new CancellationTokenSource()).Token;
            Logger.Info("Performing dictionary search for '" + userInput + "'");

            var results = new ResultBuffer<UiPattern>();

            // Perform potentially slow search on another thread
            var searchWorkerTask = Task.Factory.StartNew(() => {
                // The worker checks for cancellation between items, so one item that is slow to
                // produce still finishes before the loop stops.
                foreach (var translation in this.Search(userInput, languages, null, currentSearchCancellation)) {
                    if (currentSearchCancellation.IsCancellationRequested) {
                        Logger.Info("Dictionary search worker for '{0}': cancelled", userInput);
                        break;
                    }
                    results.Add(translation);
                }
                Logger.Info("Dictionary search worker for '{0}': complete", userInput);
            });

            // Respond to search requests by the UI
            int totalItemsSentToUi = 0;
            // Each round waits for the delay or for the worker, whichever finishes first. The loop
            // ends on cancellation, once 1000 items have been sent, or when the buffer is empty
            // and the worker is done.
            while (true) {
                var delay = Task.Delay(UI_REFRESH_INTERVAL_MILLISECONDS);
                var completedTask = await Task.WhenAny(delay, searchWorkerTask);
                if (currentSearchCancellation.IsCancellationRequested) {
                    Logger.Info("Dictionary UI result submission for '{0}': cancelled", userInput);
                    break;
                }
                // The returned list is the buffer's back list. The next GetResults call clears it
                // and reuses it, so itemHandler must finish with it before the next round.
                var translations = results.GetResults();
                if (translations.Any()) {
                    Logger.Info("Searching for '{0}': sending {1} items to the UI. {2} items displayed so far", userInput, translations.Count, totalItemsSentToUi);
                    itemHandler(translations);
                    totalItemsSentToUi += translations.Count;
                    // Checked after each batch, so the total can pass 1000. For example, batches
                    // of 400, 400 and 300 stop the loop at 1100.
                    if (totalItemsSentToUi >= 1000) {
                        break;
                    }
                } else {
                    // The buffer is drained once more because items can arrive between the first
                    // drain and the check on the worker. The final call to itemHandler may
                    // therefore get an empty list.
                    if (ReferenceEquals(completedTask, searchWorkerTask) || searchWorkerTask.IsCompleted) {
                        translations = results.GetResults();
                        totalItemsSentToUi += translations.Count;
                        Logger.Info("Dictionary UI result submission for '{0}': search complete. {1} items found", userInput, totalItemsSentToUi);
                        itemHandler(translations);
                        break;
                    }
                }
            }
            Logger.Info($"Dictionary search of {userInput} finished. {totalItemsSentToUi} items returned{(currentSearchCancellation.IsCancellationRequested ? ", and then search was cancelled" : "")}");
        }

        /// <summary>
        /// Setting the field to null means the next asynchronous Search has nothing to cancel
        /// first.
        /// </summary>
        public void CancelSearch() {
            previousSearchCancellation?.Cancel();
            previousSearchCancellation = null;
        }

        /// <summary>
        /// Double buffer shared by the worker, which calls Add, and the UI loop, which calls
        /// GetResults. Both lock the instance, so a swap never happens while an item is being
        /// added.
        /// </summary>
        class ResultBuffer<TResult> {
            List<TResult> currentBuffer = new List<TResult>();
            List<TResult> backBuffer = new List<TResult>();

            public void Add(TResult pattern) {
                lock (this) {
                    currentBuffer.Add(pattern);
                }
            }

            // returns the finished results and swaps the buffers, clearing the new result buffer
            public List<TResult> GetResults() {
                // For example, after Add(a) and Add(b), this returns the list [a, b] and the other
                // list becomes current. The next call returns that other list and clears [a, b] so
                // it can be reused.
                lock (this) {
                    var temp = backBuffer;
                    backBuffer = currentBuffer;
                    currentBuffer = temp;
                    currentBuffer.Clear();
                    return backBuffer;
                }
            }
        }
        #endregion

        #region google

        /// <summary>
        /// Languages left out of external translation, including NULL.
        /// GetDefaultTranslationLanguage maps some of them to substitute languages.
        /// </summary>
        static readonly Language[] googleTranslateExceptions = new Language[] { Language.NULL, Language.NORWEGIAN, Language.CROATIAN, Language.NORWEGIAN_BOKMAL, Language.NORWEGIAN_NYNORSK, Language.SERBIAN_LATIN };

        public static Language[] GetGoogleTranslateAvailableLanguages() {
            return EnumExt.GetValues<Language>().Except(googleTranslateExceptions).ToArray();
        }

        /// <summary>
        /// If the input language is known and is not English, the target is forced to English. For
        /// example, a French input goes to English whatever target was passed. Otherwise a NULL
        /// target is replaced by the saved default, and an explicit target is saved as the new
        /// default.
        /// </summary>
        public static async Task<TextTranslationResult> TranslateText(string userInput, Language userInputLanguage = Language.NULL, Language targetLanguage = Language.NULL) {

            if (userInputLanguage != Language.ENGLISH && userInputLanguage != Language.NULL) {
                targetLanguage = Language.ENGLISH;
            } else {
                if (targetLanguage == Language.NULL) {
                    targetLanguage = GetDefaultTranslationLanguage();
                } else {
                    SetDefaultTranslationLanguage(targetLanguage);
                }
            }
            return await IDictionaryService.instance.TranslateText(userInput, userInputLanguage, targetLanguage).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns NULL for a missing translation or an English one. Otherwise it returns the first
        /// profile dictionary language that is not English, not the language just used and not an
        /// excluded language.
        /// </summary>
        public static Language GetSecondTranslationLanguage(TextTranslationResult translation) {
            if (translation == null || translation.translationLanguage == Language.ENGLISH) {
                return Language.NULL;
            }
            var availableLanguages = UserProfile.Retrieve().dictionaryLanguages.Except(new[] { Language.ENGLISH }).Except(new[] { translation.translationLanguage }).Except(googleTranslateExceptions).ToList();
            if (availableLanguages.Any()) {
                return availableLanguages.First();
            }
            return Language.NULL;
        }

        /// <summary>
        /// A saved selection takes priority. Otherwise it uses the native language, and a native
        /// language of Norwegian or NULL is replaced by the first dictionary language other than
        /// English or Norwegian, if there is one. Excluded languages are then mapped: Croatian goes
        /// to Czech, Bokmål and Nynorsk go to Danish, and any other excluded language goes to
        /// English.
        /// </summary>
        static Language GetDefaultTranslationLanguage() {
            var userData = UserProfile.Retrieve();
            if (userData.selectedGoogleTranslateLanguage != Language.NULL) {
                return userData.selectedGoogleTranslateLanguage;
            }

            var language = userData.registrationData.nativeLanguage;
            if (language == Language.NORWEGIAN || language == Language.NULL) {
                var availableLanguages = userData.dictionaryLanguages.Except(new[] { Language.ENGLISH }).Except(new[] { Language.NORWEGIAN }).ToList();
                if (availableLanguages.Any()) {
                    language = availableLanguages.First();
                }
            }

            // check exceptions which are not available for google translation service   
            if (!googleTranslateExceptions.Contains(language)) {
                return language;
            }
            switch (language) {
                case Language.CROATIAN:
                    return Language.CZECH;
                case Language.NORWEGIAN_BOKMAL:
                case Language.NORWEGIAN_NYNORSK:
                    return Language.DANISH;
                default:
                    return Language.ENGLISH;
            }
        }

        static void SetDefaultTranslationLanguage(Language language) {
            // English is never saved, so choosing English keeps the previously saved language as
            // the default.
            if (language != Language.ENGLISH) {
                UserProfile.Retrieve().selectedGoogleTranslateLanguage = language;
            }
        }
        #endregion

        #region Translations service

        public static async Task<string> GetTranslationServiceLogo(TranslationsServiceName serviceName, ImageResolution resolution) {
            // The cache key is built from the service name only, so the resolution does not appear
            // in it.
            return await Platform.resources.GetCachedFile("media|" + serviceName, () => IDictionaryService.instance.GetTranslationServiceLogo(serviceName, resolution)).ConfigureAwait(false);
        }
        #endregion

        #region non api / internal

        /// <summary>
        /// Each of these properties queries UserProfile again on every access instead of keeping a
        /// value.
        /// </summary>
        static HashSet<DictionaryName> profileDictionaryOrigins => UserProfile.GetAvailableDictionaryOrigins();

        static HashSet<Language> profileDictionaryLanguages => UserProfile.GetUserLanguages(UserProfile.LanguageType.INCLUDE_EXPIRED).ToHashSet();

        static HashSet<Language> purchasedProfileDictionaryLanguages => UserProfile.GetUserLanguages(UserProfile.LanguageType.ONLY_PURCHASED).ToHashSet();

        static Dictionary<TranslationsServiceName, Language[]> availableTranslationServiceLanguages => UserProfile.GetAvailableTranslationServiceLanguages();

        static List<ServiceTranslation> GetTranslations(TranslationsOrigins origin, IEnumerable<MobileSenseId> senseIds) {
            // Flattens the translations of every sense id into the user's native language.
            return senseIds.SelectMany(senseId => MobileTranslation.BySenseId(origin, UserProfile.Retrieve().registrationData.nativeLanguage, senseId)).ToList();
        }

        /// <summary>
        /// Looks up the senses behind an English word. If there are none and the phrase is a single
        /// word, it tries each lemma instead. The result has duplicates removed and is sorted by
        /// string value.
        /// </summary>
        public static IEnumerable<TranslationString> GetWordTranslations(Phrase word) {
            var origin = TranslationsOrigins.Create(profileDictionaryOrigins, profileDictionaryLanguages, availableTranslationServiceLanguages);
            var senseIds = MobileTranslation.SenseIdsByTranslation(origin, Language.ENGLISH, word).ToList();
            var translations = GetTranslations(origin, senseIds);
            if (translations.None() && word.isSingleWord) {
                foreach (var lemma in MobileWordForm.Lemmatize(word.ToWord())) {
                    translations.AddRange(GetTranslations(origin, MobileTranslation.SenseIdsByTranslation(origin, Language.ENGLISH, lemma.value)));
                }
            }
            return translations.Select(ts => ts.translationString).Distinct().OrderBy((s) => s.value);
        }

        public static IEnumerable<string> GetSpotlightPatternsForIos() {
            // Searches the Essential dictionary's English-to-sense index with a single empty
            // pattern and keeps the part of each key before its first '|'.
            return DocumentApi.SearchExt(DatabaseName.Create(DictionaryName.Essential), typeof(MobileSense), typeof(MobileTranslation.EnglishToSense), new string[] { "" }, true)
                .Select((n) => n.Item1.Split('|')[0])
                .Distinct();
        }

        public static IEnumerable<SubjectDomain> GetTopics() {
            // Topics are offered only when the profile includes the IATE dictionary origin. In
            // that case every SubjectDomain value is returned.
            if (!profileDictionaryOrigins.Contains(DictionaryName.Iate)) {
                return Enumerable.Empty<SubjectDomain>();
            }

            return EnumExt.GetValues<SubjectDomain>();
        }

        /// <summary>
        /// Records the word first and then sends the requested words. The result is the outcome of
        /// the send.
        /// </summary>
        public static async Task<bool> RequestWord(string word) {
            await Dictionary.DictionaryRequestedWord.Request(word).ConfigureAwait(false);
            return await Dictionary.DictionaryServiceClient.SendRequestedWordsToServer().ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Pairs a word with its start offset in the text. The pair ("", -1) means no word was
        /// found.
        /// </summary>
        public class WordPosition {
            public readonly int startIndex;
            public readonly string word;

            public WordPosition(string word, int startIndex) {
                this.word = word;
                this.startIndex = startIndex;
            }
        }

        /**
         * @brief Return the word nearest to the specified character; if there's a choice, return the word to the right
         */
        public static WordPosition GetNearestWord(string text, int indexOfChar) {
            // An index outside the text, which includes any index into an empty string, gives the
            // no-word result.
            if (indexOfChar < 0 || indexOfChar > text.Length - 1) {
                return new WordPosition("", -1);
            }
            var words = Word.GetSentenceWords(text, false, skipEmptyWords: true);
            int iWord = 0;
            int nWordPos = 0;

            foreach (SentenceWord sentenceWord in words) {
                // The running offset covers each word's text plus its separator. A word whose text
                // is empty is never chosen, but its length still counts.
                if (indexOfChar < nWordPos + sentenceWord.text.Length + sentenceWord.separator.Length && !sentenceWord.text.IsNullOrEmpty()) {
                    // The first half of the separator, rounded up, belongs to the word on its
                    // left. For "cat  dog" with a two-space separator, index 3 gives "cat", while
                    // index 4 fails the test 4 < 3 + 1 and gives "dog" at offset 5.
                    if (indexOfChar < nWordPos + sentenceWord.text.Length + (sentenceWord.separator.Length + 1) / 2 || iWord == words.Length - 1) {
                        return new WordPosition(sentenceWord.text, nWordPos);
                    } else {
                        nWordPos += sentenceWord.text.Length + sentenceWord.separator.Length;
                        return new WordPosition(words[iWord + 1].text, nWordPos);
                    }
                }
                nWordPos += sentenceWord.text.Length + sentenceWord.separator.Length;
                iWord++;
            }
            return new WordPosition("", -1);
        }

        [CanBeNull]
        public static UiPattern CreateUiPattern(string text, Language language) {
            // Returns null for a language that is neither English nor one of the profile's
            // dictionary languages.
            if (language == Language.ENGLISH || UserProfile.Retrieve().dictionaryLanguages.Contains(language)) {
                return new UiPattern(language, text);
            }
            return null;
        }

        /// <summary>
        /// Disposing stops any search that is still running for this instance.
        /// </summary>
        public void Dispose() {
            this.CancelSearch();
        }
    }
}
