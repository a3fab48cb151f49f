/*
 * Checks how a card's progress moves through the test branding's phases and when it is due. Each
 * test uses a fresh item with a random id, so stored progress never carries over between tests.
 */
using System;
using System.Threading.Tasks;
using MobileBackend.UserData;
using SolvoVia.Common;
using SolvoVia.Content;
using Xunit;

namespace MobileBackend.Tests
{
    /// <summary>
    /// The test branding has four phases of 0, 1, 3 and 7 days, one activation phase and two learning phases.
    /// </summary>
    public class PracticeStatusTests
    {
        private static async Task<LearningItemProgress> NewProgress()
        {
            await TestPlatform.Started();
            return await LearningItemProgress.Retrieve(LearningItemId.CreateTestId("status-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public async Task Card_IsDueAfterItsPhaseDuration_AndNeverPastTheLastPhase()
        {
            var progress = await NewProgress();
            progress.IncrementPhaseAndStore();
            progress.IncrementPhaseAndStore();
            var practiced = progress.practicedDate;
            var branding = UserProfile.publisherBranding;

            // After two increments the card waits three days: it is not due one hour short of two
            // days, and is due at three.
            Assert.False(progress.IsDue(practiced.AddDays(2).AddHours(-1), branding));
            Assert.True(progress.IsDue(practiced.AddDays(3), branding));

            progress.IncrementPhaseAndStore();
            progress.IncrementPhaseAndStore();
            progress.IncrementPhaseAndStore();
            // Further increments stop at MAX_PHASE, where the card is not due even a day before
            // the latest date SystemDate allows.
            Assert.Equal(LearningItemProgress.MAX_PHASE, progress.phase);
            Assert.False(progress.IsDue(SystemDate.MaxValue.AddDays(-1), branding));
        }

        [Fact]
        public async Task Card_DueLaterTodayCountsWhenPracticedOverSixHoursAgo()
        {
            var progress = await NewProgress();
            var practiced = DateTime.Today.AddHours(8);
            // The clock is shifted only while storing, so practicedDate is 8:00 today; the finally
            // block then restores the real clock.
            SystemDate.SetCurrentDate(practiced);
            try
            {
                progress.IncrementPhaseAndStore();
            }
            finally
            {
                SystemDate.ResetCurrentDate();
            }
            var branding = UserProfile.publisherBranding;

            // With a one-day phase, 23 hours later counts as due, but 5 hours later does not,
            // being under six hours.
            Assert.True(progress.IsDue(practiced.AddHours(23), branding));
            Assert.False(progress.IsDue(practiced.AddHours(5), branding));
        }

        [Fact]
        public async Task Progress_CountsLearningThenReviewPhases_AndKeepsTheBestPhase()
        {
            var progress = await NewProgress();
            Assert.False(progress.isActivated);

            progress.IncrementPhaseAndStore();
            Assert.True(progress.isActivated);
            // One step through two learning phases gives a learn progress of 0.5.
            Assert.Equal(0.5, progress.GetLearnProgress());
            Assert.Equal(0.0, progress.GetReviewProgress());

            progress.IncrementPhaseAndStore();
            progress.IncrementPhaseAndStore();
            // Decrementing lowers phase to 2 while maxPhase stays 3. The expected values, full
            // learning and half review, match maxPhase 3 rather than phase 2.
            progress.DecrementPhaseAndStore();
            Assert.Equal(2, progress.phase);
            Assert.Equal(3, progress.maxPhase);
            Assert.Equal(1.0, progress.GetLearnProgress());
            Assert.Equal(0.5, progress.GetReviewProgress());
        }
    }
}
