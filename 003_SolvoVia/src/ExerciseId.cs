/*
 * Gives exercise identifiers their own type, built on a string-based base class.
 */
using SolvoVia.Common;

namespace SolvoVia
{
    public class ExerciseId : StringHungarianBase<ExerciseId>
    {
        public ExerciseId(string id) : base(id) {}
    }
}
