/*
 * Supplies the key orders that TextDbFile's binary search relies on: ordinal strings, an order
 * that ignores case and diacritics, and numeric order for unsigned integer keys. GetComparer picks
 * one for an indexed file from the Indexed attribute of the matching member. Each comparer also
 * defines the StartsWith test used for prefix matches, so a file must be sorted by the same
 * comparer that searches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia
{
    public partial class TextDb
    {
        public abstract class KeyComparer : Comparer<string>
        {
            /// <summary>
            /// The default prefix test is ordinal; the case-insensitive comparer overrides it so
            /// the test agrees with its Compare.
            /// </summary>
            public virtual bool StartsWith(string value, string prefix)
            {
                return value.StartsWith(prefix, StringComparison.Ordinal);
            }
        }

        public class Comparers
        {
            internal readonly static KeyComparer stringComparer = new StringComparer();
            internal readonly static KeyComparer ignoreCaseAndDiacriticsStringComparer = new IgnoreCaseAndDiacriticsStringComparer();
            internal readonly static KeyComparer integerComparer = new Uint64Comparer();

            public static KeyComparer GetComparer(Type documentType, Type indexedType)
            {
                // No indexed type means ordinal order.
                if (indexedType == null)
                    return stringComparer;

                // A member matches when its own type or its element type equals indexedType, so a
                // List<Tag> member selects the Tag index; the attribute of the first matching
                // member decides.
                var indexedInfo = GetIndexedMembers(documentType)
                        .Where(p => TextDbFile.GetIndexedType(p.MemberType) == indexedType || p.MemberType == indexedType)
                        .Select(p => p.GetCustomAttribute<Indexed>())
                        .FirstOrDefault(a => a != null)
                        ;
                if (indexedInfo != null && indexedInfo.comparerType == Indexed.ComparerType.CASE_INSENSITIVE)
                    return ignoreCaseAndDiacriticsStringComparer;
                return stringComparer;
            }
        }

        public class StringComparer : KeyComparer
        {
            public override int Compare(string x, string y)
            {
                return string.CompareOrdinal(x, y);
            }
        }

        public class IgnoreCaseAndDiacriticsStringComparer : KeyComparer
        {
            static char RemoveSeparators(char value)
            {
                // The key separator, space and hyphen are replaced by fixed code points before the
                // diacritic-insensitive comparison, so they compare as those values rather than as
                // themselves.
                if (value == keySeparator)
                    return (char)0x1;
                if (value == ' ')
                    return (char)0xfe;
                if (value == '-')
                    return (char)0xfd;
                return value;
            }

            int CompareIgnoreCaseAndSeparators(char x, char y)
            {
                return Diacritics.CompareIgnoreCaseAndDiacritics(RemoveSeparators(x), RemoveSeparators(y));
            }
             
            public override int Compare(string x, string y)
            {
                int x_len = x.Length;
                int y_len = y.Length;
                // Compares position by position up to the shorter length and returns the first
                // nonzero result.
                for (int i = 0; i < x_len && i < y_len; ++i)
                {
                    int r = CompareIgnoreCaseAndSeparators(x[i], y[i]);
                    if (r != 0)
                        return r;
                }

                // Only the sign matters: a shorter string with an equal common part sorts first.
                // An empty string sorts before any non-empty one.
                if (x_len < y_len)
                    return -1;
                if (x_len > y_len)
                    return 1;
                return 0;
            }

            public override bool StartsWith(string value, string prefix)
            {
                int x_len = value.Length;
                int y_len = prefix.Length;
                // A prefix longer than the value never matches; an empty prefix always does.
                if (y_len > x_len)
                    return false;
                for (int i = 0; i < y_len; ++i)
                {
                    if (CompareIgnoreCaseAndSeparators(value[i], prefix[i]) != 0)
                        return false;
                }
                return true;
            }
        }

        public class Uint64Comparer : KeyComparer
        {
            public override int Compare(string x, string y)
            {
                // A null or empty operand compares equal to anything.
                if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
                    return 0;
                // Numeric order differs from text order: here "9" sorts before "10", although
                // ordinally it sorts after. A non-numeric key throws from UInt64.Parse.
                return UInt64.Parse(x).CompareTo(UInt64.Parse(y));
            }
        }
    }
}
