/*
 * A single shared instance relays change notifications for book covers and stores. Publishers call
 * the matching On method, and the handlers subscribed to that event receive the changed object.
 * There is no state beyond the two event subscriber lists.
 */
namespace Nornelin.Notifications
{
    using Nornelin.DataModel.Objects;
    using Client.ELNONIX.Objects;

    public class EventsService
    {
        /// <summary>
        /// Created when the type is initialized; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static EventsService current = new EventsService();

        public static EventsService Current
        {
            get
            {
                return current;
            }
        }

        private EventsService()
        {
        }

        public delegate void BookCoverUpdateHandler(BookCover cover);

        public event BookCoverUpdateHandler BookCoverUpdated;

        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise invokes every subscriber with the
        /// same cover.
        /// </summary>
        public void OnBookCoverUpdated(BookCover cover)
        {
            if (this.BookCoverUpdated != null)
            {
                this.BookCoverUpdated(cover);
            }
        }

        public delegate void StoreUpdateHandler(IStore store);

        public event StoreUpdateHandler StoreUpdated;

        /// <summary>
        /// Same pattern as the cover notification, carrying the changed store.
        /// </summary>
        public void OnStoreUpdated(IStore store)
        {
            if (this.StoreUpdated != null)
            {
                this.StoreUpdated(store);
            }
        }
    }
}
