using System;
using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.Content;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;

namespace SolvoVia.UserData
{
    /// <summary>
    /// All the data specific for this subject - progress, available from time, etc
    /// </summary>
    [Synchronizable]
    public class SubjectUserData : BaseDatabaseObject
    {
        public readonly SubjectId subjectId;

        /// <summary> When the subject was assigned to this user </summary>
        public DateTime activationDate;

        /// <summary>
        /// this is the target for finishing training this subject
        /// </summary>
        public DateTime targetEndLearnDate;

        /// <summary>
        /// Not stored in the database. isActive keeps its default of false unless the
        /// three-argument constructor sets it.
        /// </summary>
        [SQLite.Ignore]
        public bool isActive { get; protected set; }

        [ItemNotNull]
        [JsonProperty("units")]
        public List<UnitUserData> unitsData;

        /// <summary>
        /// Leaves subjectId and unitsData null. The fields are expected to be filled by
        /// deserialization.
        /// </summary>
        public SubjectUserData()
        {
        }

        /// <summary>
        /// Starts with an empty units list. Unit entries are added later, not copied from the
        /// content.
        /// </summary>
        protected SubjectUserData(SubjectContent content_)
        {
            subjectId = content_.id;
            unitsData = new List<UnitUserData>();
        }

        public SubjectUserData(SubjectId subjectId, bool isActive, List<UnitUserData> unitsData)
        {
            this.subjectId = subjectId;
            this.isActive = isActive;
            this.unitsData = unitsData;
        }

        /// <summary>
        /// The key is derived from subjectId, so the setter discards whatever SQLite assigns on
        /// load.
        /// </summary>
        [SQLite.PrimaryKey, Column("id")]
        public override string databasePrimaryKey
        {
            get { return subjectId.value; }
            set { }
        }
    }
}
