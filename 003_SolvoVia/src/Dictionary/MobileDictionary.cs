/*
 * Stores each dictionary's supported languages as a document keyed by its name, and lets code ask
 * a DictionaryName for those languages.
 */
using System.Collections.Generic;
using static SolvoVia.TextDb;

namespace SolvoVia.Dictionary
{
    public class MobileDictionary : IQueryable
    {
        [PrimaryKey]
        public readonly DictionaryName id;
        public readonly Dictionaries.Language[] supportedLanguages;

        public MobileDictionary(DictionaryName id, Dictionaries.Language[] supportedLanguages)
        {
            this.id = id;
            this.supportedLanguages = supportedLanguages;
        }
    }

    public static class DictionaryOriginExt
    {
        public static Dictionaries.Language[] GetSupportedLanguages(this DictionaryName dictionary)
        {
            var mobileDictionary = DocumentApi.GetDocument<MobileDictionary>(dictionary.ToString());
            // The document is looked up by the name's ToString(). An unknown dictionary yields an
            // empty array rather than null.
            if (mobileDictionary == null)
            {
                return new Dictionaries.Language[0];
            }
            return mobileDictionary.supportedLanguages;
        }
    }
}
