/*
 * Holds the outcome of a free-text translation: the translated text, the detected source language,
 * the target language and the service that produced it.
 */
using JetBrains.Annotations;

namespace SolvoVia.Dictionary
{


    public class TextTranslationResult
    {
        public readonly string translatedText;
        public readonly Dictionaries.Language detectedSourceLanguage;
        public readonly Dictionaries.Language translationLanguage;
        public readonly TranslationsServiceName serviceName;

        /// <summary>
        /// UsedImplicitly marks this parameterless constructor as used by code the analyzer cannot
        /// see. It leaves every field at its default.
        /// </summary>
        [UsedImplicitly]
        public TextTranslationResult()
        {
        }
        
        public TextTranslationResult([NotNull]string translatedText, Dictionaries.Language detectedSourceLanguage, Dictionaries.Language translationLanguage,
            TranslationsServiceName serviceName)
        {
            this.translatedText = translatedText;
            this.detectedSourceLanguage = detectedSourceLanguage;
            this.translationLanguage = translationLanguage;
            this.serviceName = serviceName;
        }
    }    
}
