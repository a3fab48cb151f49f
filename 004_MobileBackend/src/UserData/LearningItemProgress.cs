/*
 * Tracks one user's practice state for a learning item, stores it in SQLite, and keeps a
 * process-wide in-memory cache of the items currently in practice. Static lookups check
 * PracticeCache first and fall back to the database, creating a record when none exists.
 * PracticeCache builds its dictionary asynchronously from three sources: manually added items,
 * cards of active units in activated subjects, and unit extra items. Reset restarts that load and
 * cancels the previous one. Phase changes and add/remove calls write through SqliteDatabase.Store,
 * whose OnStored hook refreshes cache entries that already exist. Inserting and removing cache
 * entries goes through explicit PracticeCache calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.ExerciseContent;
using SQLite;

namespace MobileBackend.UserData
{
    public class LearningItemProgress : LearningItemProgressData
    {
        /// <summary>
        /// Mirrors the computed due date into a stored column. The empty setter discards any value
        /// loaded from the table, so reads always come from dueDate.
        /// </summary>
        [Column("dueDate")] public DateTime dueDateIndexed { get { return dueDate; } set { } }
        
        /// <summary>
        /// Stored and indexed so LoadAllActiveItemProgresses can query manually added items through
        /// GetAllWhere. The value comes from isDictionaryMyWordListItem, and loaded column values
        /// are ignored.
        /// </summary>
        [Column("manuallyAdded"), Indexed] public bool manuallyAddedIndexed {
            get { return isDictionaryMyWordListItem; }
            set { }
        } 

        /// <summary>
        /// Indexed like manuallyAddedIndexed so the cache load can fetch unit extra items in one
        /// query. The value comes from isUnitExtraItem.
        /// </summary>
        [Column("unitExtraItem"), Indexed] public bool unitExtraItemIndexed {
            get { return isUnitExtraItem; }
            set { }
        } 

        private PublisherBrandingConfiguration.PracticeWorkflow.PhaseConfiguration phaseConfiguration { get { return GetPhaseConfiguration(UserProfile.publisherBranding); } }
        private static PublisherBrandingConfiguration config { get { return UserProfile.publisherBranding.config; } }

        /// <summary>
        /// Computed against the current user's publisher branding on every read, so it follows any
        /// branding change.
        /// </summary>
        public DateTime dueDate {
            get { return GetDueDate(UserProfile.publisherBranding); }
        }
        /// <summary>
        /// Number of configured practice phases. SetPhaseAndStore passes new phases through
        /// BringBetween(0, MAX_PHASE).
        /// </summary>
        public static int MAX_PHASE { get { return UserProfile.publisherBranding.config.practiceWorkflow.phases.Length; } }
        public bool isActivated { get { return IsActivated(UserProfile.publisherBranding); } }
        public bool wasPracticed { get { return !practicedDate.IsZero(); } }
        public bool isDue { get { return IsDue(SystemDate.now, UserProfile.publisherBranding); } }
        /// <summary>
        /// True once phase reaches MAX_PHASE, for example phase 5 with five configured phases. Such
        /// items are left out of the practice cache.
        /// </summary>
        protected bool isLastPhase { get { return phase >= MAX_PHASE; } }

        /// <summary>
        /// Skips the cache and returns the record stored under the id's value, or a fresh progress
        /// for that id created by GetOrCreate.
        /// </summary>
        private static async Task<LearningItemProgress> RetrieveDirectly(LearningItemId learningItemId) {
            return await SqliteDatabase.GetOrCreate<LearningItemProgress>(learningItemId.value, () => new LearningItemProgress(learningItemId)).ConfigureAwait(false);
        }

        /// <summary>
        /// Prefers the cached instance, so callers share the object held in PracticeCache. Only
        /// items not in the cache are read from SQLite. The cache load is awaited first.
        /// </summary>
        public static async Task<LearningItemProgress> Retrieve(LearningItemId learningItemId) {
            return await PracticeCache.TryGetItemInPractice(learningItemId).ConfigureAwait(false) ?? 
                await RetrieveDirectly(learningItemId).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up all ids concurrently. Task.WhenAll keeps results in input order.
        /// </summary>
        public static async Task<List<LearningItemProgress>> Retrieve(IEnumerable<LearningItemId> learningItemIds) {
            return (await Task.WhenAll(learningItemIds.Select(Retrieve)).ConfigureAwait(false)).ToList();
        }


        private LearningItemProgress(LearningItemId learningItemId_) : base(learningItemId_) {}

        [UsedImplicitly, Obsolete] 
        public LearningItemProgress() {}

        /// <summary>
        /// Copies through CloningVat and gives the copy a new id. The original keeps its id, and
        /// nothing is stored.
        /// </summary>
        public LearningItemProgress Clone(LearningItemId newId) {
            var copy = CloningVat.Clone(this);
            copy.learningItemId = newId;
            return copy;
        }

        public override string ToString() {
            return $"{learningItemId}, phase: {phase}, due: {isDue}";
        }

        /// <summary>
        /// Returns the live values of the cache dictionary after awaiting the current load.
        /// </summary>
        internal static async Task<IEnumerable<LearningItemProgress>> GetAllActiveItemProgresses() {
            return (await PracticeCache.itemsInPracticeTask.ConfigureAwait(false)).Values;
        }

        internal static async Task<bool> IsItemInPractice(LearningItemId learningItemId) {
            return await GetUiProgressStatus(learningItemId) != UiProgressStatus.NOT_IN_PRACTICE;
        }
        
        /// <summary>
        /// Consults only the cache, so items at their last phase or removed items report
        /// NOT_IN_PRACTICE.
        /// </summary>
        internal static async Task<UiProgressStatus> GetUiProgressStatus(LearningItemId learningItemId) {
            var item = (await PracticeCache.itemsInPracticeTask.ConfigureAwait(false)).GetOrDefault(learningItemId, null);
            if (item == null) {
                return UiProgressStatus.NOT_IN_PRACTICE;
            } else {
                // A card with any review progress counts as in review; zero progress means
                // still in learning.
                return item.GetReviewProgress() > 0 ? UiProgressStatus.IN_REVIEW : UiProgressStatus.IN_LEARNING;
            }
        }
        

        public static async Task<IEnumerable<LearningItemProgress>> GetAllActiveDueItemProgresses() {
            return (await GetAllActiveItemProgresses().ConfigureAwait(false)).Where(p => p.isDue);
        }
        
        public static async Task<int> GetDueProgressesCount() {
            return (await GetAllActiveDueItemProgresses().ConfigureAwait(false)).Count();
        }

        /// <summary>
        /// Excludes never-practiced items (zero practicedDate) and lists the most recently
        /// practiced first.
        /// </summary>
        public static async Task<IEnumerable<LearningItemProgress>> GetLastPracticedItems() {
            return (await GetAllActiveItemProgresses().ConfigureAwait(false))
                .Where(i => !i.practicedDate.IsZero()).
                OrderByDescending(i => i.practicedDate);
        }

        public static async Task<DateTime> GetNearestDueDate() {
            return GetNearestDueDate((await GetAllActiveItemProgresses().ConfigureAwait(false)).ToArray());
        }

        /// <summary>
        /// Worked cases: no progresses gives default(DateTime); any item already due gives
        /// SystemDate.now; otherwise due dates on day 3 and day 1 give day 1.
        /// </summary>
        internal static DateTime GetNearestDueDate(LearningItemProgress[] progresses) {
            if (progresses.Length == 0) { return default(DateTime); } 
            if (progresses.Any(p => p.isDue)) { return SystemDate.now; }
            return progresses.Min(p => p.dueDate);
        }

        /// <summary>
        /// Counts the subject's progresses by highest phase reached and skips 0. For example,
        /// maxPhase values 0, 1, 1, 3 give {1: 2, 3: 1}.
        /// </summary>
        public static async Task<Dictionary<int, int>> GetStatistics(SubjectId subjectId) {
            return (await Subject.ById(subjectId).GetProgresses().ConfigureAwait(false))
                .Where(p => p.maxPhase != 0)
                .GroupBy(p => p.maxPhase)
                .ToDictionary(g => g.Key, g => g.Count());
        }
        
        public void IncrementPhaseAndStore() {
            SetPhaseAndStore(phase + 1);
        }
        
        public void DecrementPhaseAndStore() {
            SetPhaseAndStore(phase - 1);
        }

        /// <summary>
        /// Advances the phase and practice date in memory only, without the due check. A later
        /// Store is needed to persist the change.
        /// </summary>
        public void IncrementPhase() {
            SetPhaseAndStore(phase + 1, checkIsDue: false, updatePracticeDate: true, store: false);
        }

        /// <summary>
        /// Optionally asserts the item is due, bounds the new phase, and raises maxPhase so it
        /// keeps the highest phase ever reached. For example, decrementing from 2 to 1 leaves
        /// maxPhase at 2. Storing triggers OnStored, which refreshes the cache entry.
        /// </summary>
        internal void SetPhaseAndStore(int phase_, bool checkIsDue = true, bool updatePracticeDate = true, bool store = true) {
            if (checkIsDue) { AlpDebug.Verify(isDue); }
            phase = phase_.BringBetween(0, MAX_PHASE);
            maxPhase = Math.Max(maxPhase, phase);
            if (updatePracticeDate) { 
                practicedDate = SystemDate.now;  
            }
            if (store) { SqliteDatabase.Store(this); }
        }

        /// <summary>
        /// Picks one of three ways to add, in priority order: a card of an active unit, then an
        /// extra card of such a unit, otherwise a personal dictionary word.
        /// </summary>
        public async Task AddToPractice() {
            var enclosingUnits = learningItemId.GetActiveAndAvailableUnits();

            if (enclosingUnits.SelectMany(u => u.cards).Contains(learningItemId)) {
                AddToActiveUnit();
            }
            else {
                if (enclosingUnits.SelectMany(u => u.extraCards).Contains(learningItemId)) {
                    AddToUnitExtraItems();
                }
                else {
                    var userProfile = UserProfile.Retrieve();
                    AddToDictionaryMyWordList();

                    // Only never-practiced items start at the branding's configured start phase;
                    // previously practiced ones keep their phase.
                    if (!wasPracticed) {
                        phase = userProfile.registrationData.publisherBranding.config.practiceWorkflow.addToPersonalDictionaryStartPhase;
                    }
                        
                    userProfile.essentialAddToPracticeCounter.OnCardAdded(this);
                }
            }

            // Storing alone cannot insert a new cache entry, because OnStored updates only entries
            // already cached. The explicit call below adds it.
            SqliteDatabase.Store(this);
            await PracticeCache.LearningItemAddedToPractice(this).ConfigureAwait(false);
        }

        public async Task RemoveFromPractice() {
            Remove();
            // The cache entry is removed before storing so that OnStored's UpdateItem finds no
            // entry and cannot put the removed item back.
            await PracticeCache.LearningItemRemovedFromPractice(learningItemId).ConfigureAwait(false);
            SqliteDatabase.Store(this);
        }

        public double GetLearnProgress() {
            return GetLearnProgress(config);
        }

        public double GetReviewProgress() {
            return GetReviewProgress(config);
        }

        /// <summary>
        /// Each store of an item already in the practice cache replaces its entry with this
        /// instance.
        /// </summary>
        public override void OnStored() {
            base.OnStored();
            PracticeCache.UpdateItem(this);
        }

        /// <summary>
        /// Holds one load task at a time. Every accessor awaits itemsInPracticeTask, so each sees
        /// whichever load Reset started last.
        /// </summary>
        internal static class PracticeCache {
            private static CancellationTokenSource cancelCacheLoad;
            internal static Task<ConcurrentDictionary<LearningItemId, LearningItemProgress>> itemsInPracticeTask;
            /// <summary>
            /// Lets a canceled load hand back the result of the newer load. It waits until the
            /// current task has completed and the current token source is not canceled, and repeats
            /// if another Reset happened in the meantime.
            /// </summary>
            private static async Task<ConcurrentDictionary<LearningItemId, LearningItemProgress>>
                CancellationValue() {
                    do { await itemsInPracticeTask.ConfigureAwait(false); }
                    while (cancelCacheLoad.IsCancellationRequested || !itemsInPracticeTask.IsCompleted);
                    return await itemsInPracticeTask.ConfigureAwait(false);
            }

            internal static async Task<ConcurrentDictionary<LearningItemId, LearningItemProgress>>
                LoadAllActiveItemProgresses(CancellationToken cancellation) {
                    try {
                        Logger.Info("PracticeCache: Reloading all active items for {0}", UserProfile.publisherBranding);

                        var manuallyAddedItems =
                            await SqliteDatabase.GetAllWhere<LearningItemProgress>(lp => lp.manuallyAddedIndexed)
                                .ConfigureAwait(false);
                        // Coursebook card ids are collected here and resolved to progresses in one
                        // batch after the loops.
                        List<LearningItemId> coursebookActivatedItems = new List<LearningItemId>();

                        var unitExtraItemsProgresses =
                            await SqliteDatabase.GetAllWhere<LearningItemProgress>(lp => lp.unitExtraItemIndexed)
                                .ConfigureAwait(false);
                        List<LearningItemProgress> activatedUnitExtraItemsProgresses = new List<LearningItemProgress>();

                        Logger.Debug("PracticeCache: Processing subjects");

                        foreach (var subject in await Subject.ReadActivated().ConfigureAwait(false)) {
                            Logger.Debug("PracticeCache: Processing subject {0}", subject);
                            var added = 0;

                            // subgroups of lambdas are relly slow
                            foreach (var unit in subject.activeUnits) {
                                foreach (var learningItem in unit.cards) {
                                    // Cards already in the manual list are skipped because their
                                    // progress is already loaded.
                                    if (manuallyAddedItems.None(i => i.learningItemId == learningItem)) {
                                        added++;
                                        coursebookActivatedItems.Add(learningItem);
                                    }
                                    if (cancellation.IsCancellationRequested) { return await CancellationValue().ConfigureAwait(false); }
                                }
                                
                                // Keeps only those extra-item progresses whose ids belong to this
                                // active unit's extraCards.
                                activatedUnitExtraItemsProgresses.AddRange(
                                    unitExtraItemsProgresses.Where(p => unit.extraCards.Contains(p.learningItemId)));
                            }
                            Logger.Debug("PracticeCache: Added {0} items from subject {1}", added, subject);
                        }

                        // Once cancellation is seen, remaining ids yield null instead of a query.
                        // Those nulls never reach the merge, because the check below returns
                        // first.
                        var coursebookActivatedItemsProgresses = await Task.WhenAll(
                            coursebookActivatedItems.Distinct().Select(id => !cancellation.IsCancellationRequested
                                ? RetrieveDirectly(id)
                                : Task.FromResult<LearningItemProgress>(null)))
                            .ConfigureAwait(false);

                        if (cancellation.IsCancellationRequested) { return await CancellationValue().ConfigureAwait(false); }

                        // The merge order sets precedence: when an id appears more than once, the
                        // manually added record wins, then the coursebook one, then the unit extra
                        // one. Finished and removed items are dropped before grouping.
                        var itemProgresses = manuallyAddedItems
                            .Concat(coursebookActivatedItemsProgresses)
                            .Concat(activatedUnitExtraItemsProgresses)
                            .Where(p => !p.isLastPhase && !p.isRemoved)
                            .GroupBy(lp => lp.learningItemId)
                            .ToDictionary(g => g.Key, g => g.First());

                        if (cancellation.IsCancellationRequested) { return await CancellationValue().ConfigureAwait(false); }

                        Logger.Info("PracticeCache: Done loading active item progresses: {0} items for branding {1}", itemProgresses.Count, UserProfile.publisherBranding);
                        return new ConcurrentDictionary<LearningItemId, LearningItemProgress>(itemProgresses);
                    }
                    finally {
                        if (cancellation.IsCancellationRequested) { Logger.Info("PracticeCache: Active item cache loading canceled"); }
                    }
                }

            static PracticeCache() {
                Reset();
            }

            /// <summary>
            /// The new token source and task are published before the old load is canceled. That
            /// way the canceled load's CancellationValue waits on the new task rather than on
            /// itself.
            /// </summary>
            internal static Task Reset()
            {
                var oldTaskCancel = cancelCacheLoad;
                var oldTask = itemsInPracticeTask;

                cancelCacheLoad = new CancellationTokenSource();
                itemsInPracticeTask = LoadAllActiveItemProgresses(cancelCacheLoad.Token);

                // Null only on the first call, from the static constructor.
                if (oldTask != null)
                {
                    oldTaskCancel.Cancel();
                }

                return itemsInPracticeTask;
            }

            internal static void Initialize() {} // static ctor will do everything needed, this is just to force the static constructor to be called

            /// <summary>
            /// Inserts the entry, or replaces an existing one, with this instance.
            /// </summary>
            internal static async Task LearningItemAddedToPractice(LearningItemProgress itemProgress) {
                (await itemsInPracticeTask.ConfigureAwait(false))
                    .AddOrUpdate(itemProgress.learningItemId, itemProgress, (id, progress) => itemProgress);
            }

            internal static async Task LearningItemRemovedFromPractice(LearningItemId learningItemId) {
                (await itemsInPracticeTask.ConfigureAwait(false)).TryRemove(learningItemId);
            }

            /// <summary>
            /// Returns null when the id is not cached.
            /// </summary>
            internal static async Task<LearningItemProgress> TryGetItemInPractice(LearningItemId learningItemId) {
                LearningItemProgress item;
                (await itemsInPracticeTask.ConfigureAwait(false))
                    .TryGetValue(learningItemId, out item);
                return item;
            }
            
            internal static void UpdateItem(LearningItemProgress itemProgress) {
                // Blocks the calling thread until the current load finishes.
                var dict = itemsInPracticeTask.Result;
                if(!dict.ContainsKey(itemProgress.learningItemId)) return; // too many kinds of items, don't need cache all of them
                dict
                    .AddOrUpdate(itemProgress.learningItemId, itemProgress, (id, progress) => itemProgress);
            }
        }
    }
}
