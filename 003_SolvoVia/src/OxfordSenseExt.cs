/*
 * Sorts dictionary origins into Oxford and Jallatia groups and maps mobile senses and their ids to
 * Oxford equivalents. The sense overload goes through the id overload. That overload returns null
 * for null input, for dictionaries outside the Oxford group other than Laureate, and for Laureate
 * ids whose sense has no equal sense ids.
 */
using System.Linq;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries.Oxford;
using JetBrains.Annotations;

namespace SolvoVia
{
    public static class OxfordSenseExt
    {
        public static bool IsOxford(this DictionaryName dictionaryOrigin)
        {
            return dictionaryOrigin == DictionaryName.Essential ||
                   dictionaryOrigin == DictionaryName.Oald ||
                   dictionaryOrigin == DictionaryName.Business;
        }

        /// <summary>
        /// Groups several DictionaryName values under Jallatia; a value outside this list is not
        /// treated as Jallatia.
        /// </summary>
        public static bool IsJallatia(this DictionaryName dictionaryOrigin)
        {
            return dictionaryOrigin == DictionaryName.Jallatia ||
                   dictionaryOrigin == DictionaryName.NorroMex ||
                   dictionaryOrigin == DictionaryName.NorveVex ||
                   dictionaryOrigin == DictionaryName.Dalberel ||
                   dictionaryOrigin == DictionaryName.Reinigung;
        }

        [CanBeNull]
        public static OxfordSenseNew ToOxford([CanBeNull] this MobileSense mobileSense)
        {
            if (mobileSense == null)
            {
                return null;
            }

            // The null-conditional keeps an id that resolves to no Oxford id from throwing; the
            // result is then null.
            return mobileSense.id.ToOxford()?.sense;
        }

        [CanBeNull]
        public static OxfordSenseId ToOxford([CanBeNull] this MobileSenseId mobileSenseId)
        {
            if (mobileSenseId == null)
            {
                return null;
            }

            // Ids from the three Oxford dictionaries keep their value unchanged.
            if (mobileSenseId.dictionary.IsOxford())
            {
                return new OxfordSenseId(mobileSenseId.value);
            }

            // Laureate ids take the first of their sense's equalSenseIds; a null or empty list
            // falls through to null.
            if (mobileSenseId.dictionary == DictionaryName.Laureate &&
                mobileSenseId.sense.equalSenseIds != null &&
                mobileSenseId.sense.equalSenseIds.Any())
            {
                return new OxfordSenseId(mobileSenseId.sense.equalSenseIds[0].value);
            }

            // Every other origin, the Jallatia group included, yields null.
            return null;
        }
    }
}
