/*
 * Callback that returns the stored last sync time; SyncManager passes it on to SyncStorage.
 */
using System;

namespace Synchronization.Objects
{
    public delegate DateTime LoadLastSyncTimeHandler();
}
