/*
 * Defines a closed set of difficulty levels as static read-only instances of a sealed class whose
 * constructor is private, so no other levels can be created. Each level holds a numeric rank, a
 * display name translated once when the type initializes, and a short code.
 */
using static SolvoVia.Dictionaries;
using SolvoVia.Common;

namespace Mobile.Core.Model
{
	public sealed class DifficultyLevel
	{
		/// <summary>
		/// Several levels share a rank: BASIC_DICTIONARY and ELEMENTARY are both 2, and
		/// UPPER_INTERMEDIATE and INTERMEDIATE_TO_ADVANCED are both 5. The class does not override
		/// Equals, so levels compare by reference.
		/// </summary>
		public static readonly DifficultyLevel BASIC_DICTIONARY = new DifficultyLevel (2, Localization.Translate("Elementary to Pre-intermediate"), "A1–B1");
        public static readonly DifficultyLevel BEGINNER = new DifficultyLevel(1, Localization.Translate("Beginner"), "A0");
        public static readonly DifficultyLevel ELEMENTARY = new DifficultyLevel(2, Localization.Translate("Elementary"), "A1");
        public static readonly DifficultyLevel PRE_INTERMEDIATE = new DifficultyLevel(3, Localization.Translate("Pre-Intermediate"), "B1");
        public static readonly DifficultyLevel INTERMEDIATE = new DifficultyLevel(4, Localization.Translate("Intermediate"), "B2");
        public static readonly DifficultyLevel UPPER_INTERMEDIATE = new DifficultyLevel(5, Localization.Translate("Upper-Intermediate"), "C1");
        public static readonly DifficultyLevel INTERMEDIATE_TO_ADVANCED = new DifficultyLevel(5, Localization.Translate("Intermediate to Advanced"), "C2");
        public static readonly DifficultyLevel ADVANCED = new DifficultyLevel(6, Localization.Translate("Advanced"), "C2");
		public static readonly DifficultyLevel PROFICIENT = new DifficultyLevel(7, Localization.Translate("Proficient"), "C3");
        public static readonly DifficultyLevel ALL = new DifficultyLevel(8, Localization.Translate("All Levels"), "");
        public static readonly DifficultyLevel UNKNOWN = new DifficultyLevel(0, "", "");

		private readonly string name;
		private readonly string code;

		private readonly int value;

		private DifficultyLevel(int value, string name, string code)
		{
			this.name = name;
			this.value = value;
			this.code = code;
		}

		/// <summary>
		/// Returns the translated display name; for UNKNOWN this is an empty string.
		/// </summary>
		public override string ToString()
		{
			return name;
		}

        /// <summary>
        /// Returns the short code, such as "A1"; ALL and UNKNOWN return an empty string.
        /// </summary>
        public string Code() {
            return code;
        }
	}
}
