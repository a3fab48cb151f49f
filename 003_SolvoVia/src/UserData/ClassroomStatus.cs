/*
 * UiClassroom is a read-only snapshot of one classroom, with one SubjectActivation per subject.
 * SubjectActivation holds a mutable set of active unit ids that callers grow and shrink in place.
 */
using System.Collections.Generic;
using SolvoVia.ClassroomApi;
using SolvoVia.Content;
using JetBrains.Annotations;

namespace SolvoVia.UserData
{
    public class UiClassroom
    {
        public readonly ClassroomId id;
        public readonly string classroomName;
        public readonly string joinToken;
        public readonly string teacherName;
        public readonly bool fullControlEnabled;
        public readonly System.Collections.ObjectModel.ReadOnlyCollection<SubjectActivation> subjectActivations;

        [UsedImplicitly]
        private UiClassroom()
        {

        }

        public UiClassroom(ClassroomId id, string classroomName, string joinToken, string teacherName, bool fullControlEnabled, IList<SubjectActivation> subjectActivations)
        {
            this.id = id;
            this.classroomName = classroomName;
            this.joinToken = joinToken;
            this.teacherName = teacherName;
            this.fullControlEnabled = fullControlEnabled;
            // ReadOnlyCollection wraps the given list without copying it, so later changes the
            // caller makes to that list still show through.
            this.subjectActivations = new System.Collections.ObjectModel.ReadOnlyCollection<SubjectActivation>(subjectActivations);
        }
    }

    public class SubjectActivation
    {
        public readonly SubjectId subjectId;
        /// <summary>
        /// Only the reference is readonly; the set's contents change through ActivateUnits and
        /// DeactivateUnits.
        /// </summary>
        public readonly HashSet<UnitId> activeUnitIds = new HashSet<UnitId>();

        public SubjectActivation(SubjectId subjectId)
        {
            this.subjectId = subjectId;
        }

        public void ActivateUnits(IEnumerable<UnitId> ids)
        {
            // Ids already active are ignored, because this is a set union.
            activeUnitIds.UnionWith(ids);
        }
        public void DeactivateUnits(IEnumerable<UnitId> ids)
        {
            // Ids that are not active are ignored.
            activeUnitIds.ExceptWith(ids);
        }
    }
}
