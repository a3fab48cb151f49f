/*
 * Defines the named dictionaries as shared static instances and maps names back to them.
 * GetAllImpl lists the searchable ones in search order, and GetAll removes the three marked as
 * absent from the new database. Both parse methods match only against GetAllImpl, so NorveVex,
 * Dalberel and American, which are declared but not listed, never parse to a listed entry.
 */
using System;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia.Dictionary
{
    public class DictionaryName : StringHungarianBase<DictionaryName>
    {
        public DictionaryName(string name) : base(name)
        {
        }

        private static DictionaryName Get(string name)
        {
            return new DictionaryName(name);
        }


        /// <summary>
        /// Static fields initialize in textual order, so all of these exist before any outside
        /// caller can reach GetAllImpl.
        /// </summary>
        public static DictionaryName Essential = Get("Essential");
        public static DictionaryName Oald = Get("Oald");
        public static DictionaryName Business = Get("Business");        
        public static DictionaryName ChemnitzDeEn = Get("ChemnitzDeEn");
        public static DictionaryName Iate = Get("Iate");
        public static DictionaryName Jallatia = Get("Jallatia");
        public static DictionaryName NorroMex = Get("NorroMex");
        public static DictionaryName NorveVex = Get("NorveVex");
        public static DictionaryName Dalberel = Get("Dalberel");
        public static DictionaryName Bmf = Get("Bmf");
        public static DictionaryName IxnodexAutomotive = Get("IxnodexAutomotive");
        public static DictionaryName Reinigung = Get("Reinigung");
        public static DictionaryName Linara = Get("Linara");
        public static DictionaryName Kicktionary = Get("Kicktionary");
        public static DictionaryName Laureate = Get("Laureate"); // no longer exists in new dictionary database
        public static DictionaryName GoogleTranslate = Get("GoogleTranslate");// no longer exists in new dictionary database
        public static DictionaryName Wikipedia = Get("Wikipedia");// no longer exists in new dictionary database
        public static DictionaryName American = Get("American");

        public static DictionaryName[] GetAllImpl()
        {
            // Order is source order during search. Currently, monolingual dictionaries 
            //  before bilingual ones.
            // Update generated DictionaryName.java file if this is updated!
            return new[]
            {
                Essential, Oald, Business,                                
                ChemnitzDeEn, Iate, 
                Jallatia, 
                NorroMex, 
                Bmf, 
                IxnodexAutomotive,
                Reinigung,
                Linara,
                Kicktionary,
                Laureate, // not existing in new DB
                GoogleTranslate, // not existing in new DB
                Wikipedia, // not existing in new DB
            };
        }
        
        public static DictionaryName[] GetAll()
        {
            var excluded = new[] { Laureate, GoogleTranslate, Wikipedia };
            // Except keeps the GetAllImpl order and removes the three by equality, which leaves
            // twelve names.
            return GetAllImpl().Except(excluded).ToArray();
        }
     
        public static DictionaryName Parse(string name)
        {
            var value = Get(name);
            // Get builds a new instance, so Contains matches by the equality the base type
            // defines. For an unlisted name, Verify is called with false; if it returns, the new
            // unlisted value is still returned.
            if (!GetAllImpl().Contains(value))
            {
                AlpDebug.Verify(false, "Couldn't parse DictionaryName from " + name);
            }
            return value;
        }

        public static DictionaryName ParseIgnoreCase(string name)
        {
            // Compares against the stored value ignoring case and returns the listed instance
            // itself. It returns null when nothing in GetAllImpl matches, which includes the
            // declared but unlisted names.
            return GetAllImpl().FirstOrDefault(n => string.Compare(n.value, name, StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
