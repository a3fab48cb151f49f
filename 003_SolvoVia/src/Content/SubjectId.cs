/*
 * Typed string id for a subject that can be cast from a string. Ids built by CreateTestSubjectId
 * carry a prefix that isTest detects, which keeps test ids apart from real ones.
 */
#define LOG_INFO

using System.Collections.Generic;
using SolvoVia.Common;
using JetBrains.Annotations;
using SolvoVia.Configuration;
using SolvoVia.Nlp;
using System;
using SolvoVia.Dictionary;
using SolvoVia.UserData;
using static SolvoVia.TextDb;
using IMapData = System.Collections.Generic.IEnumerable<System.Tuple<string, SolvoVia.Content.LearningItemId>>;
using IPackedData = System.Collections.Generic.IEnumerable<System.Tuple<string, SolvoVia.Content.LearningItemId[]>>;

namespace SolvoVia.Content
{
	[JsonConfigurationElementDescription("Identifier of Subject (Courcebook)")]
	public class SubjectId : StringHungarianBase<SubjectId>
	{
		public SubjectId(string id) : base(id)
		{
		}

		public static explicit operator SubjectId(string id)
		{
			return new SubjectId(id);
		}

		const string TEST_SUBJECT_ID_PREFIX = "TEST_SUBJECT_ID:";
		public static SubjectId CreateTestSubjectId(string id)
		{
			// "a" becomes "TEST_SUBJECT_ID:a", for which isTest is true.
			return new SubjectId(TEST_SUBJECT_ID_PREFIX + id);
		}

		/// <summary>
		/// Any id that begins with the prefix counts as a test id, however it was built.
		/// </summary>
		public bool isTest => value.StartsWith(TEST_SUBJECT_ID_PREFIX);
	}

}
