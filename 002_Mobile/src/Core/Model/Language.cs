/*
 * Models a dictionary language for display. Create pairs a SolvoVia language with a translated
 * name and a flag image path, both produced by static helpers that callers can also use directly.
 * Equality and hashing use the language Type alone. NullLanguage stands for the NULL type, with an
 * empty image name.
 */
using System;
using static SolvoVia.Dictionaries;
using SolvoVia.Common;

namespace Mobile.Core.Model
{
    public class Language
    {
        private static readonly string FlagNameEnglish = "us";
        private static readonly string FlagNameNull = "null_flag";
        private static readonly string FlagNameChinese = "chinese";
        private static readonly string FlagNameLatinAmericaSpanish = "spanish";
        private static readonly string NoFlag = string.Empty;
        
        /// <summary>
        /// A flag path is this prefix plus a bare name; no file extension is added.
        /// </summary>
        private static readonly string baseImagePathString = "Images/Controller/Dictionary/Flags/";
        
        public string Name { get; protected set; }
        public string ImageName { get; protected set; }

        public SolvoVia.Dictionaries.Language Type { get; protected set; }

        public override bool Equals(object obj)
        {
            Language language = obj as Language;

            if (language != null)
            {
                return language.Type == this.Type;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }

        public static Language Create(SolvoVia.Dictionaries.Language type) {
            return new Language {
                Name = GetLanguageName(type),
                ImageName = GetFlagImagePath(type),
                Type = type
            };
        }

        /// <summary>
        /// Special-cases English, both Chinese variants, Latin American Spanish, and NULL/OTHER;
        /// every other language uses its lower-cased enum name. Example: ENGLISH gives
        /// "Images/Controller/Dictionary/Flags/us", while PORTUGUESE, not listed here, falls to the
        /// default and gives "Images/Controller/Dictionary/Flags/portuguese".
        /// </summary>
        public static string GetFlagImagePath(SolvoVia.Dictionaries.Language type)
        {
            var baseImagePath = baseImagePathString;

            switch (type)
            {
                case SolvoVia.Dictionaries.Language.ENGLISH:
                    baseImagePath += FlagNameEnglish;
                    break;

                case SolvoVia.Dictionaries.Language.ORTHODOX_CHINESE:
                case SolvoVia.Dictionaries.Language.SIMPLIFIED_CHINESE:
                    baseImagePath += FlagNameChinese;
                    break;

                case SolvoVia.Dictionaries.Language.LATIN_AMERICAN_SPANISH:
                    baseImagePath += FlagNameLatinAmericaSpanish;
                    break;

                case SolvoVia.Dictionaries.Language.NULL:
                case SolvoVia.Dictionaries.Language.OTHER:
                    baseImagePath += FlagNameNull;
                    break;
                default:
                    baseImagePath += type.ToString().ToLowerInvariant();
                    break;
            }

            return baseImagePath;
        }

        /// <summary>
        /// Listed languages get a fixed English label, NULL keeps the empty name, and every other
        /// language builds its name from the enum name. Every result, the empty one included, is
        /// then passed through Localization.Translate.
        /// </summary>
        public static string GetLanguageName(SolvoVia.Dictionaries.Language type)
        {
            var name = String.Empty;

            switch (type)
            {
                case SolvoVia.Dictionaries.Language.SIMPLIFIED_CHINESE:
                    name = "Chinese (Simplified)";
                    break;
                case SolvoVia.Dictionaries.Language.ORTHODOX_CHINESE:
                    name = "Chinese (Orthodox)";
                    break;
                case SolvoVia.Dictionaries.Language.PORTUGUESE:
                    name = "Portuguese (Portugal)";
                    break;
                case SolvoVia.Dictionaries.Language.BRAZILIAN:
                    name = "Portuguese (Brazil)";
                    break;
                case SolvoVia.Dictionaries.Language.SPANISH:
                    name = "Spanish (Spain)";
                    break;
                case SolvoVia.Dictionaries.Language.LATIN_AMERICAN_SPANISH:
                    name = "Spanish (Latin America)";
                    break;
                case SolvoVia.Dictionaries.Language.MEXICAN:
                    name = "Spanish (Mexico)";
                    break;
                case SolvoVia.Dictionaries.Language.SLOVENE:
                    name = "Slovenian";
                    break;
                case SolvoVia.Dictionaries.Language.HAITIAN_CREOLE:
                    name = "Haitian Creole";
                    break;
                case SolvoVia.Dictionaries.Language.MYANMAR_BURMESE:
                    name = "Myanmar (Burmese)";
                    break;
                case SolvoVia.Dictionaries.Language.NYANJA_CHICHEWA:
                    name = "Nyanja (Chichewa)";
                    break;
                case SolvoVia.Dictionaries.Language.SCOTS_GAELIC:
                    name = "Scots Gaelic";
                    break;
                case SolvoVia.Dictionaries.Language.SINHALA_SINHALESE:
                    name = "Sinhala (Sinhalese)";
                    break;
                case SolvoVia.Dictionaries.Language.TAGALOG_FILIPINO:
                    name = "Tagalog (Filipino)";
                    break;
                case SolvoVia.Dictionaries.Language.NULL:
                    break;
                default:
                    name = type.ToString();
                    // Keeps the first character and lower-cases the rest, so ENGLISH becomes
                    // "English" and OTHER becomes "Other". Underscores are kept. Names of length 0
                    // or 1 are left untouched.
                    if (name.Length > 1)
                    {
                        name = name[0].ToString() + name.Substring(1).ToLowerInvariant();
                    }
                    break;
            }
            return Localization.Translate(name);
        }
    }

    /// <summary>
    /// Represents the NULL language type. It equals any Language whose Type is NULL, because
    /// equality compares Type only.
    /// </summary>
    public class NullLanguage : Language
    {
        private NullLanguage()
        {
        }

        /// <summary>
        /// Hides Language.Create rather than overriding it. Language.Create(NULL) still returns a
        /// plain Language whose image path ends in null_flag, while this method returns an empty
        /// ImageName. The private constructor makes this the only way to create one.
        /// </summary>
        public new static NullLanguage Create()
        {
            return new NullLanguage
            {
                Name = Localization.Translate(""),
                ImageName = string.Empty,
                Type = SolvoVia.Dictionaries.Language.NULL
            };
        }
    }
}
