/*
 * A static SQLite access layer for the app's user data, plus a one-time migration from legacy
 * tables. Store clones each object and queues the clone, and one background thread writes the
 * queue in batches with InsertOrReplace while holding a lock on the connection. Reads go through
 * UseSqlLite, which first waits until the count of written objects reaches the count of enqueued
 * ones, then runs its callback under that same lock. Live instances are kept in a cache keyed by
 * type name plus primary key, so GetOrCreate returns the instance that Store last saw. Initialize
 * must set the connection before any read or write, because locking on a null connection throws.
 */
using ExerciseContentSubject = MobileBackend.ExerciseContent.Subject;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries;
using SolvoVia.Nlp;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.Dictionary;
using MobileBackend.Synchronization;
using MobileBackend.TeacherSupportApi;
using Newtonsoft.Json;
using SQLite;
using MobileBackend.Common;
using MobileBackend.DictionaryApi;

namespace MobileBackend.UserData
{
	/// <summary>
	/// Provides general access to SQLite database.
	/// After database connection is established via <see cref="Initialize" />, anyone can use it via <see cref="UseSqlLite" /> method.
	/// </summary>
	internal static class SqliteDatabase
	{
		/// <summary>
		/// These are the types whose tables CreateAllTables creates and DeleteAll clears. A new
		/// stored type must be added here to get a table on first start.
		/// </summary>
		public static readonly ImmutableArray<Type> allDatabaseTypes = new[]
		{
			typeof(UserProfile),
			typeof(ExerciseContentSubject),
			typeof(DailyStatistics),
			typeof(LearningItemProgress),
			typeof(SynchronizationStatus),
			typeof(ApplicationSharedData),
			typeof(TelegramChatSession),
			typeof(DictionaryRequestedWord),
			typeof(UserNotification),
		}.ToImmutableArray();

		/// <summary>
		/// Blocks until all tables exist. Nothing is enqueued yet, so the flush wait inside
		/// UseSqlLite passes at once: enqueued 0, written 0, and 0 &gt;= 0.
		/// </summary>
		public static void Initialize(string userDataPath)
		{
			Logger.Info("Initializing connection to SQLite {0}", userDataPath);
			__sqlite = new SQLiteConnection(userDataPath);
			CreateAllTables().Wait();
		}

		#region Write sync logic

		/// <summary>
		/// Wakes the flush thread early from its one-second pause. Being auto-reset, one Set
		/// releases one wait and then closes again.
		/// </summary>
		private static readonly AutoResetEvent immediateFlushRequested = new AutoResetEvent(false);
		/// <summary>
		/// Counts objects the flush thread has processed. A failed batch counts too, because the
		/// update runs after the catch. FlushSqlWrites waits on this value.
		/// </summary>
		private static readonly WaitableValue<long> objectsWritten = new WaitableValue<long>(0);
		/// <summary>
		/// Incremented by Store only after the clone is in the queue.
		/// </summary>
		private static readonly AtomicLong objectsEnqueued = new AtomicLong(0);
		/// <summary>
		/// Holds cloned snapshots rather than the live objects the callers keep changing.
		/// </summary>
		private static readonly BlockingCollection<BaseDatabaseObject> writeQueue = new BlockingCollection<BaseDatabaseObject>();

		/// <summary>
		/// Starts the single writer thread. Take blocks, so the thread sits idle until the first
		/// Store.
		/// </summary>
		static SqliteDatabase()
		{
			Platform.StartThread("SqlFlush", true, () =>
			{
				while (true)
				{
					// A fresh list per batch, so the catch block can report exactly which objects
					// failed.
					var objectsToWrite = new List<BaseDatabaseObject>();
					try
					{
						var hadSynchronizableAttribute = false;
						// Blocks for one object, then the loop drains whatever else is queued, so
						// each batch is written in one pass under the lock.
						objectsToWrite.Add(writeQueue.Take());
						while (writeQueue.TryTake(out var queuedObject))
						{
							objectsToWrite.Add(queuedObject);
						}

						foreach (BaseDatabaseObject obj in objectsToWrite)
						{
							// Checks the type and its base types for the attribute. A single
							// synchronizable object in the batch is enough to trigger an upload.
							if (obj.GetType().GetTypeInfo().GetCustomAttribute<SynchronizableAttribute>(true ) != null)
								hadSynchronizableAttribute = true;
						}

						// This is the same lock UseSqlLite takes, so batch writes never interleave
						// with a reader's callback.
						lock (__sqlite)
						{
							foreach (var obj in objectsToWrite)
							{
								__sqlite.InsertOrReplace(obj);
							}
						}

						// An upload is scheduled at most once per batch, and the returned task is
						// not awaited here.
						if (hadSynchronizableAttribute)
						{
							Logger.Debug("Writing to SQLite is triggering sync");
							MobileSynchronization.ScheduleUpload().NoAwait();
						}
					}
					catch (Exception e)
					{
						// Builds a summary of the batch as full type name plus count. For example,
						// two UserProfile objects and one DailyStatistics object give each full
						// name with "(2)" and "(1)".
						var items = objectsToWrite.Select(n => n.GetType().ToString()).GroupBy(x => x).Select(g => new {Value = g.Key, Count = g.Count()}).Select(n => n.Value + "(" + n.Count + ")");
						Logger.AssertFailed("Cannot write the following objects: {0} to sqlite database: {1}", string.Join(", ", items), e);
					}

					// Advanced even when the batch threw, so FlushSqlWrites callers waiting on
					// this count do not hang after a failed write.
					objectsWritten.Update(v => v + objectsToWrite.Count);
					Logger.Info("Written {0} objects to SQLite. Objects written is {1}", objectsToWrite.Count, objectsWritten.value);

					// give other threads a chance to write SQL lite entries in a batch
					immediateFlushRequested.WaitOne(1000);
				}
			});
		}

		/// <returns>Map from table name to type of table objects.</returns>
		public static Task<Dictionary<string, Type>> GetAllTables() =>
			UseSqlLite(s => s.TableMappings.ToDictionary(m => m.TableName, m => m.MappedType));

		/// <summary>
		/// The setter is public so Initialize and other setup code can assign it. Reads stay inside
		/// this class, which always locks on it.
		/// </summary>
		[Obsolete("Use UseSqlLite() instead")]
		public static SQLiteConnection __sqlite { private get; set; }

		#endregion Write sync logic


		#region Interface

		/// <summary>
		/// Takes a snapshot of the enqueued count and waits until the written count reaches it.
		/// Objects stored after the snapshot are not waited for. hadToWait only makes sure
		/// "flushed" is logged when the predicate returned false at least once.
		/// </summary>
		internal static async Task FlushSqlWrites()
		{
			bool hadToWait = false;
			var enqueued = SqliteDatabase.objectsEnqueued.value;
			// Cuts the writer's pause short, so the wait is not up to a second longer than the
			// write itself.
			immediateFlushRequested.Set();
			await objectsWritten.Condition(v =>
			{
				if (v >= enqueued)
				{
					if (hadToWait)
						Logger.Debug("SQL writes flushed");
					return true;
				}
				hadToWait = true;
				Logger.Debug("Flushing SQL writes: objects enqueued: {0}, objects written: {1}", enqueued, objectsWritten.value);
				return false;
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Waits for all writes to database to be written to disk and then locks the SQLite database and runs the provided function with SQLite database handle.
		/// Any subsequent writers will be wait until the provided function returns.
		/// NOTE: Each retrieved entity should also be mutated while holding the lock (this is the case for <see cref="LearningItemProgress.PracticeCache" />).
		/// </summary>
		internal static async Task<T> UseSqlLite<T>([InstantHandle] Func<SQLiteConnection, T> function)
		{
			// Flushing before taking the lock means the callback sees every object stored before
			// this call.
			await FlushSqlWrites().ConfigureAwait(false);
			lock (__sqlite)
				return function(__sqlite);
		}

		/// <summary>
		/// Wraps the action into the generic overload and returns a dummy true.
		/// </summary>
		internal static Task UseSqlLite([InstantHandle] Action<SQLiteConnection> function)
			=> UseSqlLite(s =>
			{
				function(s);
				return true;
			});

		/// <summary>
		/// Stores database object which will be created / updated in the database in the background as soon as possible.
		/// </summary>
		public static void Store(this BaseDatabaseObject obj)
		{
			// Runs before cloning, so changes made by the hook are in the copy that is written to
			// disk.
			obj.OnStoring();
			// The disk copy is frozen now, while the original goes into the cache. Later edits to
			// obj reach the database only through another Store.
			var copyForWritingToDisk = CloningVat.Clone(obj);

			// replace or add object to objectCache
			objectsCache.UpdateEntry(obj.GetType().Name + obj.databasePrimaryKey, obj);

			lock (writeQueue)
			{
				writeQueue.Add(copyForWritingToDisk);
			}
			obj.OnStored();

			// Counted after queueing, so a flush snapshot never covers an object the thread cannot
			// take yet. The >= test tolerates the thread writing the object before this increment.
			objectsEnqueued.Increment();
		}

		/// <summary>
		/// Allows waiting for database object to be retrieved from database or constructed from cache or constructed anew
		/// Please see <see cref="UseSqlLite" /> for more information.
		/// </summary>
		internal static async Task<BaseDatabaseObject> GetOrCreate(Type objectType, string objectId, Func<BaseDatabaseObject> create) =>
			await UseSqlLite(s =>
			{
				// The cache key is type name followed by id, so type "UserProfile" with id "u1"
				// gives "UserProfileu1". On a miss the row is looked up by primary key, and
				// create() runs only when Find returns null. Nothing is queued for writing here.
				return objectsCache.Get(objectType.Name + objectId, () => (BaseDatabaseObject) s.Find(objectId, s.GetMapping(objectType)) ?? create());
			}).ConfigureAwait(false);

		/// <summary>
		/// Typed wrapper over the overload above; it casts the cached or created object back to the
		/// requested type.
		/// </summary>
		internal static Task<TBaseUserObject> GetOrCreate<TBaseUserObject>(string objectId, Func<TBaseUserObject> create) where TBaseUserObject : BaseDatabaseObject, new() =>
			GetOrCreate(typeof(TBaseUserObject), objectId, create).Then(o => (TBaseUserObject) o);

		public static Task<T> FindAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : BaseDatabaseObject, new() =>
			UseSqlLite(s => s.Find(predicate));

		public static Task<List<T>> GetAll<T>() where T : BaseDatabaseObject, new() =>
			UseSqlLite(s => s.Table<T>().ToList());

		public static Task<List<T>> GetAllWhere<T>(System.Linq.Expressions.Expression<Func<T, bool>> predExpr) where T : BaseDatabaseObject, new() =>
			UseSqlLite(s => s.Table<T>().Where(predExpr).ToList());

		public static Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : BaseDatabaseObject, new() =>
			UseSqlLite(s => s.Query<T>(sql, args));

		/// <summary>
		/// Verifies that the type derives from BaseDatabaseObject, then queries through that type's
		/// runtime mapping so the rows come back as instances of it.
		/// </summary>
		public static async Task<List<BaseDatabaseObject>> QueryAsync(Type type, string sql, params object[] args)
		{
			AlpDebug.Verify(typeof(BaseDatabaseObject).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()));
			return (await UseSqlLite(s =>
			{
				var mapping = s.GetMapping(type);
				return s.Query(mapping, sql, args);
			}).ConfigureAwait(false)).Cast<BaseDatabaseObject>().ToList();
		}

		/// <summary>
		/// Deletes by the primary key of the given item.
		/// </summary>
		public static Task<int> DeleteAsync(object item) => UseSqlLite(s => s.Delete(item));

		#endregion Interface


		#region Management

		/// <summary>
		/// Tables are created one at a time, each through UseSqlLite, so each waits for pending
		/// writes and holds the lock.
		/// </summary>
		public static async Task CreateAllTables()
		{
			foreach (var databaseType in allDatabaseTypes)
				await UseSqlLite(s => s.CreateTable(databaseType)).ConfigureAwait(false);
		}

		public static Task DeleteAll()
		{
			// The cache is cleared first, so later GetOrCreate calls reload from disk instead of
			// returning deleted instances.
			objectsCache.Clear();
			return UseSqlLite(s =>
			{
				foreach (var type in allDatabaseTypes)
					s.DeleteAll(s.GetMapping(type));
			});
		}

		public static Task DeleteAll<T>() where T : BaseDatabaseObject
		{
			objectsCache.Clear();
			return UseSqlLite(s => s.DeleteAll<T>());
		}

		/// <summary>
		/// A failure is reported through Verify and not rethrown, so callers such as the migration
		/// go on.
		/// </summary>
		public static async Task DropTable<T>() where T : BaseDatabaseObject
		{
			try
			{
				objectsCache.Clear();
				await UseSqlLite(s => s.DropTable<T>()).ConfigureAwait(false);
				Logger.Info("Successfully dropped table " + typeof (T).Name + ".");
			}
			catch (Exception e)
			{
				AlpDebug.Verify(false, $"Failed to drop table {typeof (T).Name}. Exception: {e}");
			}
		}

		public static Task<int> Execute(string sql, params object[] args)
		{
			// Raw SQL may touch any table, so the whole cache is dropped rather than single
			// entries.
			objectsCache.Clear();
			return UseSqlLite(s => s.Execute(sql, args));
		}

		/// <summary>
		/// GetTableInfo lists a table's columns, and an empty list means the table does not exist.
		/// </summary>
		public static Task<bool> TableExists(string tableName) => UseSqlLite(s => s.GetTableInfo(tableName).Any());

		#endregion Management


		#region Testing

		[Obsolete("Unit tests only. Use Subject.ResetCache() instead")]
		public static void ResetCacheImpl()
		{
			// Pending writes reach disk before the cache is dropped, so later reads find the data
			// on disk.
			FlushSqlWrites().Wait();
			objectsCache.Clear();
		}

		#endregion Testing

		/// <summary>
		/// Holds the live instances handed out by GetOrCreate and replaced by Store, keyed by type
		/// name plus primary key.
		/// </summary>
		private static readonly Cache<string, BaseDatabaseObject> objectsCache = new Cache<string, BaseDatabaseObject>();

		#region Migration

		public static class Migration
		{
			/// <summary>
			/// Maps the legacy "Subject" table so old activation flags can be read before the table
			/// is dropped.
			/// </summary>
			[TableAttribute("Subject")]
			internal class OldSubject : BaseDatabaseObject
			{
				public const string TABLE_NAME = "Subject";
				public const string DICTIONARY_SUBJECT_ID = "dictionary_subject";
				public const string OLD_NAVIGATE_SUBJECT_ID = "navigate_b1+_intermediate";
				public const string NEW_NAVIGATE_SUBJECT_ID = "navigate_b1_plus_intermediate";

				[PrimaryKey, Column("id")]
				public override string databasePrimaryKey { get; set; }
				public readonly string subjectId;
				public readonly bool activated;
				public readonly DateTime activationDate;
				public SubjectId migratedSubjectId => GetMigratedSubjectId(subjectId);

				[Obsolete, UsedImplicitly]
				public OldSubject()
				{
					subjectId = null;
					activated = false;
					activationDate = DateTime.MinValue;
				}

				public static async Task<List<OldSubject>> ReadAll()
				{
					// If the table exists, reads every row except the dictionary subject.
					// Otherwise returns an empty list.
					if (!AlpDebug.VerifyFails(await TableExists(TABLE_NAME).ConfigureAwait(false)))
					{
						return await SqliteDatabase.GetAllWhere<OldSubject>(s => s.databasePrimaryKey != DICTIONARY_SUBJECT_ID).ConfigureAwait(false);
					}
					return new List<OldSubject>();
				}

				/// <summary>
				/// Only the old navigate id is renamed: "navigate_b1+_intermediate" becomes
				/// "navigate_b1_plus_intermediate". Every other id passes through unchanged.
				/// </summary>
				public static SubjectId GetMigratedSubjectId(string oldSubjectId)
				{
					string id = oldSubjectId;
					if (oldSubjectId == OLD_NAVIGATE_SUBJECT_ID)
						id = NEW_NAVIGATE_SUBJECT_ID;
					return new SubjectId(id);
				}
			}

			[Table("Unit")]
			class OldUnit : BaseDatabaseObject
			{
				public const string TABLE_NAME = "Unit";

				[PrimaryKey, Column("id")]
				public override string databasePrimaryKey { get; set; }

				readonly string subjectId;
				public readonly string unitId;
				public readonly bool activated;

				[Column("subjectId")]
				public string subjectIdIndexed { get { return null; } private set { } }

				[Obsolete, UsedImplicitly]
				public OldUnit()
				{
					subjectId = null;
					unitId = null;
					activated = false;
				}

				public SubjectId migratedSubjectId => OldSubject.GetMigratedSubjectId(subjectId);

				/// <summary>
				/// Swaps the old subject id inside the unit id for the migrated one. Units of
				/// subjects that were not renamed keep their id.
				/// </summary>
				public UnitId migratedUnitId => new UnitId(unitId.Replace(subjectId, migratedSubjectId.value));

				public static async Task<List<OldUnit>> ReadAll()
				{
					if (!AlpDebug.VerifyFails(await TableExists(TABLE_NAME).ConfigureAwait(false)))
					{
						var allUnits = await GetAll<OldUnit>().ConfigureAwait(false);
						// Units of the dictionary subject are left out, matching
						// OldSubject.ReadAll.
						return allUnits.Where(u => u.subjectId != OldSubject.DICTIONARY_SUBJECT_ID).ToList();
					}
					return new List<OldUnit>();
				}
			}

			[Table("Card")]
			class OldPatternCard : BaseDatabaseObject
			{
				public const string TABLE_NAME = "Card";
				[PrimaryKey, Column("id")]
				public override string databasePrimaryKey { get; set; }
				public readonly string learningItemId;
				public readonly bool activated;

				[Column("activated")]
				public bool activatedIndexed { get { return false; } private set { } }

				[Column("learningItemId")]
				public string learningItemIdIndexed { get { return null; } private set { } }

				[Obsolete, UsedImplicitly]
				public OldPatternCard()
				{
					learningItemId = null;
					activated = false;
				}

				public static async Task<List<OldPatternCard>> ReadPatternCards()
				{
					if (!AlpDebug.VerifyFails(await TableExists(TABLE_NAME).ConfigureAwait(false)))
					{
						var all = await GetAll<OldPatternCard>().ConfigureAwait(false);
						// Keeps only activated cards whose item id starts with "^", the
						// pattern-like cards the migration turns into senses.
						return all.Where(c => c.activated && c.learningItemId.StartsWith("^")).ToList();
					}
					return new List<OldPatternCard>();
				}

				/// <summary>
				/// The old progress is looked up under a test id built from the card's item id.
				/// </summary>
				public Task<LearningItemProgress> GetOldLearningItemProgress() => LearningItemProgress.Retrieve(LearningItemId.CreateTestId(learningItemId));

				public IEnumerable<MobileSenseId> GetSensesForMigration(DictionaryApi.DictionaryApi instance)
				{
					// The card id is split around "#" into a pattern and a part-of-speech part,
					// and both are used to match dictionary entries.
					string pattern = learningItemId.Substring("^", "#");
					Pos pos = Pos.Get(learningItemId.Substring("#", ""));

					var results = new DictionaryApi.DictionaryApi().SearchImpl(pattern, new HashSet<Language> { Language.ENGLISH }, new HashSet<DictionaryName>{DictionaryName.Essential}, default(CancellationToken));
					// Keeps translations whose text equals the pattern and whose part of speech
					// matches, then returns the sense ids of their Essential learning items.
					return results.Select(UiPattern.FromTranslation)
						.Where(p => (string)p.translation == pattern && p.paperPos == pos.ToUiString())
						.SelectMany(p => p.learningItemIds).Where(p => p.senseId.dictionary == DictionaryName.Essential).Select(l => l.senseId);
				}
			}

			/// <summary>
			/// Perform migration strictly from UserProfile init because we need UserProfile to be initialized
			/// Before user data was cleared from this set of operations
			/// </summary>
			[Obsolete("Can be used only from UserProfile initialization")]
			public static async Task MigrateUserData(PublisherBranding branding)
			{
				// The legacy format migration runs first. A phase shift follows only for one
				// branding whose profile was stored by a 2.6.0 version.
				await Migrate216DataFormat(branding).ConfigureAwait(false);

				var userProfile = UserProfile.Retrieve();
				if (branding.value == "JallatiaValmeTra" && userProfile.storedByAppVersion != null && userProfile.storedByAppVersion.StartsWith("2.6.0"))
					await MigrateValmeTra11ToValmeTra12().ConfigureAwait(false);
			}

			[Obsolete("Can be used only from UserProfile initialization")]
			public static async Task CleanupArtifacts()
			{
				await DropTable<OldSubject>().ConfigureAwait(false);
				await DropTable<OldUnit>().ConfigureAwait(false);
				await DropTable<OldPatternCard>().ConfigureAwait(false);
			}

			private static async Task Migrate216DataFormat(PublisherBranding branding)
			{

				// check if it's very first start
				if (!await TableExists(OldSubject.TABLE_NAME).ConfigureAwait(false))
				{
					// A missing legacy Subject table means there is no old data, so the migration
					// stops here. Once its steps drop the table, later starts also stop here.
					Logger.Info("Migration: skipped because table {0} doesn't exist.", OldSubject.TABLE_NAME);
					return;
				}

				try
				{
					// Commit and Rollback both go through UseSqlLite, which first waits for the
					// writer thread. So objects stored by the steps are written on this connection
					// before the transaction ends.
					await UseSqlLite(s => s.BeginTransaction()).ConfigureAwait(false);
					MigrateRegistrationData(branding);
					MigrateSubscriptionToInAppPurchases();
					MigrateUserSettings();
					// Subjects must come before units: MigrateOldUnits activates units only in
					// subjects this step has already marked active.
					await MigrateOldSubjects().ConfigureAwait(false);
					await MigrateOldUnits().ConfigureAwait(false);
					await MigrateLearningItemProgresses().ConfigureAwait(false);
					await UseSqlLite(s => s.Commit()).ConfigureAwait(false);
					ResetCacheImpl();
				}
				catch (Exception)
				{
					await UseSqlLite(s => s.Rollback()).ConfigureAwait(false);
					throw;
				}
			}

			public static void MigrateRegistrationData(PublisherBranding branding)
			{
				var userProfile = UserProfile.Retrieve();
				// Runs only while no branding is set, so an existing branding is never
				// overwritten.
				if (userProfile.registrationData.publisherBranding == null)
				{
					userProfile.registrationData = userProfile.registrationData.SetPublisherBranding(branding).SetUserOrigin(Platform.type.ToUserOrigin());
					Logger.Info($"Migration: set user branding {branding}");
					userProfile.Store();
				}
			}

			private static void MigrateUserSettings()
			{
				// Without an available multilingual dictionary, the user's languages are cut to
				// English only.
				if (UserProfile.publisherBranding.config.freemium.multilingualDictionary == null || !UserProfile.publisherBranding.config.freemium.multilingualDictionary.IsAvailable())
				{
					UserProfile.SetUserLanguages(new[] { Language.ENGLISH });
					Logger.Info("Migration: truncated user languages to ENGLISH only");
				}
			}

			private static async Task MigrateOldSubjects()
			{
				List<OldSubject> oldSubjects = await OldSubject.ReadAll().ConfigureAwait(false);
				List<ExerciseContentSubject> subjects = ExerciseContentSubject.ReadAll();
				foreach (var oldSubject in oldSubjects)
				{
					ExerciseContentSubject currSubject =
						subjects.FirstOrDefault(
							s => s.subjectId == oldSubject.migratedSubjectId);
					if (currSubject == null)
					{
						Logger.Info($"Migration: skipped missed subject id: {oldSubject.migratedSubjectId}");
						continue;
					}

					// The fields are set by name through reflection, so renaming isActive or
					// activationDate breaks this silently at run time.
					SolvoVia.Common.Utils.Reflection.SetValue(currSubject, "isActive", oldSubject.activated);
					SolvoVia.Common.Utils.Reflection.SetValue(currSubject, "activationDate", oldSubject.activationDate);
					Logger.Info(
						$"Migration: set activation for coursebook: {oldSubject.subjectId}(old id) -> {currSubject.subjectId}(new id), activated: {oldSubject.activated}, date: {oldSubject.activationDate}");

					currSubject.Store();
				}
				await DropTable<OldSubject>().ConfigureAwait(false);
				Logger.Info("Migration: dropped Subject table");
			}

			private static async Task MigrateOldUnits()
			{
				var oldUnits = await OldUnit.ReadAll().ConfigureAwait(false);
				foreach (var oldUnit in oldUnits)
				{
					if (oldUnit.activated)
					{
						var migratedSubject = ExerciseContentSubject.ById(oldUnit.migratedSubjectId);
						// Only units of an existing, active migrated subject are handled. Other
						// cases are reported by the verify and skipped.
						if (!AlpDebug.VerifyFails(migratedSubject != null && migratedSubject.isActive, $"Null subject or not active: {oldUnit.subjectIdIndexed} -> {oldUnit.migratedSubjectId}, {migratedSubject?.isActive}"))
						{
							// Matches either the migrated unit id or the original id ignoring
							// case, so units whose id did not change are still found.
							var migratedUnit = migratedSubject.units.FirstOrDefault(u => u.id == oldUnit.migratedUnitId || string.Equals(u.id.value, oldUnit.unitId, StringComparison.OrdinalIgnoreCase));
							if (migratedUnit == null)
							{
								Logger.Warn($"Unit {oldUnit.unitId} no longer exists in subject {migratedSubject.subjectId}");
							}
							else if (migratedUnit.canBeActivated)
							{
								await migratedUnit.Activate().ConfigureAwait(false);
								Logger.Info($"Migration: activated Unit {migratedUnit.id} from coursebook {migratedSubject.subjectId}");
							}
							else
							{
								Logger.Info($"Migration: deactivated Unit {migratedUnit.id} from coursebook {migratedSubject.subjectId}");
							}
						}
					}
				}
				await DropTable<OldUnit>().ConfigureAwait(false);
			}

			private static async Task MigrateLearningItemProgresses()
			{
				var dictionary = new DictionaryApi.DictionaryApi();
				List<OldPatternCard> oldPatternCards =
					await OldPatternCard.ReadPatternCards().ConfigureAwait(false);
				Logger.Info($"Migration: got {oldPatternCards.Count} pattern-like cards for migration");

				foreach (var card in oldPatternCards)
				{
					var patternLearningProgress = await card.GetOldLearningItemProgress().ConfigureAwait(false);
					// Cards that have no old progress are skipped.
					if (AlpDebug.VerifyFails(patternLearningProgress != null))
						continue;

					var senses = card.GetSensesForMigration(dictionary);
					foreach (MobileSenseId senseId in senses)
					{
						// Each matching sense gets its own copy of the pattern's progress, stored
						// under that sense's learning item id.
						LearningItemProgress senseProgress = patternLearningProgress.Clone(senseId.ToLearningItemId());
						senseProgress.Store();
						if (card.activated)
						{
							await senseProgress.AddToPractice().ConfigureAwait(false);
							Logger.Info($"Migration: activated {senseProgress.learningItemId} sense because pattern-like card {card.learningItemId} was active");
						}
					}

				}
				await DropTable<OldPatternCard>().ConfigureAwait(false);

				// Removes the progress rows whose id starts with '^', the pattern ids, now that
				// the senses carry their progress. Execute also clears the cache.
				int removed = await Execute("DELETE FROM LearningItemProgress WHERE id LIKE '^%'").ConfigureAwait(false);
				Logger.Info($"Migration: cleaned all pattern LearningItemProgress'es - {removed} items total");
			}

			private static void MigrateSubscriptionToInAppPurchases()
			{
				var userProfile = UserProfile.Retrieve();
				Logger.Info($"Migrating user profile from version '{userProfile.storedByAppVersion ?? "UNKNOWN"}'... UserProfile: " +
				            Json.Serialize(userProfile));
				var subscription = userProfile.subscription;
				if (subscription != null)
				{
					Logger.Info($"Found subscription for migration: '{Json.Serialize(subscription)}'");
					// A subscription with no unlocked features is made to unlock everything before
					// it is recorded as a purchase. One that already unlocks features is only
					// reported by the verify.
					if (subscription.GetUnlockedFeatures().None())
						subscription.MakeUnlockEverything(UserProfile.publisherBranding);
					else
						AlpDebug.Verify(subscription.GetUnlockedFeatures().None(), "Do not update from alpha versions");
					userProfile.AddPurchase(subscription);
					userProfile.subscription = null;
				}
				// Stored even without a subscription, so the profile logged above is written back.
				userProfile.Store();
			}

			private static async Task MigrateValmeTra11ToValmeTra12()
			{
				// Moves every progress entry two phases up and stores it.
				foreach (var progress in await SqliteDatabase.GetAll<LearningItemProgress>().ConfigureAwait(false))
					progress.SetPhaseAndStore(progress.phase + 2, false, false, true);

				// Resets the practice cache after all phases change, so it reflects the new
				// phases.
				await LearningItemProgress.PracticeCache.Reset().ConfigureAwait(false);
			}
		}

		#endregion Migration
	}
}
