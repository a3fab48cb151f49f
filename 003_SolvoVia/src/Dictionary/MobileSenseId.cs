/*
 * Identifies a sense by the text "dictionary|rawId", with the dictionary name lowercased; the
 * dictionary, raw id and a trailing number are parsed back out of that text.
 */
using System.Text.RegularExpressions;
using SolvoVia.Common;
using SolvoVia.Content;

namespace SolvoVia.Dictionary
{
	public class MobileSenseId : StringHungarianBase<MobileSenseId>
	{
		public MobileSense sense => MobileSense.ById(this);

		public MobileSenseId(string value) : base(value)
		{
		}

		public MobileSenseId(DictionaryName dictionary, string rawSenseId) : base($"{dictionary.ToString().ToLower()}|{rawSenseId}")
		{
		}

		/// <summary>
		/// The dictionary name is parsed case-insensitively, which matches the lowercasing in the
		/// constructor.
		/// </summary>
		public DictionaryName dictionary => DictionaryName.ParseIgnoreCase(value.Split('|')[0]);

		public string rawSenseId => value.Split('|')[1];

		public override string[] ToIndexedString() => new[] {rawSenseId};

		public LearningItemId ToLearningItemId()
		{
			return new LearningItemId(this);
		}

		public int dictionaryNumber
		{
			get
			{
				// Takes the trailing digits of the whole id, e.g. "oald|x12" gives 12; no digits
				// gives 100.
				var num = Regex.Match(value, @"\d+$").Value;
				if (num.IsNullOrEmpty())
					return 100;
				return num.ToInt(100);
			}
		}
	}
}
