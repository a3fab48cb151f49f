/*
 * Long-typed experience point count; it defaults to zero and is ordered by its numeric value.
 */
using System;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.UserData.Gamification
{
    public class ExperiencePoints : LongHungarianBase<ExperiencePoints>, IComparable<ExperiencePoints>
    {
        public ExperiencePoints(long value = 0) : base(value, v => new ExperiencePoints(v))
        {
        }

        public bool isZero => value == 0;

        public int CompareTo(ExperiencePoints xp)
        {
            return value.CompareTo(xp.value);
        }
    }
}
