/*
 * A 25-pixel bar as wide as the window, with animations that show it and hide it. Show and Hide
 * only start the storyboards. ScreenShown and ScreenHidden are raised later by the completion
 * handlers. The width is read once at construction, so it does not follow later window resizes.
 */
using System;
using System.Diagnostics; //Debug object
using System.IO;           //File Streams
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;    //Dependancy Properties
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media; //GeneralTransform, VisualTreeHelper, etc.
using Windows.UI.Xaml.Shapes;

namespace Nornelin.Sync
{
    public sealed partial class SyncProgressFlyout : UserControl
    {
        public SyncProgressFlyout()
        {
            this.InitializeComponent();
            Height = 25;
            // Needs Window.Current.Content to be set and already measured, otherwise the width
            // read here is not usable.
            Width = Window.Current.Content.RenderSize.Width;
        }

        public event EventHandler ScreenShown;
        void OnScreenShown()
        {
            if (ScreenShown != null)
                ScreenShown(this, EventArgs.Empty);
        }

        public event EventHandler ScreenHidden;
        void OnScreenHidden()
        {
            if (ScreenHidden != null)
                ScreenHidden(this, EventArgs.Empty);
        }

        public void Hide()
        {
            // Returns right away, and ScreenHidden fires only when the animation completes.
            HideAnimation.Begin();
        }

        public void Show()
        {
            ShowAnimation.Begin();
        }
        
		private void ShowAnimationCompletedHandler(object sender, object e)
        {
            OnScreenShown();
        }

        private void HideAnimationCompletedHandler(object sender, object e)
        {
            OnScreenHidden();
        }
    }
}
