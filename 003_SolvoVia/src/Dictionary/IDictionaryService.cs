/*
 * Declares the asynchronous calls the app makes to the dictionary service: sending search input
 * and requested words, translating free text, and fetching logos as streams. All of these are
 * reached through a per-thread static accessor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using SolvoVia.Common;
using SolvoVia.UserData;

namespace SolvoVia.Dictionary
{
    public abstract class IDictionaryService
    {
        #region Static accessor

        public static ThreadLocal<IDictionaryService> _instance { private get; set; }
        /// <summary>
        /// Each thread reads the value stored for it in the ThreadLocal, so a service set on one
        /// thread is not seen by another. _instance itself must be assigned before instance is
        /// read.
        /// </summary>
        public static IDictionaryService instance { get { return _instance.Value; } }

        #endregion

        public abstract Task SendSearchInput([NotNull] List<Tuple<DateTime, string>> words);

        /// <returns>True if success</returns>
        // user profile is used for sending feedback from the translation api
        public abstract Task<bool> SendRequestedWords([NotNull] List<string> words, [NotNull] UserProfileData userProfile);

        public abstract Task<TextTranslationResult> TranslateText([NotNull] string inputText, Dictionaries.Language textLanguage, Dictionaries.Language targetLanguage);
        public abstract Task<Stream> GetTranslationServiceLogo(TranslationsServiceName serviceName, ImageResolution resolution);
        public abstract Task<Stream> GetDictionaryPartnerLogo(DictionaryPartner dictionaryPartner, ImageResolution resolution);
    }
}
