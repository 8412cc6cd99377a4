using System.Linq;
using Nornelin.Common;
using Nornelin.Settings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Transitions
{
    /// <summary>
    /// Picks the page transition of the reader; the choice is saved at once.
    /// </summary>
    public sealed partial class PageTransitionsFlyout : LayoutAwarePage
    {
        public PageTransitionsFlyout()
        {
            InitializeComponent();
            var transitions = PageTransitions.List;
            TransitionsList.ItemsSource = transitions;
            TransitionsList.SelectedItem = transitions.FirstOrDefault(t => t.Equals(ContentSettings.Instance.LandscapeTransition));
        }

        private void TransitionSelectedHandler(object sender, SelectionChangedEventArgs e)
        {
            var transition = TransitionsList.SelectedItem as PageTransition;
            if (transition != null)
                ContentSettings.Instance.LandscapeTransition = transition;
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            var popup = Parent as Popup;
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
