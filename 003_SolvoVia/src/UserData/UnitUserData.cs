/*
 * Per-unit user state: the unit id plus an active flag, which the UnitContent-based constructor
 * leaves false and the public one sets explicitly.
 */
using SolvoVia.Content;
using SolvoVia.Synchronization;
using JetBrains.Annotations;

namespace SolvoVia.UserData
{
    public class UnitUserData
    {
        public readonly UnitId id;

        protected bool isActive_;

        [UsedImplicitly]
        protected UnitUserData()
        {
        }

        protected UnitUserData(UnitContent unitContent)
        {
            id = unitContent.id;
        }

        public UnitUserData(UnitId id, bool isActive)
        {
            this.id = id;
            this.isActive_ = isActive;
        }
    }
}
