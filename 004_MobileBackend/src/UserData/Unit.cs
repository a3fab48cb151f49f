/*
 * Combines a unit's stored user state with its content and progress records. Unit content is
 * loaded lazily from the owning subject. Activation changes are stored by saving the whole
 * subject, and they reset the practice cache. The progress queries gather LearningItemProgress
 * records for the unit's cards plus qualifying extra cards. StartPractice, the status methods and
 * the progress averages are all built on those records.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.DictionaryApi;
using SolvoVia.ServerApi;
using SolvoVia.UserData.Gamification;
using static MobileBackend.MobileFeedbackApi;

namespace MobileBackend.UserData
{
    public class Unit : UnitUserData, IUnit
    {
        /// <summary>
        /// Volatile so the unlocked first read in unitContent sees a value fully published by
        /// another thread.
        /// </summary>
        [SolvoVia.Common.Transient] private volatile UnitContent unitContent_;
        [SolvoVia.Common.Transient]
        public ExerciseContent.Subject subject;

        [UsedImplicitly, Obsolete("do not use")]
        private Unit()
        {
        }

        [Obsolete("Only created from Subject")]
        public Unit(ExerciseContent.Subject subject_, UnitContent content_, [CanBeNullAttribute]Unit persistedState) : base(content_)
        {
            subject = subject_;
            isActive_ = false;

            // isActive_ is first set to false, then any persisted state is copied over it, so a
            // stored active flag takes effect.
            if (persistedState != null)
                persistedState.ShallowCopyInto(this);
        }

        public Unit(UnitId unitId, bool isActive) : base(unitId, isActive)
        {}

        /// <summary>
        /// Double-checked lazy load. The lock is taken only while the field is null, and the second
        /// read inside it means only the first thread does the lookup.
        /// </summary>
        public UnitContent unitContent
        {
            get
            {
                var localValue = unitContent_;

                if (localValue != null)
                    return localValue;

                lock (this)
                {
                    var localValue2 = unitContent_;

                    if (localValue2 != null)
                        return localValue2;

                    AlpDebug.Verify(subject != null && subject.content != null);

                    // Looks up, through VerifySingle, the unit in the subject's content whose id
                    // matches this one. That requires the subject and its content to be set.
                    unitContent_ = subject.content.units.VerifySingle(u => u.id == id);

                    return unitContent_;
                }
            }
        }

        public bool isActiveAndAvailable
        {
            get { return canBeActivated && isActive; }
        }

        public bool isActive
        {
            get { return isActive_; }
            // Each change stores the owning subject through Store.
            private set
            {
                isActive_ = value;
                Store();
            }
        }

        public async Task<UiProgressStatus> GetUiProgressStatus()
        {
            if (!isActive)
                return UiProgressStatus.NOT_IN_PRACTICE;

            if (await GetReviewProgress().ConfigureAwait(false) > 0)
                return UiProgressStatus.IN_REVIEW;

            return UiProgressStatus.IN_LEARNING;
        }

        public async Task<System.Collections.Generic.IEnumerable<LearningItemProgress>> GetProgresses()
        {
            var progresses = await LearningItemProgress.Retrieve(cards).ConfigureAwait(false);
            // Extra cards count only when their progress reports isUnitExtraItem. Progresses for
            // regular cards are all kept.
            var extraCardsProgresses = 
                (await LearningItemProgress.Retrieve(extraCards).ConfigureAwait(false)).Where(p => p.isUnitExtraItem);

            return progresses.Concat(extraCardsProgresses);
        }

        public bool hasExtraCards
        {
            get { return extraCards.Count > 0; }
        }

        public bool IsAvailable()
        {
            return subject.subjectId.IsAvailable();
        }

        /// <summary>
        /// Neither count awaits anything, so both finish synchronously and return the current set
        /// sizes.
        /// </summary>
        public async Task<int> GetCardsCount()
        {
            return cards.Count;
        }

        public async Task<int> GetExtraCardsCount()
        {
            return extraCards.Count;
        }

        public async Task<System.Collections.Generic.List<UiPattern>> GetCardsUiPatterns()
        {
            var sorting = UserProfile.Retrieve().learningItemSorting;
            return (await PersonalDictionary.SortLearningItems(cards.ToUiPatterns(), sorting).ConfigureAwait(false)).ToList();
        }

        public async Task<System.Collections.Generic.List<UiPattern>> GetExtraCardsUiPatterns()
        {
            return extraCards.ToUiPatterns().ToList();
        }

        public System.Collections.Generic.HashSet<LearningItemId> cards
        {
            get { return unitContent.cards; }
        }

        public System.Collections.Generic.HashSet<LearningItemId> extraCards
        {
            // A unit with no extra cards gets a new empty set on each call, so items added to that
            // set are not kept.
            get { return unitContent.extraCards ?? new System.Collections.Generic.HashSet<LearningItemId>(); }
        }

        public bool Contains(LearningItemId learningItemId)
        {
            return unitContent.Contains(learningItemId);
        }

        public string title
        {
            get { return unitContent.title; }
        }

        /// <summary>
        /// Setting the flag stores the subject. The practice cache reset is started with NoAwait,
        /// so Deactivate returns before the reset finishes.
        /// </summary>
        public async Task Deactivate()
        {
            if (isActive)
            {
                isActive = false;

                LearningItemProgress.PracticeCache.Reset().NoAwait();
            }
        }

        public async Task Activate()
        {
            if (!isActive)
            {
                // Only the first unit of an unavailable subject passes canBeActivated, and the
                // subject itself must already be active.
                AlpDebug.Verify(canBeActivated);
                AlpDebug.Verify(subject.isActive);

                isActive = true;

                LearningItemProgress.PracticeCache.Reset().NoAwait();
            }
        }

        public bool canBeActivated
        {
            get
            {
                // check for freemium
                return subject.subjectId.IsAvailable() ||
                       id == subject.units[0].id;
            }
        }

        public override string ToString()
        {
            if (subject == null)
                return "Subject is null for unit " + id;

            return "Unit " + title;
        }

        private void Store()
        {
            SqliteDatabase.Store(subject);
        }

        public enum PracticeStatus
        {
            Practice,
            Repeat
        }

        /// <summary>
        /// An inactive unit reports Practice. An active one reports Repeat only when none of its
        /// progresses is due.
        /// </summary>
        public async Task<PracticeStatus> GetPracticeStatus()
        {
            if (!isActive)
                return PracticeStatus.Practice;

            var isDueItemAvailable = (await GetProgresses().ConfigureAwait(false)).Any(p => p.isDue);

            return isDueItemAvailable ? PracticeStatus.Practice : PracticeStatus.Repeat;
        }

        /// <summary>
        /// Activates the unit if needed, then ignores removed items. If any item is due, the
        /// session holds the due items only. Otherwise all items are ordered by practicedDate,
        /// oldest first, cut into groups of five, and each group is shuffled. For example, 12 items
        /// give groups of 5, 5 and 2. The least recently practised stay near the front while the
        /// order inside each group varies.
        /// </summary>
        public async Task<PracticeSession> StartPractice()
        {
            AlpDebug.Verify(UserProfile.publisherBranding.config.practiceWorkflow.isUnitSpecificPracticeAvailable);

            if (!isActive)
                await Activate().ConfigureAwait(false);

            var progresses = (await GetProgresses().ConfigureAwait(false)).Where(p => p.isRemoved == false).ToArray();
            var duesExist = progresses.Any(p => p.isDue);
            if (duesExist)
            {
                var dues = progresses.Where(p => p.isDue);
                return await PracticeSession.Create(dues.ToArray(), true);
            }
            else
            {
                var parts = progresses
                           .OrderBy(p => p.practicedDate)
                           .Partition(5)
                           .Select(i => i.Randomize())
                           .Flatten();

                return await PracticeSession.Create(parts.ToArray(), true).ConfigureAwait(false);
            }
        }

        public async Task<double> GetLearnProgress()
        {
            // Both averages are taken over GetProgresses, and Enumerable.Average throws on an
            // empty sequence, so a unit with no progress records throws here.
            return (await GetProgresses().ConfigureAwait(false)).Average(p => p.GetLearnProgress());
        }

        public async Task<double> GetReviewProgress()
        {
            return (await GetProgresses().ConfigureAwait(false)).Average(p => p.GetReviewProgress());
        }
    }
}
