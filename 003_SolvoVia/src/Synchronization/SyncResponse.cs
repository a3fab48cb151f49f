/*
 * Immutable result of a synchronization call: the objects the server sends back, the server's
 * revision, and how long to wait before the next request.
 */
using System.Collections.Generic;
using SolvoVia.UserData;

namespace SolvoVia.Synchronization
{
    public class SyncResponse
    {
        public readonly List<BaseDatabaseObject> updates;
        public readonly ObjectRevision serverRevision;
        /// <summary>
        /// A delay in seconds, supplied by the server alongside the updates.
        /// </summary>
        public readonly long nextRequestDelaySeconds;

        public SyncResponse(List<BaseDatabaseObject> updates, ObjectRevision serverRevision, long nextRequestDelaySeconds)
        {
            this.updates = updates;
            this.serverRevision = serverRevision;
            this.nextRequestDelaySeconds = nextRequestDelaySeconds;
        }
    }
}
