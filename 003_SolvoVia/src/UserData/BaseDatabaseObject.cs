/*
 * Base for objects kept in the database. Before each store, OnStoring stamps modificationDate with
 * the current system date, unless disableModificationTracking is set. jsonThis round-trips the
 * whole object through JSON. IsNewerVersionOf compares modification dates. The Synchronizable
 * marker may only be put on classes derived from this base.
 */
using System;
using System.Linq;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.UserData
{
    [AttributeUsage(AttributeTargets.Class)]
    [BaseTypeRequired(typeof(BaseDatabaseObject))]
    public class SynchronizableAttribute : Attribute { }

    public abstract class BaseDatabaseObject : ReflectionEquatable<BaseDatabaseObject>
    {
        [Transient]
        public bool disableModificationTracking = false;

        public abstract string databasePrimaryKey { get; set; } // for database queries only

        public DateTime modificationDate { get; set; }

        [UsedImplicitly]
        public string jsonThis
        {
            get { return Json.Serialize(this); }
            // Deserializes to the runtime type, then shallow-copies the result into this instance,
            // so the reference stays the same.
            set { Json.Deserialize(value, GetType()).ShallowCopyInto(this); }
        }

        [Obsolete("This can only be called from BaseSqliteObjectExt")]
        public virtual void OnStoring()
        {
            if(!disableModificationTracking) modificationDate = SystemDate.now;
            // The flag is cleared after every store, so it suppresses the date stamp for one store
            // only.
            disableModificationTracking = false;
        }

        [Obsolete("This can only be called from BaseSqliteObjectExt")]
        public virtual void OnStored() { }

        public virtual Boolean IsNewerVersionOf(BaseDatabaseObject other)
        {
            // Equal dates count as newer.
            return modificationDate >= other.modificationDate;
        }
    }

}
