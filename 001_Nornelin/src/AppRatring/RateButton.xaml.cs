/*
 * A user control that raises ActionCalled and then Click each time its XAML-wired ClickHandler
 * runs, so a listener on ActionCalled reacts before any Click subscriber.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Nornelin.Controls;

namespace Nornelin.AppRatring
{
    public sealed partial class RateButton : UserControl, IDismissable
    {
        public event EventHandler Click;

        private void OnClick()
        {
            // The Click delegate is captured before ActionCalled is raised, so subscribers added
            // or removed during ActionCalled do not affect this click.
            var clickHandler = Click;
            OnActionCalled();
            if (clickHandler != null)
                clickHandler(this, EventArgs.Empty);
        }

        public RateButton()
        {
            this.InitializeComponent();            
        }

        private void ClickHandler(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            OnClick();
        }

        public event EventHandler ActionCalled;

        void OnActionCalled()
        {
            if (ActionCalled != null)
                ActionCalled(this, EventArgs.Empty);
        }
    }
}
