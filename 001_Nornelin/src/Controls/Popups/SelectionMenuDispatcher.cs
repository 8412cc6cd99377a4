/*
 * Hosts a SelectionMenu in one reused popup at given offsets, and re-raises the menu's button
 * clicks as its own events with this dispatcher as sender. Showing the menu while the popup is
 * open toggles it off unless the call forces it open. Each show builds a fresh menu and subscribes
 * to it. Closing goes through the menu's Hide, and the popup is only closed when MenuHidden
 * arrives. The isOpening flag covers the time between a show and MenuShown, and during that time
 * MenuHidden does not close the popup.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Controls.Popups
{
    public class SelectionMenuDispatcher
    {
        /// <summary>
        /// Used by the ShowMenu overloads that take no offsets. Every show also overwrites these
        /// with the offsets it was given.
        /// </summary>
        public double HOffset { get { return hOffset; } set { hOffset = value; } }
        public double VOffset { get { return vOffset; } set { vOffset = value; } }

        public void ShowMenu() {
            ShowMenu(hOffset, vOffset);
        }
        public void ShowMenu(bool forceOpen) {
            ShowMenu(hOffset, vOffset, forceOpen);
        }

        public void ShowMenu(double hOffset, double vOffset) {
            ShowMenu(hOffset, vOffset, false);
        }

        /// <summary>
        /// For example, calling ShowMenu() twice opens the menu and then the second call hides it.
        /// ShowMenu(true) instead rebuilds the menu and reopens it at the stored offsets, even
        /// while the popup is open.
        /// </summary>
        public void ShowMenu(double hOffset, double vOffset, bool forceOpen) {
            this.hOffset = hOffset;
            this.vOffset = vOffset;

            if (this.popup.IsOpen && !forceOpen) {
                if (this.menu != null) this.menu.Hide();
                else this.popup.IsOpen = false;
            }
            else {
                this.isOpening = true;

                // Replaces any earlier menu as the popup child, so later Hide calls reach only
                // this instance.
                this.menu = new SelectionMenu();
                this.menu.HighlightClick += HighlightClickHandler;
                this.menu.TwitterClick += TwitterClickHandler;
                this.menu.FacebookClick += FacebookClickHandler;
                this.menu.DefineClick += DefineClickHandler;
                this.menu.CopyClick += CopyClickHandler;
                this.menu.ShareClick += ShareClickHandler;
                this.menu.SearchClick += SearchClickHandler;
                this.menu.MenuShown += menu_MenuShown;
                this.menu.MenuHidden += menu_MenuHidden;

                this.popup.Child = menu;
                this.popup.HorizontalOffset = hOffset;
                this.popup.VerticalOffset = vOffset;

                this.popup.IsOpen = true;
                // Called after the popup opens. The menu's MenuShown event later raises
                // MenuBecameVisible and clears isOpening.
                this.menu.Show();
            }
        }

        private void HighlightClickHandler(object sender, System.EventArgs e) {
            OnHighlightClick();
        }

        private void menu_MenuHidden(object sender, System.EventArgs e) {
            // While a show is in progress, a hide notification leaves the popup open.
            if (!this.isOpening)
                this.popup.IsOpen = false;
        }

        private void menu_MenuShown(object sender, System.EventArgs e) {
            OnMenuBecameVisible();
            this.isOpening = false;
        }

        /// <summary>
        /// Raised when the menu reports MenuShown, just before isOpening is cleared.
        /// </summary>
        public event System.EventHandler MenuBecameVisible;
        private void OnMenuBecameVisible() {
            if (this.MenuBecameVisible != null) this.MenuBecameVisible(this, System.EventArgs.Empty);
        }

        private void SearchClickHandler(object sender, System.EventArgs e) {
            OnSearchClick();
        }

        private void ShareClickHandler(object sender, System.EventArgs e) {
            OnShareClick();
        }

        public event System.EventHandler ShareClick;
        private void OnShareClick() {
            if (this.ShareClick != null) this.ShareClick(this, System.EventArgs.Empty);
        }

        private void CopyClickHandler(object sender, System.EventArgs e) {
            OnCopyClick();
        }

        private void DefineClickHandler(object sender, System.EventArgs e) {
            OnDefineClick();
        }

        public event System.EventHandler TwitterClick;
        private void OnTwitterClick() {
            if (TwitterClick != null) TwitterClick(this, System.EventArgs.Empty);
        }

        private void TwitterClickHandler(object sender, System.EventArgs e) {
            OnTwitterClick();
        }

        private void FacebookClickHandler(object sender, System.EventArgs e) {
            OnFacebookClick();
        }

        public event System.EventHandler FacebookClick;
        private void OnFacebookClick() {
            if (this.FacebookClick != null) this.FacebookClick(this, System.EventArgs.Empty);
        }

        public event System.EventHandler DefineClick;
        private void OnDefineClick() {
            if (DefineClick != null) DefineClick(this, System.EventArgs.Empty);
        }

        public event System.EventHandler CopyClick;
        private void OnCopyClick() {
            if (this.CopyClick != null) this.CopyClick(this, System.EventArgs.Empty);
        }

        public event System.EventHandler SearchClick;
        private void OnSearchClick() {
            if (this.SearchClick != null) this.SearchClick(this, System.EventArgs.Empty);
        }

        public event System.EventHandler HighlightClick;
        private void OnHighlightClick() {
            if (this.HighlightClick != null) this.HighlightClick(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Reflects the popup rather than the menu. It stays true between a call to menu.Hide and
        /// the MenuHidden event that closes the popup.
        /// </summary>
        public bool IsMenuUp { get { return this.popup.IsOpen; } }
        /// <summary>
        /// Uses the same close path as a toggling ShowMenu: through the menu's Hide when a menu
        /// exists, and directly on the popup otherwise.
        /// </summary>
        public void HideMenu() {
            if (this.popup.IsOpen) {
                if (this.menu != null) this.menu.Hide();
                else this.popup.IsOpen = false;
            }
        }

        public RichTextBlock AffectedBlock { get; set; }

        /// <summary>
        /// Created once and reused for every show; only its child and offsets change.
        /// </summary>
        Popup popup = new Popup();
        private double hOffset, vOffset;
        private SelectionMenu menu;
        private bool isOpening;
    }
}
