/*
 * Exercises synchronization with notification rows under fresh Guid ids, so the tests do not
 * disturb each other on the shared server. A device is modelled only by the revision it passes. A
 * default ObjectRevision asks for everything. Each response carries the new server revision and
 * the rows the caller has not yet seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Synchronization through the app's client; the devices of one user differ only in the last
    /// revision each has seen.
    /// </summary>
    public class SyncTests
    {
        private static Task<SyncResponse> Sync(ObjectRevision seen, params BaseDatabaseObject[] rows)
        {
            return ISynchronizationService.instance.Synchronize(seen, rows.ToList());
        }

        private static UserNotificationData Note(string id, string title, DateTime modified)
        {
            // The body is empty. The second test varies only modificationDate to decide which of
            // two copies with one id wins.
            return new UserNotificationData(new NotificationId(id), title, "", UserNotificationData.OkButton, UserNotificationData.NotificationSource.USER_MESSAGE) {modificationDate = modified};
        }

        private static bool Has(SyncResponse response, string id, string title)
        {
            return response.updates.OfType<UserNotificationData>().Any(n => n.id.value == id && n.title == title);
        }

        [Fact]
        public async Task RowSentByOneDevice_ReachesAnotherAfterItsRevision_NotTheSender()
        {
            await TestServer.Started();
            var id = Guid.NewGuid().ToString();
            var start = (await Sync(new ObjectRevision())).serverRevision;

            var sender = await Sync(start, Note(id, "first", DateTime.UtcNow));
            var other = await Sync(start);
            // The sender, syncing from the revision it got back, is not sent its own row again,
            // while a device still at start receives it.
            var senderAgain = await Sync(sender.serverRevision);

            Assert.True(sender.serverRevision > start);
            Assert.False(Has(sender, id, "first"));
            Assert.True(Has(other, id, "first"));
            Assert.False(Has(senderAgain, id, "first"));
        }

        [Fact]
        public async Task RowOlderThanTheServersCopy_IsAnsweredWithThatCopy()
        {
            await TestServer.Started();
            var id = Guid.NewGuid().ToString();
            var seen = (await Sync(new ObjectRevision(), Note(id, "newer", DateTime.UtcNow))).serverRevision;

            // This has the same id but is an hour older, so the server answers with its newer
            // copy. The full sync below shows it never stores this one.
            var stale = await Sync(seen, Note(id, "older", DateTime.UtcNow.AddHours(-1)));

            Assert.True(Has(stale, id, "newer"));
            Assert.False(Has(await Sync(new ObjectRevision()), id, "older"));
        }
    }
}
