using Nornelin.Common;
using Reader.Shared.Objects;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Footnotes
{
    /// <summary>
    /// Shows the footnotes of a note link of the book.
    /// </summary>
    public sealed partial class FootnotesFlyout : LayoutAwarePage
    {
        public FootnotesFlyout()
        {
            InitializeComponent();
        }

        public NoteItem[] Notes
        {
            set { NotesList.ItemsSource = value; }
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            var popup = Parent as Popup;
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
