/*
 * Keeps one process-wide popup holding a WaitScreen that is sized to the current window. It opens
 * the popup in wait, rotate or image mode, and closes it once the screen reports it has hidden. A
 * caller can set TaskToPerform before showing. The task runs when the screen raises ScreenShown
 * and is then cleared, so the work begins only after the show has completed.
 */
using System;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;

namespace Nornelin.Controls.Popups.WaitScreen
{

    public class WaitScreenDispatcher
    {
        public enum ShowType
        {
            Wait,
            Rotate,
            Image
        }

        static WaitScreenDispatcher current = new WaitScreenDispatcher();
        public static WaitScreenDispatcher Current { get { return current; } }

        private Popup _popup;
        private WaitScreen _screen;

        private WaitScreenDispatcher() { }

        /// <summary>
        /// If Show returns early because the popup is already open, the task does not run then. It
        /// stays set until the next ScreenShown.
        /// </summary>
        public Action TaskToPerform { get; set; }

        public void Show() {
            Show(ShowType.Wait, null, false, false);
        }

        public void ShowRotate() {
            Show(ShowType.Rotate, null, false, false);
        }

        public void ShowImage(ImageSource source) {
            Show(ShowType.Image, source, false, false);
        }

        public void ShowImage(ImageSource source, bool canDismiss, bool fitToScreen) {
            Show(ShowType.Image, source, canDismiss, fitToScreen);
        }

        public void Show(ShowType showType, ImageSource source, bool canDismiss, bool fitToScreen) {
            // The popup and screen are created on the first show and reused after that, so their
            // event handlers are attached exactly once.
            if (_popup == null) {
                _popup = new Popup();
                _popup.IsLightDismissEnabled = false;
                _screen = new WaitScreen();
                _popup.Child = _screen;

                _screen.ScreenShown += screen_ScreenShown;
                _screen.ScreenHidden += screen_ScreenHidden;
            }

            // A show request while the popup is open is ignored, even if it asks for a different
            // mode or image.
            if (_popup.IsOpen)
                return;

            // The screen is resized on every open so it matches the window's current bounds. This
            // needs the UI thread, where GetForCurrentThread returns the window.
            var window = CoreWindow.GetForCurrentThread();
            _screen.Width = window.Bounds.Width;
            _screen.Height = window.Bounds.Height;

            _popup.IsOpen = true;

            switch (showType) {
                case ShowType.Rotate:
                    _screen.ShowRotate();
                    break;
                case ShowType.Image:
                    // Image mode without a source falls back to the wait view.
                    if (source != null) _screen.ShowImage(source, canDismiss, fitToScreen);
                    else _screen.Show();
                    break;
                case ShowType.Wait:
                default:                    
                    _screen.Show();
                    break;
            }
        }

        void screen_ScreenHidden(object sender, System.EventArgs e) {
            // The popup stays open while hideStory plays and closes only when the screen raises
            // ScreenHidden.
            _popup.IsOpen = false;
        }

        void screen_ScreenShown(object sender, System.EventArgs e) {
            if (TaskToPerform != null) {
                TaskToPerform();
                TaskToPerform = null;
            }
        }

        public void Hide() {
            // Does nothing before the first show or while the popup is closed.
            if (_popup != null)
                if (_popup.IsOpen)
                    _screen.Hide();
        }
    }
}
