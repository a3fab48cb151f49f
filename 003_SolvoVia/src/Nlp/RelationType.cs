/*
 * Represents a link-type name as a string value, where a trailing '<' marks the inverted
 * direction. Get returns one shared instance per name from a concurrent dictionary. inverted adds
 * or strips the trailing '<', and the classification properties test the forwardDirection form.
 * isBasic filters names by prefix and first letter. Lemmatized keeps the leading letters of the
 * name together with the '<' marker.
 */
using System.Collections.Concurrent;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.Nlp
{
	public class RelationType : StringHungarianBase<RelationType>
	{
		private RelationType() : base(null)
		{
		}

		private RelationType(string relationType) : base(relationType)
		{
		}

		private RelationType(RelationType relationType) : this(relationType.value)
		{
		}

		public bool isInverted => value.EndsWith("<");

		/// <returns>The inverted link type such that if T-5 LINKTYPE(t1,t2) then T-5 LINKTYPE(t2,t1) exists</returns>
		public RelationType inverted => !isInverted ? Get(value + "<") : Get(value.Substring(0, value.Length - 1));

		public bool isBasic
		{
			get
			{
				if (value.StartsWith("MX"))
					return false;
				if (value.StartsWith("MVz"))
					return false;
				if (value.StartsWith("Opc"))
					return false;

				// Example: 'Os<' resolves through forwardDirection to 'Os', whose first letter
				// matches OBJECT_SINGULAR, so it counts as basic.
				if (forwardDirection.value[0] == 'A' ||
					forwardDirection.value[0] == ADVERBIAL_MODIFIER.value[0] ||
					forwardDirection.value[0] == OBJECT_SINGULAR.value[0] ||
					forwardDirection.value[0] == SUBJECT_SINGULAR.value[0] ||
					forwardDirection.value[0] == DETERMINER.value[0])
				    return true;
				// A 'P' name counts only when it stands alone or is followed by a non-capital, so
				// 'Pa' is basic but 'PP' is not.
				return (forwardDirection.value[0] == 'P' && (forwardDirection.value.Length == 1 || !char.IsUpper(forwardDirection.value[1]))) ||
					forwardDirection.isNextWord ||
					forwardDirection.value.StartsWith("EA");
			}
		}

		public RelationType forwardDirection => isInverted ? inverted : this;

		private static readonly ConcurrentDictionary<string, RelationType> instances = new ConcurrentDictionary<string, RelationType>();
		/// <summary>
		/// Under contention GetOrAdd may run the factory more than once, but only one instance is
		/// stored and returned per name.
		/// </summary>
		public static RelationType Get(string linkName) => instances.GetOrAdd(linkName, ignored => new RelationType(linkName));

		public override string ToString() => value;

		public Lemmatized lemmatized => new Lemmatized(this);

		#region Ontology
		public static readonly RelationType NEXT_WORD = new RelationType("nw");
		public static readonly RelationType NEXT_WORD_INVERTED = new RelationType("nw<");

		public static readonly RelationType OBJECT_SINGULAR = Get("Os");
		public static readonly RelationType SUBJECT_SINGULAR = Get("Ss");
		public static readonly RelationType OBJECT_UNCOUNTABLE = Get("Ou");
		public static readonly RelationType MAIN_VERB = Get("WV");
		public static readonly RelationType MAIN_DECLARATIVE = Get("Wd");
		public static readonly RelationType DETERMINER = Get("Ds");
		public static readonly RelationType ADJECTIVE_MODIFIER = Get("A");
		public static readonly RelationType ADVERBIAL_MODIFIER = Get("MVa");

		public bool isMainClause => value.StartsWith("W");
		public bool isRelativeClauses => value.StartsWith("R");
		public bool isNextWord => Equals(NEXT_WORD);

		public class Lemmatized : RelationType
		{
			[UsedImplicitly] private Lemmatized()
			{
			}
			[UsedImplicitly] private Lemmatized(string str) : base(str)
			{
			}
			private static RelationType LemmatizeImpl(RelationType relationType)
			{
				var str = relationType.value;
				// If SubstringWhile keeps the leading letters, 'Ss*b<' becomes 'Ss' plus the
				// marker, giving 'Ss<'. The next-word names are kept whole.
				if (str != NEXT_WORD.value && str != NEXT_WORD_INVERTED.value)
					str = str.SubstringWhile(char.IsLetter) + (str.EndsWith("<") ? "<" : "");
				return new RelationType(str);
			}
			public Lemmatized(RelationType relationType) : base(LemmatizeImpl(relationType))
			{
			}
		}
		#endregion
	}
}
