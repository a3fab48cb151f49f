/*
 * Stores one learning item's spaced-repetition progress: current phase, highest phase reached,
 * last practice date and creation date. Due dates come from the branding's phase durations; past
 * the last phase, an item is never due. The membership flags are mutually exclusive, because every
 * setter first calls ResetFlags. Per-item learn and review ratios average into percentages over a
 * set of items. The record persists with the item id as its primary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;

namespace SolvoVia.UserData
{
    [Synchronizable]
    public class LearningItemProgressData : BaseDatabaseObject
    {
        private bool removed = false;
        private bool manuallyAdded = false;
        private bool unitExtraItem = false;
        internal PersonalUnitName personalUnitName;

        //-------------------------------------------------------------------------------

        [PrimaryKey, Column("id")]
        public override string databasePrimaryKey
        {
            // The key is always derived from learningItemId; the setter exists only so SQLite can
            // map the column and discards what it is given.
            get { return learningItemId.value; }
            set { /* here for sqlite */ }
        }

        //-------------------------------------------------------------------------------
        [Ignore]
        public LearningItemId learningItemId { get; protected set; }

        [Ignore]
        public int phase { get; protected set; }

        [Ignore]
        public int maxPhase { get; protected set; }

        [Ignore]
        public DateTime practicedDate { get; protected set; }

        [Ignore]
        public DateTime creationDate { get; protected set; }

        public bool isDictionaryMyWordListItem { get { return manuallyAdded; } }
        public bool isRemoved { get { return removed; } }
        public bool isUnitExtraItem { get { return unitExtraItem; } }

        private void ResetFlags()
        {
            removed = false;
            manuallyAdded = false;
            unitExtraItem = false;
        }

        //===============================================================================

        protected void AddToActiveUnit()
        {
            // All flags cleared means the item belongs to the active unit.
            ResetFlags();
            removed = false;
        }

        public void Remove()
        {
            ResetFlags();
            removed = true;
        }

        protected void AddToUnitExtraItems()
        {
            ResetFlags();
            unitExtraItem = true;
        }


        public void AddToDictionaryMyWordList()
        {
            ResetFlags();
            manuallyAdded = true;
        }

        /// <summary>
        /// Personal-unit items share the manuallyAdded flag with dictionary word-list items;
        /// ResetFlags never clears personalUnitName, so it survives later flag changes.
        /// </summary>
        public void AddToPersonalUnit(PersonalUnitName unitName)
        {
            ResetFlags();
            manuallyAdded = true;
            personalUnitName = unitName;
        }

        //===============================================================================


        public LearningItemProgressData()
        {
        }

        public LearningItemProgressData(LearningItemId learningItemId_)
        {
            learningItemId = learningItemId_;
            // Tick 0 means never practiced; IsActivated tests this through IsZero.
            practicedDate = new DateTime(0);
            creationDate = SystemDate.now;
        }

        public static LearningItemProgressData CreateDummyProgress(LearningItemId learningItemId, int phase)
        {
            var result = new LearningItemProgressData(learningItemId)
            {
                phase = phase,
                maxPhase = phase,
            };

            // Only items past phase 1 get a practice date; phase 0 or 1 stays at tick 0, which
            // counts as not activated.
            if (phase > 1)
            {
                result.practicedDate = SystemDate.now;
            }

            return result;
        }

        public void SetPhase(int phase_)
        {
            phase = phase_;
        }

        protected internal PublisherBrandingConfiguration.PracticeWorkflow.PhaseConfiguration GetPhaseConfiguration(PublisherBranding publisherBranding)
        {
            return publisherBranding.config.practiceWorkflow.phases.BoundedGet(phase);
        }

        protected DateTime GetDueDate(PublisherBranding publisherBranding)
        {
            // With 5 configured phases, phase 5 or higher returns MaxValue, so the item is never
            // due.
            if(phase>=publisherBranding.config.practiceWorkflow.phases.Length)
            {
                return SystemDate.MaxValue;
            }

            // For example, last practiced Monday at 10:00 with a phase of 3 days gives a due date
            // of Thursday at 10:00.
            return practicedDate + TimeSpan.FromDays(GetPhaseConfiguration(publisherBranding).durationDays);
        }

        public Boolean IsDue(DateTime currentDate, PublisherBranding publisherBranding)
        {
            var dueDate = GetDueDate(publisherBranding);

            if (dueDate <= currentDate) return true;

            // An item due later today also counts, if its last practice was more than 6 hours ago:
            // due at 20:00, checked at 09:00, last practiced three days ago, gives true.
            if (dueDate.Date == currentDate.Date && practicedDate.AddHours(6)<currentDate) return true;
            
            return false;
        }


        public Boolean IsActivated(PublisherBranding publisherBranding)
        {
            // Requires at least one practice and a phase of at least activationPhaseCount.
            return !practicedDate.IsZero() && phase >= publisherBranding.config.practiceWorkflow.activationPhaseCount;
        }

        public double GetTackleTheHeapRatio(PublisherBranding publisherBranding)
        {
            // Whole days from the due day to today; negative while the due date is still ahead.
            TimeSpan timeSinceDueDate = SystemDate.now.Date - GetDueDate(publisherBranding).Date;
            if (!IsActivated(publisherBranding))
            {
                // Non-activated items get an offset of -2^30, so they rank below every activated
                // item; one due 2 days ago yields -1073741822.
                return -1073741824 + timeSinceDueDate.Days;
            }
            // Seconds overdue per configured day; 0.001 keeps a zero-day phase from dividing by
            // zero. Two days overdue with a 4-day phase gives 172800 / 4.001 ≈ 43189.
            return timeSinceDueDate.TotalSeconds / (GetPhaseConfiguration(publisherBranding).durationDays + 0.001);
        }

        public double GetLearnProgress(PublisherBrandingConfiguration config)
        {
            var value = config.practiceWorkflow.learningPhaseCount;

            // With learningPhaseCount 3, maxPhase 5 gives min(5,3)/3 = 1.0, and maxPhase 1 gives
            // 0.333.
            return 1.0 * Math.Min(maxPhase, value) / value;
        }

        public double GetReviewProgress(PublisherBrandingConfiguration config)
        {
            var value = config.practiceWorkflow.phases.Length - config.practiceWorkflow.learningPhaseCount;

            // With 8 phases and 3 learning phases the divisor is 5, so maxPhase 5 gives (5-3)/5 =
            // 0.4, and maxPhase 2 gives 0.
            return 1.0 * Math.Max(0, maxPhase - config.practiceWorkflow.learningPhaseCount) / value;
        }

        public static double GetLearnProgressPercent(IEnumerable<LearningItemProgressData> progresses, PublisherBrandingConfiguration config)
        {
            // DefaultIfEmpty makes an empty input yield 0 instead of letting Average throw.
            return progresses.Select(p => p.GetLearnProgress(config)).DefaultIfEmpty(0).Average(v => v) * 100;
        }

        public static double GetReviewProgressPercent(IEnumerable<LearningItemProgressData> progresses, PublisherBrandingConfiguration config)
        {
            return progresses.Select(p => p.GetReviewProgress(config)).DefaultIfEmpty(0).Average(v => v) * 100;
        }



        [Obsolete("Migration only")]
        public static LearningItemProgressData ChangePhaseDirectly(LearningItemProgressData progress, int delta, PublisherBranding branding)
        {
            // Works on a clone, so the given progress stays unchanged; maxPhase rises only when
            // the new phase exceeds it.
            var newProgress = CloningVat.Clone(progress);
            var newPhase = progress.phase + delta;
            newProgress.phase = newPhase.BringBetween(0, branding.config.practiceWorkflow.phases.Length);
            newProgress.maxPhase = Math.Max(newProgress.maxPhase, newProgress.phase);

            return newProgress;
        }

        [Obsolete("Migration only")]
        public static LearningItemProgressData SetPracticedDateDitectly(LearningItemProgressData progress, DateTime newPracticedDate)
        {
            var newProgress = CloningVat.Clone(progress);
            newProgress.practicedDate = newPracticedDate;

            return newProgress;
        }


        // keeping the oldest creation date since the item was first seen
        public void UpdateCreationDate(DateTime newCreationDate)
        {
            // The constructor taking an id already sets creationDate, so this applies to records
            // built by the parameterless constructor or loaded with a zero date.
            if(creationDate.IsZero())
            {
                creationDate = newCreationDate;
            }
        }
    }

}
