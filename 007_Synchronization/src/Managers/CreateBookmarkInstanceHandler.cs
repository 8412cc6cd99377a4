/*
 * Factory callback that yields an IBookMark; SyncManager passes it on to SyncStorage.
 */
using Synchronization.Objects;

namespace Synchronization.Managers
{
    public delegate IBookMark CreateBookmarkInstanceHandler();
}
