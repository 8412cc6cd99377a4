/*
 * One shared instance, reached through Current, carries five app-wide events. Code raises an event
 * by calling its Activate method and listens by subscribing on Current. Each Activate method calls
 * handlers only when at least one is subscribed, and the string events pass a uid.
 */
using System;
namespace Nornelin.Events
{
    public class EventManager
    {
        /// <summary>
        /// Created once when the type initializes, and the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly EventManager _current = new EventManager();
        private EventManager()
        {
        }
        public static EventManager Current
        {
            get { return _current; }
        }

        public event EventHandler LibraryReloadingNeeded;
        public void ActivateLibraryReloadingNeeded()
        {
            if (LibraryReloadingNeeded != null)
                LibraryReloadingNeeded(this, System.EventArgs.Empty);
        }
        public event EventHandler<string> CategoriesAssigned;
        public void ActivateCategoriesAssigned(string uid)
        {
            if (CategoriesAssigned != null)
                CategoriesAssigned(this, uid);
        }
        public event EventHandler SignedInToNornelin;
        public virtual void ActivateSignedInToNornelin()
        {
            // The local copy means the null check and the call use the same handler list, even if
            // another thread unsubscribes in between.
            EventHandler handler = SignedInToNornelin;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }
        public event EventHandler BookReopeningNeeded;
        public void ActivateBookReopeningNeeded()
        {

            if (BookReopeningNeeded != null)
                BookReopeningNeeded(null, System.EventArgs.Empty);

        }
        public event EventHandler<string> BookSyncEnabled;
        public virtual void ActivateBookSyncEnabled(string uid)
        {

            if (BookSyncEnabled != null)
                BookSyncEnabled(this, uid);
        }
    }
}
