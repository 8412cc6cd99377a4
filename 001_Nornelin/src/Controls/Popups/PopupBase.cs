using System;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Controls.Popups
{
    public abstract class PopupBase : UserControl
    {
        private Popup _popup;
        protected Popup Popup 
        {
            get
            {
                // Created on first use, so the Closed handler is attached exactly once.
                if (_popup == null)
                {
                    _popup = new Popup();
                    _popup.Closed += PopupClosedHandler;
                }
                return _popup;
            }
        }

        public event EventHandler PopupClosed;

        private void OnPopupClosed()
        {
            EventHandler popupClosed = PopupClosed;
            if (popupClosed != null) popupClosed(this, EventArgs.Empty);
        }

        private void PopupClosedHandler(object sender, object e)
        {
            OnPopupClosed();
        }

        /// <summary>
        /// Reading or setting this also creates the popup if it does not exist yet.
        /// </summary>
        protected bool IsLightDismissEnabled
        {
            get { return Popup.IsLightDismissEnabled; }
            set { Popup.IsLightDismissEnabled = value; }
        }

        public virtual void Show()
        {
            // The control hosts itself. Calling Show again reuses the same popup.
            Popup.Child = this;
            Popup.IsOpen = true;
        }

        public void Close()
        {
            // PopupClosed is raised through the popup's Closed event, both here and on a light
            // dismiss.
            Popup.IsOpen = false;
        }
    }
}
