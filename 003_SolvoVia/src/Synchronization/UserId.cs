/*
 * Holds two typed identifiers. UserId wraps a string and can be created from a fresh GUID or a
 * test prefix. ObjectRevision wraps a long and supports ordering by that number.
 */
using System;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.Synchronization
{
    public class UserId : StringHungarianBase<UserId>
    {
        public UserId(string id) : base(id)
        {
        }

        public static UserId GenerateNew()
        {
            return new UserId(Guid.NewGuid().ToString());
        }
        
        public static UserId CreateTestId()
        {
            // The default GUID text has four hyphens; removing them leaves 32 hex characters, so a
            // test id is "TEST" followed by 32 hex characters.
            return new UserId("TEST" + GenerateNew().value.Replace("-", ""));
        }

        public static UserId ForceSpecific(string v)
        {
            return new UserId(v);
        }
    }

    public class ObjectRevision : HungarianBase<ObjectRevision, long>, IComparable<ObjectRevision>
    {
        public ObjectRevision()
        {
        }

        ObjectRevision(long v) : base(v)
        {
        }

        public static ObjectRevision CreateTestRevision(long v)
        {
            return new ObjectRevision(v);
        }

        /// <summary>
        /// Returns a new revision one higher and leaves this instance unchanged, e.g. revision 7
        /// gives 8.
        /// </summary>
        public ObjectRevision next => new ObjectRevision(value+1);
        
        public static bool operator >(ObjectRevision first, ObjectRevision second)
        {
            // Both operands are dereferenced, so comparing with a null revision throws
            // NullReferenceException.
            return first.value > second.value;
        }

        public static bool operator <(ObjectRevision first, ObjectRevision second)
        {
            return first.value < second.value;
        }

        public int CompareTo(ObjectRevision other)
        {
            return value.CompareTo(other.value);
        }
    }
}
