/*
 * Groups stateless extension helpers by area: strings, sequences and enumerators, dictionaries,
 * reflection, streams, tasks, dates and parsing. Many build on each other: Trim runs TrimStart
 * then TrimEnd, GetFriendlyName slices type names with the string Substring overload, Partition
 * pulls chunks through Take on a shared enumerator, ReadAllBytes drains ReadBytes, and WithTimeout
 * races through TaskTimedOut and then hands the late task to SuppressUnhandledExceptions. The only
 * fields are two date format constants. Helpers written with yield are lazy, so their argument
 * checks, side effects and disposal happen only once the result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections.Immutable;
using SolvoVia.Common.Reflection;
using SolvoVia.UserData;
using FastType = SolvoVia.Common.Reflection.FastType;
using System.ComponentModel.DataAnnotations;

namespace SolvoVia.Common
{
	/// <summary>
	/// All members are static extension or helper methods with no instance state, so callers need
	/// no setup and no call order.
	/// </summary>
	public static class ExtensionMethods
	{
		#region Common

		/// <summary>
		/// Wraps a single value, even null, as a one-element sequence without allocating a list.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// Turns an enumerator back into a sequence. The finally disposes the enumerator when the
		/// loop ends or the consumer stops early, so the returned sequence owns it and can be
		/// enumerated only once.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(this IEnumerator<T> enumerator)
		{
			try
			{
				while (enumerator.MoveNext())
					yield return enumerator.Current;
			}
			finally
			{
				enumerator.Dispose();
			}
		}

		#endregion

		#region String

		/// <summary>
		/// Removes exactly one leading occurrence of prefix: "aab".TrimStart("a") gives "ab". A
		/// null string or prefix returns the input unchanged.
		/// </summary>
		[DebuggerHidden]
		public static string TrimStart(this string str, string prefix)
		{
			if (str != null && prefix != null && str.StartsWith(prefix))
				return str.Substring(prefix.Length);
			return str;
		}

		/// <summary>
		/// Removes one trailing occurrence of suffix. "file.txt.txt".TrimEnd(".txt") gives
		/// "file.txt". A null string or suffix is returned unchanged.
		/// </summary>
		[DebuggerHidden]
		public static string TrimEnd(this string str, string suffix)
		{
			if (str != null && suffix != null && str.EndsWith(suffix))
				return str.Substring(0, str.Length - suffix.Length);
			return str;
		}

		/// <summary>
		/// A null str stays null, because both steps pass null through.
		/// </summary>
		[DebuggerHidden]
		public static string Trim(this string str, string trimString)
		{
			return str.TrimStart(trimString).TrimEnd(trimString);
		}

		/// <summary>
		/// Counts how many leading characters match, then cuts them. With char.IsWhiteSpace, "  ab
		/// " gives "ab ". If every character matches, the count equals the length and the result is
		/// empty. Null or empty input comes back as is.
		/// </summary>
		public static string TrimStart(this string str, Func<char, bool> shouldTrimPredicate)
		{
			if (string.IsNullOrEmpty(str))
				return str;

			var trimmedCount = 0;
			for (var i = 0; i < str.Length; i++)
			{
				if (!shouldTrimPredicate(str[i]))
					break;
				trimmedCount++;
			}

			return str.Substring(trimmedCount, str.Length - trimmedCount);
		}

		/// <summary>
		/// Walks backward, lowering the end index for each matching character. With
		/// char.IsWhiteSpace, " ab  " gives " ab".
		/// </summary>
		public static string TrimEnd(this string str, Func<char, bool> shouldTrimPredicate)
		{
			if (string.IsNullOrEmpty(str))
				return str;

			var trimmedTailEndIndex = str.Length;
			for (var i = str.Length - 1; i >= 0; i--)
			{
				if (!shouldTrimPredicate(str[i]))
					break;
				trimmedTailEndIndex--;
			}

			return str.Substring(0, trimmedTailEndIndex);
		}

		public static string Trim(this string str, Func<char, bool> shouldTrimPredicate)
		{
			return str.TrimStart(shouldTrimPredicate).TrimEnd(shouldTrimPredicate);
		}

		/// <summary>
		/// The kept range runs from space (0x20) to 0x7F, so control characters such as tab and
		/// newline are removed along with all non-ASCII ones.
		/// </summary>
		public static string StripNonAsciiCharacters(this string str)
		{
			return Regex.Replace(str, @"[^\u0020-\u007F]", string.Empty);
		}

		/// <summary>
		/// True when stripping changed anything, so a plain "a\nb" also counts, because the newline
		/// falls outside the kept range.
		/// </summary>
		public static bool ContainsNonAsciiCharacters(this string str)
		{
			return str.StripNonAsciiCharacters() != str;
		}

		[DebuggerHidden]
		public static bool ContainsIgnoreCase(this string str, string otherStr) 
		{
			return str.IndexOf(otherStr, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Returns the text between the first (or last) strfrom and the following first (or last)
		/// strto. "a[b]c".Substring("[", "]") finds "[" at 1, starts at 2, finds "]" at 1 in "b]c",
		/// and returns "b". A missing strfrom returns "", while an empty strto or a missing strto
		/// returns the whole rest of the string.
		/// </summary>
		[DebuggerHidden]
		public static string Substring(this string str, string strfrom, string strto, bool takeLastStrFrom = false, bool takeLastStrTo = false)
		{
			if (string.IsNullOrEmpty(str))
				return "";

			var startIndex = 0;
			if (!string.IsNullOrEmpty(strfrom)) // If strfrom is empty, we start from the very start of the string
			{
				startIndex = takeLastStrFrom ? str.LastIndexOf(strfrom) : str.IndexOf(strfrom);
				if (startIndex < 0)
					return "";
				startIndex += strfrom.Length;
			}
			// The strto search runs on the text after startIndex, so the index it finds is the
			// length to take and not a position in str.
			var length = strto == "" ? -1 : (takeLastStrTo ? str.Substring(startIndex).LastIndexOf(strto) : str.Substring(startIndex).IndexOf(strto));
			if (length < 0)
				length = str.Length - startIndex;

			return str.Substring(startIndex, length);
		}

		/// <summary>
		/// Returns the position of the first character the predicate accepts, or -1 if none does.
		/// </summary>
		[DebuggerHidden]
		public static int IndexOf(this string str, Func<char, bool> predicate)
		{
			for (var i = 0; i < str.Length; i++)
			{
				if (predicate(str[i]))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Takes the longest prefix whose characters all match: "123abc" with char.IsDigit gives
		/// "123".
		/// </summary>
		[DebuggerHidden]
		public static string SubstringWhile(this string str, Func<char, bool> predicate)
		{
			return str.SubstringUntil(c => !predicate(c));
		}

		/// <summary>
		/// Cuts before the first matching character. With no match the whole string is returned.
		/// </summary>
		[DebuggerHidden]
		public static string SubstringUntil(this string str, Func<char, bool> predicate)
		{
			var index = str.IndexOf(predicate);
			if (index == -1)
				return str;

			return str.Substring(0, index);
		}

		/// <summary>
		/// By default appends a zero byte after the UTF-8 bytes, so "hi" becomes 3 bytes: 0x68,
		/// 0x69, 0x00.
		/// </summary>
		[DebuggerHidden]
		public static byte[] ToUtfBytes(this string str, bool appendNullChar = true)
		{
			var result = new List<byte>(Encoding.UTF8.GetBytes(str));
			if (appendNullChar)
				result.Add(0);
			return result.ToArray();
		}

		[DebuggerHidden]
		public static string ReplaceAll(this string str, [RegexPattern] string regex, string replacement)
		{
			return Regex.Replace(str, regex, replacement);
		}

		[DebuggerHidden]
		public static string ReplaceAll(this string str, Regex regex, string replacement)
		{
			return regex.Replace(str, replacement);
		}

		/// <summary>
		/// Only strings shorter than maxLength pass unchanged. Longer ones keep maxLength
		/// characters plus the delimiter, so the result is longer than maxLength:
		/// "abcdef".Truncate(3, "...") gives "abc...".
		/// </summary>
		[DebuggerHidden]
		public static string Truncate(this string str, int maxLength, string truncateDelimiter)
		{
			if (str.Length < maxLength)
				return str;
			return str.Substring(0, maxLength) + truncateDelimiter;
		}

		/// <summary>
		/// Null becomes "". Any other string is returned as is through its own ToString.
		/// </summary>
		[DebuggerHidden]
		public static string EmptyIfNull(this string str)
		{
			return str.ToStringOrDefault("");
		}

		[DebuggerHidden]
		public static string IfEmptyThen(this string str, string value)
		{
			if (string.IsNullOrEmpty(str))
				return value;
			return str;
		}
		
		public static IEnumerable<char> ToEnumerable(this string str)
		{
			for (var i = 0; i < str.Length; ++i)
				yield return str[i];
		}

		public static bool IsNullOrEmpty(this string source)
		{
			return string.IsNullOrEmpty(source);
		}

		/// <summary>
		/// Joins the non-empty strings onto source, putting delimiter only between non-empty parts.
		/// "a".Append(",", "b", null, "c") gives "a,b,c", and a null source with "b" gives "b". The
		/// builder capacity covers the text but not the delimiters, so it can still grow.
		/// </summary>
		public static string Append([CanBeNull] this string source, string delimiter, params string[] strings)
		{
			source = source ?? "";

			var result = new StringBuilder(source, source.Length + strings.Sum(s => s == null ? 0 : s.Length));
			foreach (var s in strings.Where(s => !string.IsNullOrEmpty(s)))
			{
				if (result.Length != 0)
					result.Append(delimiter);
				result.Append(s);
			}
			return result.ToString();
		}

		/// <summary>
		/// Returns "" rather than null for null input. Only the first character is upper-cased,
		/// using the current culture, and the rest is kept as is.
		/// </summary>
		public static string FirstCharToUpper(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return "";
			return input[0].ToString().ToUpper() + input.Substring(1);
		}

		/// <summary>
		/// "hELLO" becomes "hello": the first character is left untouched and the rest is
		/// lower-cased. Single-character strings come back unchanged.
		/// </summary>
		public static string ToLowerExceptFirst(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return "";
			if (input.Length < 2)
				return input;
			return input.Substring(0, 1) + input.Substring(1).ToLower();
		}

		/// <summary>
		/// Handles only string, int and bool. Every other type returns null. int.Parse and
		/// bool.Parse throw on text they cannot read, so this is not a non-throwing try.
		/// </summary>
		public static object TryConvert(this string value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return value;

			if (destinationType == typeof(int))
				return int.Parse(value);

			if (destinationType == typeof(bool))
				return bool.Parse(value);

			return null;
		}

		/// <summary>
		/// Returns a trimmed substring, realistically not longer than 30 characters.
		/// Example input: "This is a very long string and it doesn't look nice"
		/// Expected result: "This is a very long str..."
		/// </summary>
		/// <param name="str"></param>
		/// <param name="maxChars"></param>
		/// <returns></returns>
		public static string TrimmedSubstring(this string str, int maxChars = 30)
		{
			// A string exactly maxChars long is still cut. With maxChars 5, "abcde" becomes
			// "ab..." (2 kept characters plus 3 dots). The result is never longer than maxChars
			// when maxChars is at least 3.
			if (str.Length < maxChars)
				return str;

			// If you trim something to 5, then it should still be 3 dots and 2 chars
			str = str.Substring(0, Math.Min(maxChars - 3, str.Length));
			return str + "...";
		}

		[DebuggerHidden]
		[StringFormatMethod("message")]
		public static string AssertNotEmptyOrWhitespace(this string str, string message = null, params object[] args)
		{
			AssertImpl(!string.IsNullOrWhiteSpace(str), message, args, "This string should not be empty but is '{0}'", str);
			return str;
		}

		/// <summary>
		/// Writes two hex digits per byte, so {0x0A, 0xFF} gives "0AFF", or "0aff" with lowerCase.
		/// </summary>
		public static string ToHexadecimalString(this IEnumerable<byte> buffer, bool lowerCase = false)
		{
			var formatStr = lowerCase ? "x2" : "X2"; // Lower case must be explicitly enabled
			var sb = new StringBuilder();
			foreach (var b in buffer)
				sb.Append(b.ToString(formatStr));
			return sb.ToString();
		}

		/// <summary>
		/// Reverses ToHexadecimalString by reading two characters at a time in base 16: "0AFF"
		/// gives {10, 255}. The even-length check goes through AlpDebug.Verify. Convert.ToByte
		/// throws on characters that are not hex digits.
		/// </summary>
		public static byte[] FromHexadecimalString(this string hexedString)
		{
			AlpDebug.Verify(hexedString.Length % 2 == 0, "Incorrect length of the string. Probably not hexed string!");

			var binaryData = new byte[hexedString.Length / 2];
			for (var i = 0; i < binaryData.Length; i++)
				binaryData[i] = Convert.ToByte(hexedString.Substring(i * 2, 2), 16);
			return binaryData;
		}
		#endregion

		#region LINQ

		/// <summary>
		/// NotBuffered makes each result available to the consumer as soon as a worker produces it,
		/// instead of collecting results first. Output order is not kept.
		/// </summary>
		public static ParallelQuery<TValue> AsUnbufferedParallel<TValue>(this IEnumerable<TValue> elements)
		{
			return elements.AsParallel().WithMergeOptions(ParallelMergeOptions.NotBuffered);
		}

		/// <summary>
		/// Randomizes the order of elements in a enumerable. Slightly biased.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <returns></returns>
		public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source)
		{
			// OrderBy computes one random key per element and sorts by it, so each call gives a
			// new order. The keys come from the shared Platform.random.
			return source.OrderBy(item => Platform.random.Next());
		}

		/// <summary>
		/// DefaultIfEmpty makes an empty source average to 0.0 instead of throwing.
		/// </summary>
		public static double AverageOrDefault<TValue>(this IEnumerable<TValue> source, Func<TValue, double> selector)
		{
			return source.Select(selector).DefaultIfEmpty(0.0).Average();
		}

		// Converts to HashSet regardless if null or not, so you don't have to check on the calling side
		public static HashSet<TValue> ToHashSet<TValue>(this IEnumerable<TValue> source)
		{
			return new HashSet<TValue>(source ?? Enumerable.Empty<TValue>());
		}

		/// <summary>
		/// Lets callers loop over a possibly null sequence without a null check.
		/// </summary>
		[NotNull]
		public static IEnumerable<TValue> ToEnumerableOrEmpty<TValue>([CanBeNull] this IEnumerable<TValue> source)
		{
			return source ?? Enumerable.Empty<TValue>();
		}
		#endregion

		#region Collections

		/// <summary>
		/// Splits the collection into consecutive lists of at most partitionSize elements.
		/// </summary>
		public static IEnumerable<List<TValue>> Partition<TValue>(this IEnumerable<TValue> source, int partitionSize)
		{
			// Because this is an iterator, the size check runs on the first MoveNext and not at
			// the call.
			if (partitionSize <= 0)
				throw new ArgumentException("Partition size must be a positive number!");

			// All chunks share one enumerator. ToList forces each chunk before the next Take, so 5
			// items with size 2 give [2 items], [2 items], [1 item], and then an empty chunk ends
			// the loop.
			using (var enumerator = source.GetEnumerator())
			{
				List<TValue> lastElementsTaken;
				do
				{
					lastElementsTaken = enumerator.Take(partitionSize).ToList();
					if (lastElementsTaken.Count > 0)
						yield return lastElementsTaken;
				}
				while (lastElementsTaken.Count > 0);
			}
		}

		public static IEnumerable<TValue> Flatten<TValue>(this IEnumerable<IEnumerable<TValue>> source)
		{
			foreach (var collection in source)
				foreach (var element in collection)
					yield return element;
		}

		/// <summary>
		/// The order of the loop test matters: i &lt; count is checked before MoveNext, so an
		/// element is never pulled and then dropped at the end of a chunk. Partition relies on
		/// this. The negative check is deferred until enumeration.
		/// </summary>
		public static IEnumerable<TValue> Take<TValue>(this IEnumerator<TValue> enumerator, int count)
		{
			if (count < 0)
				throw new ArgumentException("Negative count", "count");

			for (var i = 0; i < count && enumerator.MoveNext(); i++)
				yield return enumerator.Current;
		}

		/// <summary>
		/// Consumes the rest of the enumerator. Afterwards it is at its end.
		/// </summary>
		public static int Count<TValue>(this IEnumerator<TValue> enumerator)
		{
			var count = 0;
			while (enumerator.MoveNext())
				count++;

			return count;
		}

		/// <summary>
		/// The result of MoveNext is ignored, so past the end this returns whatever Current then
		/// holds.
		/// </summary>
		public static TValue Next<TValue>(this IEnumerator<TValue> enumerator)
		{
			enumerator.MoveNext();
			return enumerator.Current;
		}

		public static void ForEach<TValue>(this IEnumerable<TValue> enumerable, [InstantHandle] Action<TValue> action)
		{
			foreach (var element in enumerable)
				action(element);
		}

		/// <summary>
		/// Replaces an element in a collection at given index. Same syntax as ImmutableList.
		/// </summary>
		[DebuggerHidden]
		public static IEnumerable<TValue> ReplaceAt<TValue>(this IEnumerable<TValue> collection, int idx, Func<TValue, TValue> updater)
		{
			using (var enumerator = collection.GetEnumerator())
			{
				var currentIdx = 0;
				while (enumerator.MoveNext())
				{
					if (currentIdx == idx)
						yield return updater(enumerator.Current);
					else
						yield return enumerator.Current;
					currentIdx++;
				}
			}
		}

		/// <summary>
		/// Lazily appends one value after the existing elements.
		/// </summary>
		[DebuggerHidden]
		public static IEnumerable<TValue> Concat<TValue>(this IEnumerable<TValue> values, TValue newValue)
		{
			foreach (var value in values)
				yield return value;
			yield return newValue;
		}

		/// <summary>
		/// Also true for a null sequence, because the predicate overload returns true when values
		/// is null.
		/// </summary>
		public static bool None<TValue>(this IEnumerable<TValue> values)
		{
			return values.None(ignored => true);
		}

		public static bool None<TValue>(this IEnumerable<TValue> values, Func<TValue, bool> predicate)
		{
			return values == null || !values.Any(predicate);
		}

		/// <summary>
		/// The cast picks the Enumerable.Except overload. Without it, the array would bind to this
		/// params method again and recurse.
		/// </summary>
		public static IEnumerable<TValue> Except<TValue>(this IEnumerable<TValue> values, params TValue[] exceptValues)
		{
			return values.Except((IEnumerable<TValue>)exceptValues);
		}

		/// <summary>
		/// Null entries are skipped. After disposal the collection is cleared so no disposed
		/// objects stay in it.
		/// </summary>
		public static void DisposeAll<TValue>(this ICollection<TValue> elements) where TValue : IDisposable
		{
			foreach (var element in elements)
			{
				if (element != null)
					element.Dispose();
			}
			elements.Clear();
		}

		/// <summary>
		/// Returns null instead of throwing for an index below 0 or at or beyond Count, which is
		/// why TValue must be a reference type.
		/// </summary>
		public static TValue TryGetElementAt<TValue>(this IList<TValue> elements, int index) where TValue : class
		{
			return index < elements.Count && index >= 0 ? elements[index] : null;
		}

		public static ParallelQuery<TValue> AsOrderedBalancedParallel<TValue>(this IList<TValue> list)
		{
			// The NoBuffering partitioner hands out elements one at a time, which balances uneven
			// work. AsOrdered keeps results in list order.
			return System.Collections.Concurrent.Partitioner.Create(list, EnumerablePartitionerOptions.NoBuffering).AsParallel().AsOrdered();
		}
		#endregion

		#region Dictionaries

		/// <summary>
		/// Adds pairs one by one. On a duplicate key the dictionary's Add throws, and pairs added
		/// before that stay in.
		/// </summary>
		public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			foreach (var item in items)
				dictionary.Add(item);
		}

		/// <summary>
		/// Use only when you are absolutely sure the dictionary will not be used again.
		/// </summary>
		public static void ExpensiveRemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, TValue, bool> predicate)
		{
			// Removing keys while enumerating dictionary.Keys would invalidate the enumerator, so
			// the loop runs over a copied key list and looks each value up again.
			foreach (var key in dictionary.Keys.ToList()) // By calling ToList() we are creating a copy, which will live until we're done with the foreach
			{
				if (predicate(key, dictionary[key]))
					dictionary.Remove(key);
			}
		}

		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			if (dictionary.TryGetValue(key, out value))
				return value;
			return defaultValue;
		}

		/// <summary>
		/// If the dictionary is a ConcurrentDictionary, then use TryAdd if you need some optimization
		/// </summary>
		[DebuggerHidden]
		public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, [InstantHandle] Func<TValue> generator)
		{
			// A ConcurrentDictionary uses its own atomic GetOrAdd. There, generator may run more
			// than once under contention, but only one value is stored.
			var cDictionary = dictionary as ConcurrentDictionary<TKey, TValue>;
			if (cDictionary != null)
				return cDictionary.GetOrAdd(key, ignored => generator());

			// For other dictionaries the lookup and the Add are two separate steps, so concurrent
			// callers need outside locking.
			TValue value;
			if (dictionary.TryGetValue(key, out value))
				return value;

			value = generator();
			dictionary.Add(key, value);

			return value;
		}

		public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
		{
			// Discards the removed value for callers that only need to know whether the key was
			// present.
			TValue removedDummy;
			return dictionary.TryRemove(key, out removedDummy);
		}

		public static int FindLastIndex<T>(this IReadOnlyList<T> readOnlyList, Predicate<T> match)
		{
			// Scans from the end, so the first hit is the last match. Returns -1 when nothing
			// matches or the list is empty.
			for (var i = readOnlyList.Count - 1; i >= 0; i--) // Yes this is O(n)
			{
				if (match(readOnlyList[i]))
					return i;
			}
			return -1;
		}

		/// <returns>Intersecting items aggregated into the returned Dictionary. The entries are removed from the two Dictionaries given as input parameters.</returns>
		public static Dictionary<TKey, TValue> IntersectAndExcept<TKey, TValue>(this Dictionary<TKey, TValue> dict1, Dictionary<TKey, TValue> dict2, Func<TValue, TValue, TValue> intersectingElementSelector)
		{
			var intersection = new Dictionary<TKey, TValue>(); // Intersection is aggregated into this Dictionary
			foreach (var dict1Pair in dict1)
			{
				if (dict2.ContainsKey(dict1Pair.Key))
				{
					var aggregation = intersectingElementSelector(dict1[dict1Pair.Key], dict2[dict1Pair.Key]);
					intersection.Add(dict1Pair.Key, aggregation);
				}
			}


			// Removal happens in a second loop because changing dict1 while enumerating it in the
			// first loop would throw.
			foreach (var intersectionPair in intersection)
			{
				dict1.Remove(intersectionPair.Key);
				dict2.Remove(intersectionPair.Key);
			}

			return intersection;
		}
		#endregion

		#region Reflection

		public static bool IsJallatiaAssembly(this Assembly assembly)
		{
			// The test is by substring for some names and by prefix for others, on the assembly's
			// full name. A null assembly gives false.
			return assembly != null && (assembly.FullName.Contains("Jallatia") // This covers most of our namespaces actually, as Jallatia is a substring in any concatenation of SolvoVia
			                            || assembly.FullName.Contains("Execute") || assembly.FullName.StartsWith("Authentication") || assembly.FullName.StartsWith("Synchronization") 
			                            || assembly.FullName.StartsWith("ServerBackend") || assembly.FullName.StartsWith("ExternalApi") || assembly.FullName.StartsWith("VideoLearningPlatform"));
		}

		/// <summary>
		/// Checks the assembly that declares the type. A null type gives false.
		/// </summary>
		public static bool IsJallatiaAssembly(this Type type)
		{
			return type != null && type.GetTypeInfo().Assembly.IsJallatiaAssembly();
		}

		/// <summary>
		/// Produces "Namespace.Type, AssemblyName", without the version, culture and key parts of
		/// AssemblyQualifiedName.
		/// </summary>
		public static string GetShortAssemblyQualifiedName(this Type type)
		{
			return type.FullName + ", " + type.GetTypeInfo().Assembly.GetName().Name;
		}

		/// <summary>
		/// Walks the class chain from type upward and stops before object. For an interface
		/// baseType, each level's implemented interfaces are searched for a constructed generic
		/// whose definition is baseType, so List&lt;int&gt; with typeof(IList&lt;&gt;) is true. For
		/// a class, a level matches when its own generic definition equals baseType. baseType is
		/// compared with generic definitions, so it must be an open generic for a match.
		/// </summary>
		public static bool ImplementsGeneric(this Type type, Type baseType)
		{
			var objType = typeof(object).GetTypeInfo();
			for (var typeInfo = type.GetTypeInfo(); typeInfo != null && !Equals(typeInfo, objType); typeInfo = typeInfo.BaseType == null ? null : typeInfo.BaseType.GetTypeInfo())
			{
				if (baseType.GetTypeInfo().IsInterface)
				{
					var hasAnyMatchingInterfaceType = typeInfo.ImplementedInterfaces.Where(interfaceType => interfaceType.IsConstructedGenericType).Any(t => t.GetGenericTypeDefinition() == baseType);
					if (hasAnyMatchingInterfaceType)
						return true;
				}
				else if (typeInfo.IsGenericType && typeInfo.GetGenericTypeDefinition() == baseType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns all interfaces that match the given type (which may be generic, used as filter)
		/// </summary>
		public static IEnumerable<TypeInfo> ImplementedInterfacesOfType(this TypeInfo type, Type interfaceType)
		{
			var interfaceTypeInfo = interfaceType.GetTypeInfo();
			if (interfaceType.GetTypeInfo().IsInterface)
			{
				// Interfaces list all their inherited interfaces, so instead of manually searching inheritance this is simple
				if (!interfaceTypeInfo.IsGenericTypeDefinition)
					return type.ImplementedInterfaces.Concat(type.AsType()).Where(i => interfaceType.GetTypeInfo().IsAssignableFrom(i.GetTypeInfo())).Select(i => i.GetTypeInfo());

				// Interface is generic, get the definition and match to that
				return type.ImplementedInterfaces.Concat(type.AsType()).Where(i => i.GetTypeInfo().IsGenericType).Where(i => interfaceTypeInfo.IsGenericTypeDefinition ? i.GetTypeInfo().GetGenericTypeDefinition() == interfaceType : interfaceType.GetTypeInfo().IsAssignableFrom(i.GetTypeInfo())).Select(t => t.GetTypeInfo());
			}

			// Find the base type of the interface if it's generic
			for (Type current = type.AsType(); current != null; current = current.GetTypeInfo().BaseType)
			{
				if (interfaceTypeInfo.IsGenericTypeDefinition)
				{
					if (current.GetTypeInfo().IsGenericType && current.GetTypeInfo().GetGenericTypeDefinition() == interfaceTypeInfo.GetGenericTypeDefinition())
						return new[] {current.GetTypeInfo()};
				}
				else if (current == interfaceType)
					return new[] {current.GetTypeInfo()};
			}
			// No matching base class gives an empty array rather than null.
			return new TypeInfo[0];
		}

		/// <summary>
		/// Lazily yields the type (when includeSelf) and then each base type in turn, ending with
		/// object for classes.
		/// </summary>
		public static IEnumerable<TypeInfo> GetBaseTypes(this Type type_, bool includeSelf)
		{
			var type = type_.GetTypeInfo();
			if (includeSelf)
				yield return type;

			for (var t = type; t.BaseType != null; t = t.BaseType.GetTypeInfo())
				yield return t.BaseType.GetTypeInfo();
		}

		#endregion

		/// <summary>
		/// Matches the naming pattern C# anonymous types carry: a non-public generic type whose
		/// name starts with "&lt;&gt;" and contains "AnonymousType".
		/// </summary>
		public static bool IsAnonymous(this FastType type)
		{
			return type.IsGenericType && type.Name.Contains("AnonymousType") && type.Name.StartsWith("<>") && type.Attributes.HasFlag(TypeAttributes.NotPublic);
		}

		#region Stream

		[DebuggerHidden]
		public static void Write(this Stream stream, byte[] buffer)
		{
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Compares Length with Position, so the stream must support seeking or Length throws.
		/// </summary>
		[DebuggerHidden]
		public static bool IsEof(this Stream stream)
		{
			return stream.Length == stream.Position;
		}

		/// <summary>
		/// leaveOpen keeps the caller's stream open when the overload below disposes the reader.
		/// The reader uses a 128 KB buffer, reads UTF-8 and does not detect byte order marks.
		/// </summary>
		[DebuggerHidden]
		public static IEnumerable<string> ReadLines(this Stream stream, bool logPosition = false)
		{
			using (var streamReader = new StreamReader(stream, Encoding.UTF8, false, 128 * 1024, leaveOpen: true))
				foreach (var line in streamReader.ReadLines(logPosition))
					yield return line;
		}

		/// <summary>
		/// The enumerator owns the reader and disposes it when reading ends or the consumer stops
		/// early.
		/// </summary>
		[DebuggerHidden]
		public static IEnumerable<string> ReadLines(this StreamReader streamReader, bool logPosition = false)
		{
			using (streamReader)
			{
				while (true)
				{
					var line = streamReader.ReadLine();
					if (line == null)
						break;

					// The logged share is Position over Length of the base stream. Position moves
					// with buffered reads, so it runs ahead of the lines returned and needs a
					// seekable stream.
					if (logPosition)
						Logger.Debug("Reading stream: {0:P}", (float)streamReader.BaseStream.Position / streamReader.BaseStream.Length);

					yield return line;
				}
			}
		}

		#endregion

		#region IComparer

		/// <summary>
		/// Negates each comparison to invert sort order: a comparison that gave -1 now gives 1.
		/// </summary>
		[DebuggerHidden]
		public static IComparer<TKey> Reverse<TKey>(this IComparer<TKey> comparer)
		{
			return Comparer<TKey>.Create((a, b) => -comparer.Compare(a, b));
		}

		#endregion

		#region Stopwatch

		/// <summary>
		/// Converts raw ticks to fractional milliseconds: with a Frequency of 10,000,000, 12,345
		/// ticks give 1.2345 ms, where ElapsedMilliseconds would give 1.
		/// </summary>
		[DebuggerHidden]
		public static double ElapsedMillisecondsDouble(this Stopwatch stopwatch)
		{
			return 1000.0 * stopwatch.ElapsedTicks / Stopwatch.Frequency;
		}

		#endregion

		#region HashSet

		/// <summary>
		/// A null elements sequence is ignored. Duplicates are dropped by the set.
		/// </summary>
		[DebuggerHidden]
		public static void AddRange<TValue>(this HashSet<TValue> hashSet, IEnumerable<TValue> elements)
		{
			if (elements == null)
				return;

			foreach (var element in elements)
				hashSet.Add(element);
		}

		[DebuggerHidden]
		public static void RemoveRange<TValue>(this HashSet<TValue> hashSet, IEnumerable<TValue> elements)
		{
			foreach (var element in elements)
				hashSet.Remove(element);
		}

		#endregion

		/// <summary>
		/// Returns defaultValue (null unless given) for a null object, otherwise the object's own
		/// ToString.
		/// </summary>
		[DebuggerHidden]
		public static string ToStringOrDefault(this object obj, string defaultValue = null)
		{
			if (obj == null)
				return defaultValue;

			return obj.ToString();
		}

		#region Common error handling

		/// <summary>
		/// The condition is passed with both the caller's message and a default message with
		/// arguments, so the public Assert helpers only build those arguments.
		/// </summary>
		[DebuggerHidden]
		[StringFormatMethod("defaultMessage"), AssertionMethod]
		static void AssertImpl([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string customMessage, object[] customMessageArgs, string defaultMessage, params object[] defaultMessageArgs)
		{
			// Just a helper method for all Assert methods to funnel through to reduce code duplication
		}

		/// <summary>
		/// Returns obj unchanged so it can be checked in the middle of an expression. The default
		/// message names the type and the value.
		/// </summary>
		[DebuggerHidden]
		[StringFormatMethod("message")]
		public static TObject Assert<TObject>(this TObject obj, Func<TObject, bool> condition, string message = null, params object[] args)
		{
			AssertImpl(condition(obj), message, args, "The condition failed for {0} {1}", typeof(TObject).Name, obj);
			return obj;
		}

		[DebuggerHidden]
		[StringFormatMethod("message"), NotNull]
		public static TObject AssertNotNull<TObject>(this TObject obj, string message = null, params object[] args)
		{
			AssertImpl(obj != null, message, args, "This {0} should not be null", typeof(TObject).Name);
			return obj;
		}

		/// <summary>
		/// Hands the value to the function and returns its result, so a transformation can follow a
		/// member chain: count.Pipe(c => c + 1).
		/// </summary>
		public static TResult Pipe<TValue, TResult>(this TValue value, Func<TValue, TResult> function)
		{
			return function(value);
		}

		#region Task extensions

		/// <summary>
		/// Registers an OnlyOnFaulted continuation. Reading t.Exception marks the fault observed.
		/// The handler receives the AggregateException, and callers are not blocked or notified.
		/// </summary>
		public static void SuppressUnhandledExceptions(this Task task, Action<Exception> exceptionHandler = null)
		{
			task.ContinueWith(t =>
			{
				var exception = t.Exception; // Just access the Exception to avoid raising the exception again
				if (exceptionHandler != null)
					exceptionHandler(exception);
			}, TaskContinuationOptions.OnlyOnFaulted);
		}
		#endregion

		#endregion

		#region ExpandoObject

		/// <summary>
		/// This method is useful as ExpandoObject implements IDictionary only explicitly and thus cannot use the ContainsKey method directly
		/// </summary>
		public static bool ContainsKey(this ExpandoObject obj, string key)
		{
			return ((IDictionary<string, object>)obj).ContainsKey(key);
		}
		#endregion

		#region DateTime

		/// <summary>
		/// The two formats differ only in the ".fff" milliseconds part. Both are used with the
		/// invariant culture below.
		/// </summary>
		private const string JallatiaDbDateFormat = "yyyy-MM-dd HH:mm:ss.fff";
		private const string JallatiaDbDateFormatWithoutMs = "yyyy-MM-dd HH:mm:ss";

		/// <param name="includeMilliseconds">Must be the same for all platforms!</param>
		public static string ToInvariantCultureString(this DateTime dateTime, bool includeMilliseconds)
		{
			var format = includeMilliseconds ? JallatiaDbDateFormat : JallatiaDbDateFormatWithoutMs;
			return dateTime.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// No culture is passed, so the current culture formats the value.
		/// </summary>
		public static string ToJallatiaDateString(this DateTime date)
		{
			return date.ToString("yyyy-MM-dd");
		}

		public static string ToFileNameString(this DateTime date)
		{
			return date.ToString("yyyy-MM-dd_HH-mm");
		}

		/// <summary>
		/// Not an extension method. ParseExact returns an Unspecified kind, so the value is rebuilt
		/// with the requested kind. The format has no seconds, so seconds are always 0.
		/// </summary>
		public static DateTime FromFileNameString(string dateStr, DateTimeKind kind = DateTimeKind.Utc)
		{
			var date = DateTime.ParseExact(dateStr, "yyyy-MM-dd_HH-mm", CultureInfo.InvariantCulture);
			return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, kind);
		}

		/// <summary>
		/// True only for zero ticks, the same value as DateTime.MinValue and default(DateTime).
		/// </summary>
		public static bool IsZero(this DateTime dateTime)
		{
			return dateTime == new DateTime(0);
		}

		/// <summary>
		/// Subtracts the ticks past the last whole second, which also removes sub-millisecond
		/// ticks. A remainder of 1,234,567 ticks is taken off.
		/// </summary>
		public static DateTime WithoutMilliseconds(this DateTime dateTime)
		{
			return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
		}
		#endregion

		#region TryParse

		/// <summary>
		/// Null, whitespace, or text long.TryParse rejects (including values outside the long
		/// range) all give defaultValue.
		/// </summary>
		public static long ToLong(this string str, long defaultValue = 0L)
		{
			long parsedValue;
			return !string.IsNullOrWhiteSpace(str) && long.TryParse(str, out parsedValue) ? parsedValue : defaultValue;
		}

		/// <summary>
		/// Parses as long and casts the result to int.
		/// </summary>
		public static int ToInt(this string str, int defaultValue = 0)
		{
			return (int)str.ToLong(defaultValue);
		}

		#endregion

		/// <summary>
		/// The task's result passed through the selector once the task completes.
		/// </summary>
		public static async Task<TResult> Then<TValue, TResult>(this Task<TValue> task, Func<TValue, TResult> selector)
		{
			// ConfigureAwait(false) lets the selector run on any thread instead of the captured
			// context.
			return selector(await task.ConfigureAwait(false));
		}

		#region Task timeout

		/// <summary>
		/// Races the task against a delay. Awaiting the winner rethrows the task's exception if it
		/// faulted first, and otherwise finishes without error. The return value is true only when
		/// the delay won.
		/// </summary>
		async static Task<bool> TaskTimedOut(Task task, TimeSpan timeout)
		{
			var timeoutTask = Task.Delay(timeout);

			var result = await Task.WhenAny(task, timeoutTask).ConfigureAwait(false);
			await result.ConfigureAwait(false); // Use the inner result to rethrow potential Exceptions

			return result == timeoutTask;
		}

		/// <summary>
		/// This is a "watchdog" method. If you set the timeout too short your Task will be killed before it has had time to complete.
		/// This method will always swallow exceptions from the continued task, else we might get tons of UnobservedTaskExceptions
		/// Always do this instead of Task.Wait unless you're 1000% sure the Task is never going to hang (e.g. run to conclution normally)
		/// When a debugger is attached, the timeout is ignored
		/// </summary>
		public async static Task WithTimeout(this Task task, TimeSpan timeout)
		{
			// The stopwatch supplies the elapsed figure in the timeout message, for example
			// "5003/5000ms elapsed".
			var stopwatch = Stopwatch.StartNew();

			if (AlpDebug.IsDebuggerAttached) // Don't timeout if we're debugging
			{
				// Use the task's result to rethrow potential Exceptions
				await task.ConfigureAwait(false);
				return;
			}

			// On timeout the original task keeps running. The handler logs any fault it throws
			// later, and then the caller gets a TimeoutException.
			if (await TaskTimedOut(task, timeout).ConfigureAwait(false))
			{
				task.SuppressUnhandledExceptions(e => Logger.Error("A task that previously timed out has thrown an exception: {0}", e.ToShortString()));
				throw new TimeoutException("Asynchronous operation timed out: " + stopwatch.ElapsedMilliseconds + "/" + timeout.TotalMilliseconds + "ms elapsed");
			}
		}

		/// <summary>
		/// The first await throws on timeout or fault. By the second await the task has finished,
		/// so its result is returned right away.
		/// </summary>
		public static async Task<TResult> WithTimeout<TResult>(this Task<TResult> task, TimeSpan timeout)
		{
			await task.WithTimeout(timeout).ConfigureAwait(false);
			return await task.ConfigureAwait(false);
		}

		/// <summary>
		/// If the task is cancelled, the exception is caught.
		/// </summary>
		public static async Task IgnoreCancel(this Task task)
		{
			try
			{
				await task.ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				// Ignored
			}
		}

		/// <summary>
		/// A cancelled task yields default(TResult), for example null or 0, instead of throwing.
		/// </summary>
		public static async Task<TResult> IgnoreCancelAndDefault<TResult>(this Task<TResult> task)
		{
			try
			{
				return await task.ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				return default(TResult);
			}
		}

		/// <summary>
		/// The returned continuation completes whatever the outcome. Success logs messageOnSuccess,
		/// a fault logs status and exception, and cancellation logs nothing.
		/// </summary>
		public static Task ExecuteAsNonCritical(this Task task, string messageOnSuccess, string messageOnFail)
		{
			return task.ContinueWith(t =>
			{
				if (t.Status == TaskStatus.RanToCompletion)
					Logger.Info(messageOnSuccess);
				else if (t.IsFaulted)
					Logger.Error("Failed to execute: {0}. Status: {1}. Exception: {2}.", messageOnFail, t.Status, t.Exception);
			});
		}

		#endregion

		public static void NoAwait(this Task task) // Just to avoid resharper's "Await Task or assign it to a field..."
		{
			// Do nothing (noop)
		}

		/// <summary>
		/// Writes the whole array from offset 0.
		/// </summary>
		public static Task WriteAsync(this Stream stream, byte[] bytes)
		{
			return stream.WriteAsync(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Rebuilds a Dictionary from key/value pairs. Duplicate keys throw ArgumentException from
		/// Enumerable.ToDictionary.
		/// </summary>
		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> values)
		{
			return values.ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		/// <summary>
		/// FastType names are routed through their Type, so both kinds format the same way.
		/// </summary>
		public static string GetFriendlyName(this FastType type)
		{
			return type.GetFriendlyName(true);
		}

		public static string GetFriendlyName(this FastType type, bool includeNamespace)
		{
			return type.AsType().GetFriendlyName(includeNamespace);
		}

		public static string GetFriendlyName(this Type type)
		{
			return type.GetFriendlyName(true);
		}

		/// <summary>
		/// Common primitives get C# keywords, and string returns "String". Other types fall through
		/// to reflection names.
		/// </summary>
		public static string GetFriendlyName(this Type type, bool includeNamespace)
		{
			if (type == typeof(int))
				return "int";
			if (type == typeof(short))
				return "short";
			if (type == typeof(byte))
				return "byte";
			if (type == typeof(bool))
				return "bool";
			if (type == typeof(long))
				return "long";
			if (type == typeof(float))
				return "float";
			if (type == typeof(double))
				return "double";
			if (type == typeof(decimal))
				return "decimal";
			if (type == typeof(string))
				return "String";

			// Builds the namespace prefix from FullName: "+" for nested types becomes ".", the
			// text up to the first "`" is kept, and then the text before the last "." is kept. For
			// List<int>, FullName becomes "System.Collections.Generic.List", giving the prefix
			// "System.Collections.Generic.". For Ns.Outer+Inner it gives "Ns.Outer.".
			var namespacePrefix = includeNamespace ? type.FullName.Replace('+', '.').Substring("", "`").Substring("", ".", false, true) + "." : "";
			// Generic names lose their "`1" arity suffix and list each argument recursively with
			// the same namespace setting, so List<int> gives
			// "System.Collections.Generic.List<int>".
			if (type.GetTypeInfo().IsGenericType)
				return namespacePrefix + type.Name.Split('`')[0] + "<" + string.Join(", ", type.GenericTypeArguments.Select(t => t.GetFriendlyName(includeNamespace)).ToArray()) + ">";

			return namespacePrefix + type.Name;
		}

		/// <summary>
		/// Compares byte by byte from each stream's current position and consumes both. Streams of
		/// different length differ because one returns -1 while the other still returns a byte. The
		/// same instance, or two nulls, counts as equal.
		/// </summary>
		public static bool DeepEqual(this Stream first, Stream second)
		{
			if (first == second)
				return true;
			if (first == null || second == null)
				return false;

			int firstByte;
			do
			{
				firstByte = first.ReadByte();
				var secondByte = second.ReadByte();
				if (firstByte != secondByte)
					return false;
			}
			while (firstByte != -1);
			return true;
		}

		/// <summary>
		/// Copies in 64 KB blocks and reports progress after each block. Length is read only once
		/// for the percentage. If Length throws, as on non-seekable streams, length stays 1 and
		/// progress is given in bytes instead.
		/// </summary>
		public static long CopyTo(this Stream source, Stream target, Action<string> progressReport)
		{
			int bytesRead;
			var buffer = new byte[65536];
			var totalBytes = 0L;
			var length = 1L;
			try
			{
				length = Math.Max(source.Length, 1L);
			}
			catch (Exception e)
			{
				Logger.Info("Could not determine stream length: {0} {1}", e.GetType().FullName, e.Message);
			}

			while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
			{
				totalBytes += bytesRead;
				target.Write(buffer, 0, bytesRead);
				// A length of 1 also covers empty and one-byte streams because of Math.Max.
				// Otherwise, 65,536 of 200,000 bytes report "32%".
				if (length == 1L)
					progressReport(totalBytes + " bytes");
				else
					progressReport(100L * totalBytes / length + "%");
			}
			return totalBytes;
		}

		/// <summary>
		/// The first element with the smallest key; throws on an empty source.
		/// </summary>
		public static TValue MinBy<TValue, TKey>(this IEnumerable<TValue> source, Func<TValue, TKey> keySelector)
		{
			// The strict less-than keeps the earlier element on ties. Aggregate without a seed
			// throws InvalidOperationException on an empty source.
			var comparer = Comparer<TKey>.Default;
			return source.Aggregate((best, next) => comparer.Compare(keySelector(next), keySelector(best)) < 0 ? next : best);
		}

		/// <summary>
		/// The first element with the largest key; throws on an empty source.
		/// </summary>
		public static TValue MaxBy<TValue, TKey>(this IEnumerable<TValue> source, Func<TValue, TKey> keySelector)
		{
			// The strict greater-than keeps the earlier element on ties.
			var comparer = Comparer<TKey>.Default;
			return source.Aggregate((best, next) => comparer.Compare(keySelector(next), keySelector(best)) > 0 ? next : best);
		}

		public static void Swap<TValue>(this IList<TValue> list, int firstIndex, int secondIndex)
		{
			var first = list[firstIndex];
			list[firstIndex] = list[secondIndex];
			list[secondIndex] = first;
		}

		/// <summary>
		/// Drops only consecutive repeats, so [1, 1, 2, 1] gives [1, 2, 1]. isFirst makes sure the
		/// first element is yielded even when it equals default(TValue).
		/// </summary>
		public static IEnumerable<TValue> Uniq<TValue>(this IEnumerable<TValue> source)
		{
			var isFirst = true;
			var previous = default(TValue);
			foreach (var value in source)
			{
				if (isFirst || !EqualityComparer<TValue>.Default.Equals(value, previous))
					yield return value;
				previous = value;
				isFirst = false;
			}
		}

		/// <summary>
		/// Follows InnerException down to the last exception in the chain. Only the first inner
		/// exception of an AggregateException is followed.
		/// </summary>
		public static Exception GetInnermostException(this Exception e)
		{
			while (e.InnerException != null)
				e = e.InnerException;
			return e;
		}

		/// <summary>
		/// Builds 64 random bits from two Next calls, each shifted into 0 to 2^32 - 2 by
		/// subtracting int.MinValue, then takes the remainder by the range width. Results lie in
		/// [min, max), so min 10 and max 20 give 10 to 19.
		/// </summary>
		public static long Next(this Random rnd, long min, long max)
		{
			var result = (ulong)((long)rnd.Next(int.MinValue, int.MaxValue) - int.MinValue);
			result <<= 32;
			result |= (ulong)((long)rnd.Next(int.MinValue, int.MaxValue) - int.MinValue);
			result %= (ulong)(max - min);
			return min + (long)result;
		}

		/// <summary>
		/// Lazily yields the first element for each key. HashSet.Add returns false for keys already
		/// seen, so later duplicates are skipped.
		/// </summary>
		public static IEnumerable<TValue> DistinctBy<TValue, TDistinctBy>(this IEnumerable<TValue> source, Func<TValue, TDistinctBy> selector)
		{
			var alreadyAdded = new HashSet<TDistinctBy>();
			foreach (var value in source)
			{
				if (alreadyAdded.Add(selector(value)))
					yield return value;
			}
		}

		/// <summary>
		/// Scans the whole source for elements matching the predicate, or every element when it is
		/// null. When a second match appears, AlpDebug.VerifyFails gets the check, and if it
		/// returns true the loop stops and keeps the first match. With no match the result is def,
		/// and the emptiness check runs only when verifyFoundSomething is set.
		/// </summary>
		static TValue VerifySingleImpl<TValue>(this IEnumerable<TValue> source, [CanBeNull] Func<TValue, bool> predicate, TValue def, bool verifyFoundSomething)
		{
			var found = false;
			var result = def;
			foreach (var value in source)
			{
				if (predicate == null || predicate(value))
				{
					if (AlpDebug.VerifyFails(!found, string.Format("Sequence contains more than one matching element: {0}", source)))
						break;
					found = true;
					result = value;
				}
			}
			if (verifyFoundSomething)
				AlpDebug.Verify(found, string.Format("Sequence contains no matching elements: {0}", source));
			return result;
		}

		/// <summary>
		/// Verifies that exactly one element matches and returns default(TValue) when none is
		/// found.
		/// </summary>
		public static TValue VerifySingle<TValue>(this IEnumerable<TValue> source, Func<TValue, bool> predicate = null)
		{
			return source.VerifySingleImpl(predicate, default(TValue), true);
		}

		/// <summary>
		/// Same scan, but no match is allowed and returns def.
		/// </summary>
		public static TValue VerifySingleOrDefault<TValue>(this IEnumerable<TValue> source, Func<TValue, bool> predicate = null, TValue def = default(TValue))
		{
			return source.VerifySingleImpl(predicate, def, false);
		}

		/// <summary>
		/// Formats as "[friendly type name] message". A null exception gives "".
		/// </summary>
		public static string ToShortString(this Exception e)
		{
			if (e == null)
				return "";
			return "[" + e.GetFastType().GetFriendlyName() + "] " + e.Message;
		}

		/// <summary>
		/// Windows maps to Test and None maps to Web. Any other platform value throws
		/// NotSupportedException.
		/// </summary>
		public static UserOrigin ToUserOrigin(this Platform.PlatformType platformType)
		{
			switch (platformType)
			{
				case Platform.PlatformType.iOS:
					return UserOrigin.iOS;
				case Platform.PlatformType.Android:
					return UserOrigin.Android;
				case Platform.PlatformType.Windows:
					return UserOrigin.Test;
				case Platform.PlatformType.None:
					return UserOrigin.Web;
				default:
					throw new NotSupportedException(string.Format("This PlatformType is not supported: {0}", platformType));
			}
		}

		/// <summary>
		/// Walks backward from Last while counting the index down from Count - 1, so the first hit
		/// is the last position. defaultIndex is returned when nothing matches.
		/// </summary>
		public static int LastIndexOf<TValue>(this LinkedList<TValue> source, TValue value, int defaultIndex = -1)
		{
			var node = source.Last;
			var index = source.Count - 1;
			while (node != null)
			{
				if (Equals(node.Value, value))
					return index;
				node = node.Previous;
				index--;
			}
			return defaultIndex;
		}

		/// <summary>
		/// Static Equals handles null on either side, so a null value can be searched for.
		/// </summary>
		public static int IndexOf<TValue>(this IEnumerable<TValue> source, TValue value, int defaultIndex = -1)
		{
			return source.IndexOf(new Predicate<TValue>(v => Equals(v, value)), defaultIndex);
		}

		/// <summary>
		/// Returns the position of the first match, or defaultIndex. It stops as soon as a match is
		/// found, so the rest of the source is not enumerated.
		/// </summary>
		public static int IndexOf<TValue>(this IEnumerable<TValue> source, Predicate<TValue> predicate, int defaultIndex = -1)
		{
			var index = 0;
			foreach (var value in source)
			{
				if (predicate(value))
					return index;
				index++;
			}
			return defaultIndex;
		}

		/// <summary>
		/// Clamps the value: 15 with a 0 to 10 range gives 10. If minInclusive exceeds
		/// maxInclusive, maxInclusive wins because Min is applied last.
		/// </summary>
		public static int BringBetween(this int value, int minInclusive, int maxInclusive)
		{
			return Math.Min(Math.Max(value, minInclusive), maxInclusive);
		}

		/// <summary>
		/// Out-of-range indexes read the first or last element. An empty list clamps to -1, and the
		/// indexer throws.
		/// </summary>
		public static TValue BoundedGet<TValue>(this IList<TValue> col, int index)
		{
			return col[index.BringBetween(0, col.Count - 1)];
		}

		/// <summary>
		/// Binary search for the lower bound in an ascending list. For [1, 3, 3, 7] and key 3, the
		/// range narrows from 0 to 4, to 0 to 2, to 0 to 1, then low becomes 1, so it returns 1. A
		/// key above every element returns Count.
		/// </summary>
		public static int FirstIndexGreaterThanOrEqualTo<TValue>(this IList<TValue> sortedCollection, TValue key) where TValue : IComparable<TValue>
		{
			var low = 0;
			var high = sortedCollection.Count;
			while (high > low)
			{
				var middle = (low + high) / 2;
				if (sortedCollection[middle].CompareTo(key) >= 0)
					high = middle;
				else
					low = middle + 1;
			}
			return high;
		}

		#region Byte reading

		/// <summary>
		/// Copies each chunk into the list before the next read, which is required because
		/// ReadBytes reuses one buffer.
		/// </summary>
		public static byte[] ReadAllBytes(this Stream stream)
		{
			var list = new List<byte>();
			foreach (var byteChunk in stream.ReadBytes())
				list.AddRange(byteChunk);
			return list.ToArray();
		}

		/// <summary>
		/// Disposes the stream when reading ends. Every segment points into the same 64 KB buffer,
		/// so a segment is valid only until the next iteration.
		/// </summary>
		public static IEnumerable<ArraySegment<byte>> ReadBytes(this Stream stream)
		{
			using (stream)
			{
				var buffer = new byte[65536];
				while (true)
				{
					var bytesRead = stream.Read(buffer, 0, buffer.Length);
					if (bytesRead == 0)
						break;
					yield return new ArraySegment<byte>(buffer, 0, bytesRead);
				}
			}
		}
		#endregion

		#region Parallelization helper methods

		/// <summary>
		/// Must be specified as non-lambda, else the resolution of whether it has run will be wrong.
		/// </summary>
		public static void DoubleCheckedExecute(this object lockObject, Func<bool> conditionToRunAction, Action action)
		{
			// The first check avoids taking the lock when the action is not needed. The second
			// check, under the lock, stops a thread that waited on the lock from running the
			// action after another thread already did.
			if (conditionToRunAction())
			{
				lock (lockObject)
				{
					if (conditionToRunAction())
						action();
				}
			}
		}
		#endregion

		/// <summary>
		/// Groups consecutive runs whose selected fields are equal, using the default equality
		/// comparer for that field.
		/// </summary>
		public static IEnumerable<TOutput> AggregateSortedEqual<TInput, TOutput, TEqualField>(this IEnumerable<TInput> source, Func<TInput, TEqualField> equalFieldSelector, Func<TOutput, TInput, TOutput> aggregator)  where TInput : class where TOutput : class where TEqualField : IEquatable<TEqualField>
		{
			return source.AggregateSortedEqual((a, b) => EqualityComparer<TEqualField>.Default.Equals(equalFieldSelector(a), equalFieldSelector(b)), aggregator);
		}

		/// <summary>
		/// Only adjacent items are compared, so equal items must already sit next to each other.
		/// Keys a, a, b give two aggregations. The aggregator receives null at the start of each
		/// run and builds from there. An empty source yields nothing.
		/// </summary>
		public static IEnumerable<TOutput> AggregateSortedEqual<TInput, TOutput>(this IEnumerable<TInput> source, Func<TInput, TInput, bool> comparer, Func<TOutput, TInput, TOutput> aggregator) where TInput : class where TOutput : class
		{
			var isFirstIteration = true;
			TOutput aggregation = null;
			TInput prevItem = null;
			foreach (var item in source) // We know source is sorted already, so we need to group by partition at a time!
			{
				if (!isFirstIteration && !comparer(prevItem, item))
				{
					yield return aggregation;
					aggregation = null;
				}
				prevItem = item;
				aggregation = aggregator(aggregation, item);
				isFirstIteration = false;
			}
			// Yields the final run, which the loop never closes.
			if (!isFirstIteration) // If we've iterated & done some iterations, return the last aggregation
				yield return aggregation;
		}

		/// <summary>
		/// Checks order only in a debug build with a debugger attached and not on mobile. Otherwise
		/// the source is returned without being enumerated.
		/// </summary>
		public static IEnumerable<TValue> AssertSorted<TValue>(this IEnumerable<TValue> source, IComparer<TValue> comparer)
		{
			if (!AlpDebug.isDebug || !AlpDebug.IsDebuggerAttached || Platform.isMobile)
				return source;

			// When the check runs it enumerates the source once, and callers enumerate it again,
			// so the source must allow repeated enumeration.
			var hasPrevious = false;
			TValue prev = default(TValue);
			foreach (var current in source)
			{
				if (hasPrevious)
					AlpDebug.Verify(comparer.Compare(prev, current) <= 0);
				prev = current;
				hasPrevious = true;
			}
			return source;
		}

		#region Exceptions

		/// <summary>
		/// Loops context/inner exceptions and returns the first that matches the given type, returns null if none found.
		/// </summary>
		[CanBeNull]
		public static TException As<TException>(this Exception ex) where TException : Exception
		{
			while (ex != null)
			{
				var result = ex as TException;
				if (result != null)
					return result;
				ex = ex.InnerException;
			}
			return null;
		}


		/// <summary>
		/// Returns a list of groups matched by the regex. If no match is found, then return null.
		/// Since regex matching is expensive, don't use this on large amounts of data/files.
		/// </summary>
		[CanBeNull]
		public static IList<Group> MatchFirst(this string input, string regex)
		{
			// Builds a new Regex on each call. Group 0 in the result is the whole match, and the
			// capture groups follow it.
			var match = new Regex(regex).Match(input);
			return !match.Success ? null : match.Groups.Cast<Group>().ToArray();
		}
		#endregion

		/// <summary>
		/// Treats both strings as multisets: each character of second removes one count from first.
		/// "aab" minus "a" still returns 'a', and "abc" minus "b" returns 'a' and 'c'. Only the
		/// distinct remaining characters are returned, not their counts.
		/// </summary>
		public static char[] GetCharsExcept(this string first, string second)
		{
			var hash = first.ToCharArray().GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());

			foreach (var c in second.ToCharArray())
			{
				if (hash.ContainsKey(c))
				{
					if (hash[c] == 1)
						hash.Remove(c);
					else
						hash[c]--;
				}
			}
			return hash.Keys.ToArray();
		}

		/// <summary>
		/// Uses the default comparer for T. Duplicates collapse into one entry.
		/// </summary>
		public static SortedSet<T> ToSortedSet<T>(this IEnumerable<T> collection)
		{
			return new SortedSet<T>(collection);
		}

		public static bool IsVowel(this char letter)
		{
			// Lower-cases with the current culture, and counts 'y' as a vowel.
			char lower = Char.ToLower(letter);
			switch (lower)
			{
				case 'a':
				case 'e':
				case 'i':
				case 'o':
				case 'u':
				case 'y':
					return true;
			}
			return false;
		}

		/// <summary>
		/// Only the ASCII ranges A to Z and a to z count, so accented letters return false.
		/// </summary>
		public static bool IsEnglishLetter(this char c)
		{
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
		}
	}
}
