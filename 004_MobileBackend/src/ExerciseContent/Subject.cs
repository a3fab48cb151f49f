/*
 * Combines a subject's coursebook content with its persisted per-user state and keeps all subjects
 * in one static list that the rest of the app reads. ReadAllImpl builds that list once from the
 * publisher's coursebook subjects, taking the stored row when the database returns one and
 * otherwise building a fresh Subject from content. ReadAll then hides subjects that should not
 * appear on the dashboard. Titles, images, order and card counts are read live from SubjectContent
 * by subjectId, while activation state and units sit in the user data base class. Activate and
 * DeActivate store the subject, and OnStored puts the stored instance back into the cached list.
 * Practice helpers gather learning item progresses limited to items of active units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.UserData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

#pragma warning disable 618
namespace MobileBackend.ExerciseContent
{
    [Table("SubjectPersistence")]
    public class Subject : SubjectUserData
    {
        /// <summary>
        /// Shared list built by ReadAllImpl, where null means not built yet. ResetCache and
        /// ResetCacheImpl set it back to null, and OnStored replaces entries in place.
        /// </summary>
        private static volatile List<Subject> allSubjectsCache;

        /// <summary>
        /// The key is derived from content, so the setter discards any assigned value, and a
        /// subject without content has a null key.
        /// </summary>
        [PrimaryKey][Column("id")]
        public override string databasePrimaryKey
        {
            get
            {
                return GetId(content);
            }
            set { }
        }

        /// <summary>
        /// Joins publisher and subject id with a pipe, so publisher "p" and id "s" give "p|s"; null
        /// content gives null.
        /// </summary>
        private static string GetId([CanBeNull] SubjectContent content)
        {
            return
                content == null ? null
                : content.publisher.value + "|" + content.id.value;
        }

        /// <summary>
        /// Accepts either an object that wraps the subject under a "subject" property or the
        /// subject object itself.
        /// </summary>
        [UsedImplicitly][JsonCustomDeserializer]
        private static Subject Deserialize(JToken json, JsonSerializer ignored)
        {
            var subject = json["subject"];
            return (subject != null) ? Json.Deserialize<Subject>(subject) : Json.Deserialize<Subject>(json);
        }

        [JsonIgnore][UsedImplicitly][Ignore]
        public IReadOnlyList<Unit> units => unitsForJson;

        /// <summary>
        /// The getter casts the stored UnitUserData entries to Unit once and keeps that list in
        /// unitsCache until it is reset; the cast throws if an entry is not a Unit. The setter
        /// ignores null.
        /// </summary>
        [JsonProperty("units")][UsedImplicitly][Ignore]
        private List<Unit> unitsForJson
        {
            get
            {
                return unitsCache.Get(() => unitsData.Cast<Unit>().ToList());
            }
            set
            {
                if (value == null)
                    return;
                unitsData = value.Cast<UnitUserData>().ToList();
            }
        }

        /// <summary>
        /// The unit must already point back to this subject, and the cache reset makes units
        /// include the new entry.
        /// </summary>
        internal void AddUnit(Unit unit)
        {
            AlpDebug.Verify(unit.subject == this);
            unitsData.Add(unit);
            unitsCache.Reset();
        }

        /// <summary>
        /// Re-evaluated on each enumeration, so it reflects the current isActiveAndAvailable of
        /// every unit.
        /// </summary>
        internal IEnumerable<Unit> activeUnits => units.Where(u => u.isActiveAndAvailable);

        /// <summary>
        /// Looked up on each access from the profile's current branding and region, so the title,
        /// image and order properties follow any change to either.
        /// </summary>
        public SubjectContent content => SubjectContent.ById(UserProfile.publisherBranding, UserProfile.culturalRegion, subjectId);

        public string title => content.title;

        public string subTitle => content.subTitle;

        /// <summary>
        /// A space is added only for a non-empty subTitle, so "Math" and "B1" give "Math B1", while
        /// "Math" and "" give "Math".
        /// </summary>
        public string fullTitle => title + (subTitle.IsNullOrEmpty() ? "" : " " + subTitle);

        public string image => content.image;

        public string description => content.description;

        /// <summary>
        /// Holds the Unit list built by unitsForJson; AddUnit, the constructor and OnDeserialized
        /// reset it after changing unitsData.
        /// </summary>
        [Transient]
        private readonly AlpLazy unitsCache = new AlpLazy();

        [UsedImplicitly][Obsolete("Shouldn't be called directly")]
        public Subject() { }

        /// <summary>
        /// Copies persisted state first, then rebuilds units in coursebook order, so whatever the
        /// copy placed in unitsData is replaced. Each content unit is paired with the persisted
        /// unit that has the same id, if there is one. Persisted units with no matching content
        /// unit are not carried over.
        /// </summary>
        [Obsolete("Only to be called from static Subject methods and from tests")]
        internal Subject([NotNull] SubjectContent coursebookSubject, [CanBeNull] Subject persistedState)
            : base(coursebookSubject)
        {
            if (persistedState != null)
                CloningVat.ShallowCopyInto(persistedState, this);

            unitsData = new List<UnitUserData>(coursebookSubject.units.Count);
            unitsCache.Reset();

            foreach (var unit in coursebookSubject.units)
            {
                Unit unitDb = null;
                if (persistedState != null)
                {
                    unitDb = persistedState.units.VerifySingleOrDefault(u => u.id == unit.id);
                }

                unitsData.Add(new Unit(this, unit, unitDb));
            }
        }

        public override string ToString()
        {
            return "Subject " + fullTitle;
        }

        /// <summary>
        /// Visible subjects whose content is not a general word list.
        /// </summary>
        public static List<Subject> ReadAllRegular()
        {
            return ReadAll().Where(n => n.content.generalWordList == false).ToList();
        }

        /// <summary>
        /// Visible subjects whose content is a general word list.
        /// </summary>
        public static List<Subject> ReadAllGeneralWordList()
        {
            return ReadAll().Where(n => n.content.generalWordList == true).ToList();
        }

        /// <summary>
        /// Also clears the content cache, so the next ReadAllImpl rebuilds subjects from fresh
        /// content.
        /// </summary>
        public static void ResetCache()
        {
            SubjectContent.ResetCache();
            allSubjectsCache = null;
        }

        public static List<Subject> ReadAll()
        {
            return ReadAllImpl().Where(IsVisibleOnDashBoard).ToList();
        }

        /// <summary>
        /// Purchased subjects are always shown. Otherwise the single unlockable decides: hidden if
        /// it is purchase-only, hidden if it is purchase-or-freemium while the user has any active
        /// in-app purchase, and shown in every other case.
        /// </summary>
        private static bool IsVisibleOnDashBoard(Subject s)
        {
            if (s.subjectId.IsPurchased())
                return true;

            var unlockable = s.GetSingleUnlockable();

            if (unlockable.availableOnlyIfPurchased)
                return false;

            if (unlockable.availableIfPurchasedOrFreemium && UserProfile.Retrieve().GetActiveInAppPurchases().Any())
                return false;

            return true;
        }

        /// <summary>
        /// Activates visible subjects one at a time in ReadAll order. Only the first receives true,
        /// so only it may auto-activate its first unit.
        /// </summary>
        public static async Task ActivateAllSubjects()
        {
            var first = true;
            foreach (var coursebookSubject in ReadAll())
            {
                await coursebookSubject.Activate(first).ConfigureAwait(false);
                if (first)
                    first = false;
            }
        }

        /// <summary>
        /// The list is built outside the lock, so two threads may both build one. The lock together
        /// with ?? keeps whichever list was stored first and hands that list to both callers.
        /// </summary>
        private static List<Subject> ReadAllImpl()
        {
            if (allSubjectsCache != null)
                return allSubjectsCache;

            var allSubjects = new List<Subject>();
            foreach (var content in UserProfile.publisherBranding.CoursebookSubjects(UserProfile.culturalRegion))
            {
                // The factory yields null, so a null result means no stored row exists. Reading
                // .Result blocks until the database call finishes.
                var db = SqliteDatabase.GetOrCreate<Subject>(GetId(content), () => null).Result;
                if (db == null)
                    allSubjects.Add(new Subject(content, null));
                else
                    allSubjects.Add(db);
            }

            foreach (var s in allSubjects)
            {
                AlpDebug.Verify(s.units.All(u => u.subject != null));
                AlpDebug.Verify(s.content != null);
            }

            lock (typeof(Subject))
            {
                // Subjects whose content lookup gives null are left out of the cache.
                allSubjectsCache = allSubjectsCache ?? allSubjects.Where(n => n.content != null).ToList();
            }
            return allSubjectsCache;
        }

        [OnDeserialized]
        [UsedImplicitly]
        private void OnDeserialized(StreamingContext ignored)
        {
            // Test subjects keep their units exactly as deserialized.
            if (subjectId.isTest)
            {
                return;
            }
            // Finds the content whose derived key equals the stored key. It then rebuilds the
            // units through the constructor, passing this object as the persisted state, and keeps
            // only the rebuilt unit list.
            var contentFromAPI = UserProfile.publisherBranding.CoursebookSubjects(UserProfile.culturalRegion)
                .FirstOrDefault(s => GetId(s) == databasePrimaryKey);

            if (AlpDebug.Verify(contentFromAPI != null))
            {
                var subject = new Subject(contentFromAPI, this);
                unitsData = subject.unitsData;
                unitsCache.Reset();
            }
        }

        /// <summary>
        /// Searches ReadAllImpl, so subjects hidden by IsVisibleOnDashBoard are found too.
        /// </summary>
        [CanBeNull]
        public static Subject ById(SubjectId subjectId)
        {
            return ReadAllImpl().VerifySingle(s => s.subjectId == subjectId);
        }

        [CanBeNull]
        public static Subject GetVocabularySubject()
        {
            // Returns null when that subject is missing or hidden from the dashboard.
            return ReadAll().FirstOrDefault(s => s.subjectId.value == "consumer_coursebook");
        }

        public int order => content.order;
        
        [Obsolete("Use UserProfile.ResetCache instead")]
        internal static void ResetCacheImpl()
        {
            allSubjectsCache = null;
            SqliteDatabase.ResetCacheImpl();
        }

        /// <summary>
        /// Counts due items across all active item progresses, not only those of one subject.
        /// </summary>
        public static async Task<int> GetDueCardsCount(DateTime date)
        {
            return (await LearningItemProgress.GetAllActiveItemProgresses().ConfigureAwait(false))
                .Count(p => p.IsDue(date, UserProfile.publisherBranding));
        }

        /// <summary>
        /// Subjects that are active and have at least one unit that is not both active and
        /// available.
        /// </summary>
        public static async Task<List<Subject>> GetListOfSubjectsWithNotActiveUnits()
        {
            return (await ReadActivated()).Where(s => s.units.Any(u => !u.isActiveAndAvailable)).ToList();
        }

        /// <summary>
        /// With no active unit, returns the first unit. Otherwise returns the unit after the last
        /// active one, or null if that was the last unit or the subject is not available. With
        /// units A, B, C and B last active, it gives C; with C active, it gives null.
        /// </summary>
        public Unit GetNextUnitToActivate()
        {
            AlpDebug.Verify(units.Count > 0);

            var index = units.FindLastIndex(u => u.isActiveAndAvailable);
            if (index < 0)
                return units.First();

            return subjectId.IsAvailable() ? units.ElementAtOrDefault(index + 1) : null;
        }

        public static IEnumerable<Subject> ByLearningItemId(LearningItemId learningItemId)
        {
            return learningItemId.GetSubjectContents(UserProfile.publisherBranding, UserProfile.culturalRegion).Select(s => ById(s.id));
        }

        /// <summary>
        /// Contains no await, so the returned task is already complete when the method returns.
        /// </summary>
        public async Task DeActivate()
        {
            if (!isActive)
                return;
            isActive = false;
            SqliteDatabase.Store(this);
        }

        /// <summary>
        /// activationDate is set only on the first activation, so activating again after DeActivate
        /// keeps the original date and never auto-activates a unit. The first unit is activated
        /// only when the publisher config allows it, the caller asks for it, and no activated
        /// subject has an active unit. The &amp; evaluates both operands but gives the same result
        /// as &amp;&amp; for these bools.
        /// </summary>
        public async Task Activate(bool activateFistUnit = true)
        {
            if (isActive)
                return;
            isActive = true;
            if (activationDate.IsZero())
            {
                activationDate = SystemDate.now;

                if (UserProfile.publisherBranding.config.practiceWorkflow.activateFirstUnitByDefault
                    & activateFistUnit)
                {
                    var activated =
                        (await ReadActivated().ConfigureAwait(false)).Any(s => s.units.Any(u => u.isActive));

                    if (!activated)
                    {
                        AlpDebug.Verify(units.Count > 0);
                        await units[0].Activate().ConfigureAwait(false);
                    }
                }
            }
            
            SqliteDatabase.Store(this);
        }

        /// <summary>
        /// If the cache holds a different object under the same key, the stored instance replaces
        /// it, so later reads see the stored state. Calling this before the cache exists builds the
        /// cache first.
        /// </summary>
        [Obsolete("This can only be called from BaseSqliteObjectExt")]
        public override void OnStored()
        {
            var all = ReadAllImpl();
            var index = all.IndexOf(s => s.databasePrimaryKey == databasePrimaryKey, -1);
            AlpDebug.Verify(units.All(u => u.subject != null));
            if (AlpDebug.Verify(index != -1) && this != all[index])
            {
                all[index] = this;
            }

            LearningItemProgress.PracticeCache.Reset();
        }

        /// <summary>
        /// Visible subjects that are active, wrapped in an already completed task.
        /// </summary>
        public static Task<List<Subject>> ReadActivated()
        {
            return Task.FromResult(ReadAll().Where(s => s.isActive).ToList());
        }

        public int cardsCount => content.cardsCount;

        /// <summary>
        /// A subject without content contains nothing.
        /// </summary>
        public bool Contains(LearningItemId learningItemId)
        {
            return content?.Contains(learningItemId) ?? false;
        }
        
        public static bool ContainsActiveItem(List<Unit> activeUnits, LearningItemId learningItemId)
        {
            return activeUnits.Any(u => u.Contains(learningItemId));
        }

        /// <summary>
        /// ToHashSet removes cards shared by several units before the progress fetches start, and
        /// all fetches then run concurrently.
        /// </summary>
        public async Task<IEnumerable<LearningItemProgress>> GetProgresses()
        {
            var tasks = units.SelectMany(u => u.cards).ToHashSet().Select(c => c.GetProgress()).ToArray();
            await Task.WhenAll(tasks).ConfigureAwait(false);
            return tasks.Select(t => t.Result);
        }

        /// <summary>
        /// Takes a snapshot of the active units once, so the filter does not re-scan units for
        /// every progress.
        /// </summary>
        private async Task<IEnumerable<LearningItemProgress>> GetDueProgresses()
        {
            var active = activeUnits.ToList();
            return (await LearningItemProgress.GetAllActiveDueItemProgresses().ConfigureAwait(false))
                .Where(p => ContainsActiveItem(active, p.learningItemId));
        }

        public async Task<MobileFeedbackApi.PracticeSession> StartPractice()
        {
            return await MobileFeedbackApi.PracticeSession.Create((await GetDueProgresses().ConfigureAwait(false)).ToArray(), false).ConfigureAwait(false);
        }

        /// <summary>
        /// Over items of this subject's active units, reports how many are due, how many there are
        /// in total, and the nearest due date.
        /// </summary>
        public async Task<DueCardInfo> GetDueCardInfo()
        {
            var active = activeUnits.ToList();
            var learningItemProgresses = (await LearningItemProgress.GetAllActiveItemProgresses().ConfigureAwait(false))
                .Where(p => ContainsActiveItem(active, p.learningItemId))
                .ToArray();
            return new DueCardInfo(
                learningItemProgresses.Count(n => n.isDue),
                learningItemProgresses.Length,
                LearningItemProgress.GetNearestDueDate(learningItemProgresses)
                );
        }
    }

    /// <summary>
    /// Immutable result of GetDueCardInfo.
    /// </summary>
    public class DueCardInfo
    {
        public readonly int dueCardsCount;
        public readonly int activeCardsCount;
        public readonly DateTime nearestDueDate;

        public DueCardInfo(int dueCardsCount,int activeCardsCount, DateTime nearestDueDate)
        {
            this.dueCardsCount = dueCardsCount;
            this.activeCardsCount = activeCardsCount;
            this.nearestDueDate = nearestDueDate;
        }
    }
}
