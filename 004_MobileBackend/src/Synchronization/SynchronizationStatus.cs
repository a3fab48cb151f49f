/*
 * Keeps one SQLite row recording when synchronization last ran and which server revision it
 * reached. The static instance task loads that row or creates it once, and Update writes it back
 * only when either value has changed.
 */
using System;
using SolvoVia.Common;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.UserData;
using SQLite;
using Task = System.Threading.Tasks.Task;

namespace MobileBackend.Synchronization
{

	[Table("SynchronizationStatus")]
	public class SynchronizationStatus : BaseDatabaseObject
	{
		[UsedImplicitly, Obsolete]
		public SynchronizationStatus()
		{ }

		[PrimaryKey, Column("id")]
		public override string databasePrimaryKey
		{
			get { return SYNCHRONIZATION_STATUS_ID; }
			// The key is fixed, so the setter stores nothing and only checks in debug that the
			// incoming value is the constant.
			set { AlpDebug.Verify(value == SYNCHRONIZATION_STATUS_ID); }
		}

		public DateTime lastSynchronizationTime = DateTime.MinValue;
		public ObjectRevision lastSynchronizationServerRevision = new ObjectRevision();

		public void Update(DateTime synchronizationStartTime, ObjectRevision serverRevision)
		{
			// A start time later than the current time is clamped to now, so the stored time never
			// lies in the future at the moment of the update.
			if (synchronizationStartTime > SystemDate.now)
				synchronizationStartTime = SystemDate.now;

			// Skipping the store when both values are unchanged avoids a database write on every
			// repeated synchronization.
			if (lastSynchronizationServerRevision != serverRevision || lastSynchronizationTime != synchronizationStartTime)
			{
				lastSynchronizationTime = synchronizationStartTime;
				lastSynchronizationServerRevision = serverRevision;
				SqliteDatabase.Store(this);
			}
		}

		private const string SYNCHRONIZATION_STATUS_ID = "SYNC_ID";
		public static readonly System.Threading.Tasks.Task<SynchronizationStatus> instance = SqliteDatabase.GetOrCreate(SYNCHRONIZATION_STATUS_ID,
			() => new SynchronizationStatus());
	}

}
