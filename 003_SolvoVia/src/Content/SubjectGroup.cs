/*
 * Defines content records: a subject group that bundles subject ids with display data, and a unit
 * that holds a title and two sets of learning items. Both can be filled by a JSON deserializer
 * through parameterless constructors or built in code.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using static SolvoVia.TextDb;

namespace SolvoVia.Content
{
    public class SubjectGroup : TextDb.IQueryable
    {
        public readonly SubjectGroupId id;

        public readonly string title;

        public readonly string imageFilename;

        public readonly string description;

        public readonly SubjectId[] subjectIds;

        public readonly int order;

        [UsedImplicitly]
        public SubjectGroup() { } // Needed for JSON serializer

        public SubjectGroup(SubjectGroupId id, string title, string description, string coverFilename, List<SubjectId> sourcebookIds, int order)
        {
            this.id = id;
            this.title = title;
            this.description = description;
            imageFilename = coverFilename;
            // Copies the list into an array, so later changes to the list do not reach the group.
            subjectIds = sourcebookIds.ToArray();
            this.order = order;
        }

        /// <summary>
        /// Derives the id from the title, lower-cased with spaces turned into underscores: 'Basic
        /// Verbs' becomes 'basic_verbs'. Titles that differ only in case, or in spaces versus
        /// underscores, give equal ids.
        /// </summary>
        public static SubjectGroup Create(string title, string description, string coverFilename, List<SubjectId> sourcebookIds, int order)
        {
            return new SubjectGroup(new SubjectGroupId(title.ToLower().Replace(' ', '_')), title, description, coverFilename, sourcebookIds, order);
        }
    }

    public class UnitId : StringHungarianBase<UnitId>
    {
        public UnitId(string id)
            : base(id)
        {
        }
    }

    public class UnitContent
    {
        public readonly UnitId id;
        public readonly string title;
        public readonly HashSet<LearningItemId> cards;
        public readonly HashSet<LearningItemId> extraCards;
        public readonly int order;

        /// <summary>
        /// Looks up the subject that owns this unit by the unit's id, for the given branding and
        /// region.
        /// </summary>
        public SubjectContent GetSubjectContent(PublisherBranding branding, UserData.CulturalRegions userCulturalRegion)
        {
            return SubjectContent.ByUnitId(branding, userCulturalRegion, id);
        }

        [UsedImplicitly, System.Obsolete("Do not call")]
        private UnitContent() // Needed for JSON deserializing
        {
        }

        /// <summary>
        /// Starts the unit with an empty set of extra cards.
        /// </summary>
        public UnitContent(SubjectId subjectId, string title_, IEnumerable<LearningItemId> cards_, int order_)
            : this(subjectId, title_, cards_, new List<LearningItemId>(), order_)
        {
        }

        public UnitContent(SubjectId subjectId, string title_, IEnumerable<LearningItemId> cards_, IEnumerable<LearningItemId> extraCards_, int order_)
        {
            // The id joins the subject id and the title with '|', so two units of one subject with
            // the same title get the same id.
            id = new UnitId(subjectId + "|" + title_);
            title = title_;
            // Converting to sets drops duplicate card ids.
            cards = cards_.ToHashSet();
            extraCards = extraCards_.ToHashSet();
            order = order_;
        }

        /// <summary>
        /// True if the item is among either the regular or the extra cards.
        /// </summary>
        public bool Contains(LearningItemId learningItemId)
        {
            return cards.Contains(learningItemId) || extraCards.Contains(learningItemId);
        }
    }
}
