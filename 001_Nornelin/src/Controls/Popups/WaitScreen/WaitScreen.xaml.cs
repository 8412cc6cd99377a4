/*
 * An overlay control with three mutually exclusive views (wait, rotate and image), each switched
 * in by toggling grid visibility. Every public Show method makes one grid visible, collapses the
 * other two, and begins the showStory storyboard from the resources. Hide begins hideStory.
 * ShownHandler and HiddenHandler raise ScreenShown and ScreenHidden, which WaitScreenDispatcher
 * uses to run its pending task and to close its popup.
 */
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;

namespace Nornelin.Controls.Popups.WaitScreen
{
    public sealed partial class WaitScreen : UserControl
    {
        public WaitScreen() {
            this.InitializeComponent();
        }

        private void SwitchToRotate() {
            WaitGrid.Visibility = Visibility.Collapsed;
            ImageGrid.Visibility = Visibility.Collapsed;
            RotateGrid.Visibility = Visibility.Visible;
        }

        private void SwitchToWait() {
            WaitGrid.Visibility = Visibility.Visible;
            ImageGrid.Visibility = Visibility.Collapsed;
            RotateGrid.Visibility = Visibility.Collapsed;
        }

        private void SwitchToImage() {
            WaitGrid.Visibility = Visibility.Collapsed;
            ImageGrid.Visibility = Visibility.Visible;
            RotateGrid.Visibility = Visibility.Collapsed;
        }

        private void AnimateShow() {
            (this.Resources["showStory"] as Storyboard).Begin();
        }

        /// <summary>
        /// Read by ImageGrid through its DataContext. Neither this property nor ImageStretch raises
        /// change notifications.
        /// </summary>
        public ImageSource ImageSource { get; set; }

        public Stretch ImageStretch { get; set; }

        public void ShowRotate() {
            SwitchToRotate();
            AnimateShow();
        }

        public void Show() {
            SwitchToWait();
            AnimateShow();
        }
        
        bool _canDismiss;
        /// <summary>
        /// canDismiss lets a tap hide the image and sets ImageBusyIndicator's opacity to 0.
        /// fitToScreen chooses Uniform stretch over None.
        /// </summary>
        public void ShowImage(ImageSource source, bool canDismiss, bool fitToScreen) {
            _canDismiss = canDismiss;
            ImageBusyIndicator.Opacity = canDismiss ? 0 : 1;
            
            // Only a WriteableBitmap, and only while Width equals 0, sizes the control to the
            // bitmap's pixel dimensions. A width that is already set, such as the window width the
            // dispatcher assigns, is kept.
            if (source is WriteableBitmap)
                if (this.Width.Equals(0)) {
                    this.Width = (source as WriteableBitmap).PixelWidth;
                    this.Height = (source as WriteableBitmap).PixelHeight;
                }

            this.ImageSource = source;
            this.ImageStretch = fitToScreen ? Stretch.Uniform : Stretch.None;
            // Clearing and then reassigning DataContext makes bindings re-read ImageSource and
            // ImageStretch, since these properties give no change notification.
            this.ImageGrid.DataContext = null;
            this.ImageGrid.DataContext = this;

            SwitchToImage();
            AnimateShow();
        }

        public void Hide() {
            (this.Resources["hideStory"] as Storyboard).Begin();
        }

        public event System.EventHandler ScreenShown;
        void OnScreenShown() {
            if (this.ScreenShown != null) this.ScreenShown(this, System.EventArgs.Empty);
        }
        private void ShownHandler(object sender, object e) {
            OnScreenShown();
        }
        
        public event System.EventHandler ScreenHidden;
        void OnScreenHidden() {
            if (this.ScreenHidden != null) this.ScreenHidden(this, System.EventArgs.Empty);
        }
        private void HiddenHandler(object sender, object e) {
            OnScreenHidden();
        }

        private void ImageTappeHandler(object sender, TappedRoutedEventArgs e) {
            // When canDismiss was false, taps are ignored and the screen stays up until Hide is
            // called.
            if(_canDismiss)
                Hide();
        }
    }
}
