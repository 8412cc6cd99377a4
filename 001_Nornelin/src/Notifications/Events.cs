/*
 * Delegate types for notifying that a book cover or a store has changed.
 */
using Client.ELNONIX.Objects;

namespace Nornelin.Notifications
{
    public delegate void BookCoverUpdateHandler(Nornelin.DataModel.Objects.BookCover cover);
    public delegate void StoreUpdateHandler(IStore store);
}
