/*
 * Maps language codes to Language values, and reverses that mapping to find the code for a given
 * language. Forward lookups read the map directly, while ToShortString scans it to go the other
 * way.
 */
using System.Collections.Generic;
using static SolvoVia.Dictionaries;

namespace SolvoVia
{
    public static class LanguageUnility
    {
        /// <summary>
        /// Keys are lowercase two- or three-letter codes such as ceb, haw and hmn, and the default
        /// string comparer makes lookups case-sensitive, so "EN" finds nothing while "en" gives
        /// ENGLISH. The collection initializer calls Add for each entry, so a repeated key throws
        /// while the static class initializes and leaves every member unusable. Hebrew is keyed as
        /// iw and Javanese as jw, so lookups with he or jv miss. Readonly fixes only the reference;
        /// callers can still add or remove entries, which changes what ToShortString returns.
        /// </summary>
        public static readonly Dictionary<string, Language> languageIsoCodesToJallatiaMap = new Dictionary<string, Language>(){
            { "af", Language.AFRIKAANS },
            { "sq", Language.ALBANIAN },
            { "am", Language.AMHARIC },
            { "ar", Language.ARABIC },
            { "hy", Language.ARMENIAN },
            { "az", Language.AZEERBAIJANI },
            { "eu", Language.BASQUE },
            { "be", Language.BELARUSIAN },
            { "bn", Language.BENGALI },
            { "bs", Language.BOSNIAN },
            { "bg", Language.BULGARIAN },
            { "ca", Language.CATALAN },
            { "ceb", Language.CEBUANO },
            { "co", Language.CORSICAN },
            { "hr", Language.CROATIAN },
            { "cs", Language.CZECH },
            { "da", Language.DANISH },
            { "nl", Language.DUTCH },
            { "en", Language.ENGLISH },
            { "eo", Language.ESPERANTO },
            { "et", Language.ESTONIAN },
            { "fi", Language.FINNISH },
            { "fr", Language.FRENCH },
            { "fy", Language.FRISIAN },
            { "gl", Language.GALICIAN },
            { "ka", Language.GEORGIAN },
            { "de", Language.GERMAN },
            { "el", Language.GREEK },
            { "gu", Language.GUJARATI },
            { "ht", Language.HAITIAN_CREOLE },
            { "ha", Language.HAUSA },
            { "haw", Language.HAWAIIAN },
            { "iw", Language.HEBREW },
            { "hi", Language.HINDI },
            { "hmn", Language.HMONG },
            { "hu", Language.HUNGARIAN },
            { "is", Language.ICELANDIC },
            { "ig", Language.IGBO },
            { "id", Language.INDONESIAN },
            { "ga", Language.IRISH },
            { "it", Language.ITALIAN },
            { "ja", Language.JAPANESE },
            { "jw", Language.JAVANESE },
            { "kn", Language.KANNADA },
            { "kk", Language.KAZAKH },
            { "km", Language.KHMER },
            { "ko", Language.KOREAN },
            { "ku", Language.KURDISH },
            { "ky", Language.KYRGYZ },
            { "lo", Language.LAO },
            { "la", Language.LATIN },
            { "lv", Language.LATVIAN },
            { "lt", Language.LITHUANIAN },
            { "lb", Language.LUXEMBOURGISH },
            { "mk", Language.MACEDONIAN },
            { "mg", Language.MALAGASY },
            { "ms", Language.MALAY },
            { "ml", Language.MALAYALAM },
            { "mt", Language.MALTESE },
            { "mi", Language.MAORI },
            { "mr", Language.MARATHI },
            { "mn", Language.MONGOLIAN },
            { "my", Language.MYANMAR_BURMESE },
            { "ne", Language.NEPALI },
            { "no", Language.NORWEGIAN },
            { "ny", Language.NYANJA_CHICHEWA },
            { "ps", Language.PASHTO },
            { "fa", Language.FARSI },
            { "pl", Language.POLISH },
            { "pt", Language.PORTUGUESE },
            { "pa", Language.PUNJABI },
            { "ro", Language.ROMANIAN },
            { "ru", Language.RUSSIAN },
            { "sm", Language.SAMOAN },
            { "gd", Language.SCOTS_GAELIC },
            { "sr", Language.SERBIAN },
            { "st", Language.SESOTHO },
            { "sn", Language.SHONA },
            { "sd", Language.SINDHI },
            { "si", Language.SINHALA_SINHALESE },
            { "sk", Language.SLOVAK },
            { "sl", Language.SLOVENE },
            { "so", Language.SOMALI },
            { "es", Language.SPANISH },
            { "su", Language.SUNDANESE },
            { "sw", Language.SWAHILI },
            { "sv", Language.SWEDISH },
            { "tl", Language.TAGALOG_FILIPINO },
            { "tg", Language.TAJIK },
            { "ta", Language.TAMIL },
            { "te", Language.TELUGU },
            { "th", Language.THAI },
            { "tr", Language.TURKISH },
            { "uk", Language.UKRAINIAN },
            { "ur", Language.URDU },
            { "uz", Language.UZBEK },
            { "vi", Language.VIETNAMESE },
            { "cy", Language.WELSH },
            { "xh", Language.XHOSA },
            { "yi", Language.YIDDISH },
            { "yo", Language.YORUBA },
            { "zu", Language.ZULU }            
        };

        /// <summary>
        /// The short code shown beside a language name: the first code that maps to it here, so
        /// ENGLISH gives "en". A language without a code, such as NULL, gives an empty string.
        /// </summary>
        public static string ToShortString(Language language)
        {
            // The map is keyed by code rather than by language, so this reverse lookup scans every
            // entry on each call. Each Language value appears only once among the entries, so at
            // most one key can match and enumeration order does not affect the result.
            foreach (var pair in languageIsoCodesToJallatiaMap)
            {
                // For example, NORWEGIAN matches the entry keyed "no" and returns that key at
                // once.
                if (pair.Value == language)
                    return pair.Key;
            }
            // Reached when no entry's value equals the language, including after a caller removes
            // that entry; callers get an empty string, never null.
            return string.Empty;
        }
    }
}
