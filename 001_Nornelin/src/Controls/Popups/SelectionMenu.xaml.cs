/*
 * Popup control for a text-selection menu that only reports which action the user picked, leaving
 * hosts to act on it. Each click handler forwards to a private raiser, which fires the matching
 * public event with EventArgs.Empty. Show and Hide start the showStory or hideStory storyboard
 * from the control's resources and keep a private flag so each runs only on a real state change.
 * MenuShown and MenuHidden come from the two completion handlers, not from Show or Hide
 * themselves.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace Nornelin.Controls.Popups {
    public sealed partial class SelectionMenu : UserControl {
        public SelectionMenu() {
            InitializeComponent();
        }

        public event EventHandler TwitterClick;
        private void OnTwitterClick() {
            // With no subscribers the event field is null, so this check skips the call instead of
            // throwing a NullReferenceException; every raiser below uses the same guard.
            if (TwitterClick != null) {
                TwitterClick(this, EventArgs.Empty);
            }
        }
        private void TwitterClickHandler(object sender, RoutedEventArgs e) {
            OnTwitterClick();
        }

        private void ShareClickHandler(object sender, RoutedEventArgs e) {
            OnShareClick();
        }

        public event EventHandler ShareClick;
        private void OnShareClick() {
            if (ShareClick != null) {
                ShareClick(this, EventArgs.Empty);
            }
        }

        public event EventHandler FacebookClick;
        private void OnFacebookClick() {
            if (FacebookClick != null) {
                FacebookClick(this, EventArgs.Empty);
            }
        }
        private void FacebookClickHandler(object sender, RoutedEventArgs e) {
            OnFacebookClick();
        }

        public event EventHandler DefineClick;
        private void OnDefineClick() {
            if (DefineClick != null) {
                DefineClick(this, EventArgs.Empty);
            }
        }
        private void DifineClickHandler(object sender, RoutedEventArgs e) {
            OnDefineClick();
        }

        public event EventHandler CopyClick;
        private void OnCopyClick() {
            if (CopyClick != null) {
                CopyClick(this, EventArgs.Empty);
            }
        }
        private void CopyClickHandler(object sender, RoutedEventArgs e) {
            OnCopyClick();
        }

        public event EventHandler SearchClick;
        private void OnSearchClick() {
            if (SearchClick != null) {
                SearchClick(this, EventArgs.Empty);
            }
        }
        private void SearchClickHandler(object sender, RoutedEventArgs e) {
            OnSearchClick();
        }

        public event EventHandler MenuShown;
        private void OnMenuShown() {
            if (MenuShown != null) {
                MenuShown(this, EventArgs.Empty);
            }
        }

        public event EventHandler MenuHidden;
        private void OnMenuHidden() {
            if (MenuHidden != null) {
                MenuHidden(this, EventArgs.Empty);
            }
        }

        private void ShowStoryCompletedHandler(object sender, object e) {
            OnMenuShown();
        }

        private void HideStoryCompletedHandler(object sender, object e) {
            OnMenuHidden();
        }

        public void Show() {
            // The flag is set at once, before the storyboard finishes, so a second Show is a no-op
            // and does not restart the animation, while a Hide during the show animation starts
            // hideStory right away.
            if (!IsMenuVisible) {
                IsMenuVisible = true;
                (this.Resources["showStory"] as Windows.UI.Xaml.Media.Animation.Storyboard).Begin();
            }
        }

        public void Hide() {
            // Hiding an already hidden menu does nothing, so hideStory is not replayed.
            if (IsMenuVisible) {
                IsMenuVisible = false;
                (this.Resources["hideStory"] as Windows.UI.Xaml.Media.Animation.Storyboard).Begin();
            }
        }
        /// <summary>
        /// Starts false, so the first Show runs and a Hide before any Show is ignored.
        /// </summary>
        private bool IsMenuVisible { get; set; }

        public event EventHandler HighlightClick;
        private void OnHighlightClick() {
            if (HighlightClick != null) {
                HighlightClick(this, EventArgs.Empty);
            }
        }
        private void HighlightClickHandler(object sender, RoutedEventArgs e) {
            OnHighlightClick();
        }
    }
}
