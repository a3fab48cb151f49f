/*
 * Checks that user data saved through the backend's stores reaches the SQLite file, and that the
 * sniper badge counts answers as the test expects. The two storage tests start the test platform,
 * change a record and store it. They then read the row straight from the database file through
 * ReadStored, which polls because the write lands later. The badge test sends answers straight to
 * SniperBadge and reads the level on the badge object taken from the profile.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.UserData;
using MobileBackend.UserData.Gamification;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Content;
using SQLite;
using Xunit;

namespace MobileBackend.Tests
{
    public class UserDataTests
    {
        /// <summary>
        /// Row shape for the raw query; the property names match the selected column names, so
        /// sqlite-net fills them by name.
        /// </summary>
        private class StoredRow
        {
            public string id { get; set; }
            public string jsonThis { get; set; }
        }

        /// <summary>
        /// Reads the row from the SQLite file itself, waiting for the background writer.
        /// </summary>
        private static async Task<TValue> ReadStored<TValue>(string table, string id, Func<TValue, bool> isWritten)
        {
            var settings = await TestPlatform.Started();
            // Polls up to 100 times with a 100 ms delay between tries, about ten seconds in all,
            // before giving up with a TimeoutException.
            for (var attempt = 0; attempt < 100; attempt++)
            {
                // A new connection for each attempt, disposed before the delay.
                using (var connection = new SQLiteConnection(Path.Combine(settings.dataFolder, "UserData.sqlite")))
                {
                    // The table name is put into the SQL text, while the id goes in as a bound
                    // parameter; SingleOrDefault gives null while no row exists yet and throws if
                    // more than one row matches.
                    var row = connection.Query<StoredRow>($"SELECT id, jsonThis FROM {table} WHERE id = ?", id).SingleOrDefault();
                    var value = row == null ? default(TValue) : Json.Deserialize<TValue>(row.jsonThis);
                    // The predicate tells the version with the tested change apart from an earlier
                    // one of the same row, so an older stored value keeps the loop waiting.
                    if (value != null && isWritten(value))
                        return value;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException($"{table} {id} was not written");
        }

        [Fact]
        public async Task UserProfile_IsStoredInSqliteAndReadBack()
        {
            await TestPlatform.Started();
            var profile = UserProfile.Retrieve();
            profile.isTutorialShown = true;
            profile.previousDictionarySelectedTab = 3;
            profile.Store();

            // Waits for tab 3 in particular, so a profile row already stored before this test is
            // not taken for the new one.
            var stored = await ReadStored<UserProfile>("UserProfile", "user_profile_id", p => p.previousDictionarySelectedTab == 3);

            Assert.Equal(profile.registrationData.userId, stored.registrationData.userId);
            Assert.True(stored.isTutorialShown);
        }

        [Fact]
        public async Task LearningItemProgress_IsStoredInSqliteAndReadBack()
        {
            await TestPlatform.Started();
            // A fresh GUID-based id keeps rows from earlier runs out, so two increments lead the
            // new item to phase 2.
            var id = LearningItemId.CreateTestId("stored-" + Guid.NewGuid().ToString("N"));
            var progress = await LearningItemProgress.Retrieve(id);

            progress.IncrementPhaseAndStore();
            progress.IncrementPhaseAndStore();

            var stored = await ReadStored<LearningItemProgress>("LearningItemProgress", id.value, p => p.phase == 2);
            Assert.Equal(2, stored.maxPhase);
            Assert.False(stored.practicedDate.IsZero());
        }

        [Fact]
        public async Task SniperBadge_NeedsFiveCorrectFirstAttemptsInARow()
        {
            await TestPlatform.Started();
            var badge = UserProfile.GetBadge<SniperBadge>();
            var startLevel = badge.level;

            // Four right, one wrong, then four right: the wrong answer breaks the streak, so the
            // level stays put; the tenth answer makes five right in a row and raises it by one.
            foreach (var correct in new[] {true, true, true, true, false, true, true, true, true})
                SniperBadge.OnUserAnswer(correct);
            Assert.Equal(startLevel, badge.level);

            SniperBadge.OnUserAnswer(true);
            Assert.Equal(startLevel + 1, badge.level);
        }
    }
}
