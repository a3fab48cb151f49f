/*
 * Identifies a learning item as a string that either holds a sense id or marks a headword and part
 * of speech that have no sense. senseId tells the two apart by a prefix, and GetSubjectContents
 * finds the subjects whose units list this id.
 */
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Dictionary;
using SolvoVia.Nlp;
using SolvoVia.UserData;
using JetBrains.Annotations;
using static SolvoVia.TextDb;

namespace SolvoVia.Content
{
	/// <summary>Represents a phrase or a sense.</summary>
	public class LearningItemId : BaseIndexableString
	{
		[UsedImplicitly]
		LearningItemId(string value) : base(value)
		{
		}

		public LearningItemId(Dictionaries.Oxford.OxfordSenseId senseId) : this(senseId.value)
		{
		}

		public LearningItemId(MobileSenseId senseId) : this(senseId.value)
		{
		}

		public static LearningItemId CreateTestId(string value)
		{
			return new LearningItemId(value);
		}

		const string noSenseMark = "nosense:";
		public static LearningItemId CreateIdWithoutSense(Phrase headword, Pos pos)
		{
			// For a headword "run" and a pos, this yields "nosense:run|" followed by the pos text.
			return new LearningItemId(noSenseMark + (string) headword + "|" + pos);
		}

		[CanBeNull]
		public MobileSenseId senseId => !string.IsNullOrWhiteSpace(value) && !value.StartsWith(noSenseMark) ? new MobileSenseId(value: value) : null;
		[CanBeNull]
		public MobileSense sense => senseId?.sense;

		public static LearningItemId Dummy()
		{
			// An empty value makes senseId null.
			return LearningItemId.CreateTestId("");
		}

		public List<SubjectContent> GetSubjectContents([CanBeNull] PublisherBranding branding, UserData.CulturalRegions userCulturalRegion)
		{
			return SubjectContent.ByLearningItemId(branding, userCulturalRegion, this).ToList();
		}
	}
}
