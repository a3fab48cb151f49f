/*
 * Small, stateless extension helpers: null-checked event raising, string repetition, splitting,
 * searching and trimming, query-string parsing, and a percent-format tweak for cultures.
 * SpitByUpperToArray is built from two of the others, chaining SpitByUpper into SplitBySpace.
 */
using System;
using System.Linq;

namespace Mobile.Core.Tools.Extentions
{
    public static class EventHandlerExtentions
    {
        public static void Raise<T> (this EventHandler<T> handler, object sender, T args) where T : System.EventArgs
        {	
            // The handler arrives as a parameter, so the null check and the call see the same
            // delegate even if subscribers change in between.
            if (handler != null)
                handler (sender, args);
        }
    }

    public static class StringExtentions
    {
        public static string Repeat(this string stringToRepeat, int repeat)
        {
            // Capacity is preallocated. "ab".Repeat(3) gives "ababab", zero gives an empty string,
            // and a negative count throws from the StringBuilder constructor.
            var sb = new System.Text.StringBuilder(repeat * stringToRepeat.Length);
			for (int i = 0; i < repeat; i++) {
				sb.Append (stringToRepeat);
			}
            return sb.ToString();
        }

        public static bool Contains(this string that, string value, StringComparison comparison)
        {
            // An empty value matches at index 0, so it returns true.
            return that.IndexOf(value, comparison) >= 0;
        }

        public static string SpitByUpper(this string that)
        {
            // Inserts a space only between a lowercase and an uppercase ASCII letter: "MyWordList"
            // becomes "My Word List", while "HTMLPage" stays unchanged.
            return System.Text.RegularExpressions.Regex.Replace(that, "([a-z])([A-Z])", "$1 $2");			
        }

        public static System.Collections.Generic.IEnumerable<string> SpitByUpperToArray(this string that)
        {
            return that.SpitByUpper().SplitBySpace();
        }

        public static System.Collections.Generic.IEnumerable<string> SplitBySpace(this string that)
        {
            // Split() with no arguments splits on any whitespace and keeps the empty entries
            // between repeated spaces.
            return that.Split();
        }

        public static System.Collections.Generic.IEnumerable<string> SplitByPeriod(this string that)
        {
            return that.Split('.');
        }

        public static System.Collections.Generic.IEnumerable<string> SplitByKoma(this string that)
        {
            return that.Split(',');
        }

        public static bool TrySplit(this string that, Action<char> successChar, params char[] testChars)
        {
            // Test characters are tried in order and the first one present wins: "a,b;c" tested
            // with ';' then ',' reports ';' to the callback and returns true.
            foreach (var testChar in testChars) {
                if (that.Contains(testChar.ToString()))
                {
                    if (that.Split(testChar).Length > 1) {
                        if(successChar != null) 
                            successChar(testChar);
                        
                        return true;
                    }
                }
            }
            return false;
        }

		public static System.Collections.Generic.Dictionary<string, string> GetURLParams(this string that) 
		{
			var dict = new System.Collections.Generic.Dictionary<string, string>(); 
			// Parameters are read after the last '?', or from the whole string when there is none;
			// values are not URL-decoded.
			var query = that.Split('?').LastOrDefault();
			foreach (var pair in query.Split('&'))
			{
				if (pair.Contains("=")) {
					var parm = pair.Split('=');
					if (parm.Length > 1) {
						// Only the text between the first and second '=' is kept, and pairs
						// without a value are skipped. A repeated name throws from Dictionary.Add.
						// For example, "x?a=1&b=2" gives a=1 and b=2.
						dict.Add(parm[0], parm[1]);
					}	
				}

			}
			return dict;
		}

		public static string FirstSentense(this string that) 
		{
			// Returns the text before the first period, or the whole string when there is none.
			return that.Split('.')[0];

		}

        public static string RemoveSubstrig(this string that, string substring)
        {
            // Only the first ordinal match is removed.
            var index = that.IndexOf(substring, StringComparison.Ordinal);
            if (index >= 0) 
                return that.Remove(index, substring.Length);
            return that;
        }

        public static bool IsValid(this string that)
        {
            return that != null && !string.IsNullOrEmpty(that.Trim());
        }

        public static string DetectNewLine(this string that)
        {
            // Matches the literal two-character backslash-n sequence, not a real newline, and
            // replaces it with the platform newline.
            if (that.Contains(@"\n"))
            {
                return that.Replace(@"\n", System.Environment.NewLine);
            }
            return that;
        }

        public static int IndexOfPure(this string src, string dst)
        {
            int srcLen = src.Length;
            int dstLen = dst.Length;

            // Naive ordinal character-by-character search: "banana" and "nan" give 2. An empty dst
            // gives 0 for a non-empty src but -1 for an empty src, because the loop never runs.
            for (int start = 0; start < srcLen; start++)
            {
                int matched = 0;
                while (matched < dstLen && start + matched < srcLen && src[start + matched] == dst[matched])
                    matched++;
                if (matched == dstLen)
                    return start;
            }

            return -1;
        }

        public static string RemoveSuffix(this string s, string suffix)
        {
            return s.EndsWith(suffix) ? s.Substring(0, s.Length - suffix.Length) : s;
        }
    }

	public static class CultureInfoExtension
	{
		public static System.Globalization.CultureInfo PercentZeroDigits(this System.Globalization.CultureInfo cultureInfo)
		{
			// Changes the passed culture's number format in place and returns the same instance
			// for chaining.
			cultureInfo.NumberFormat.PercentDecimalDigits = 0;
			return cultureInfo;
		}
	}
}
