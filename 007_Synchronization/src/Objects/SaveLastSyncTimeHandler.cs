/*
 * Callback that stores the last sync time; SyncManager passes it on to SyncStorage.
 */
using System;

namespace Synchronization.Objects
{
    public delegate void SaveLastSyncTimeHandler(DateTime lastSync);
}
