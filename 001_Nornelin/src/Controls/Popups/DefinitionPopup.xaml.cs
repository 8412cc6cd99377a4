using Nornelin.Common;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Controls.Popups
{
    /// <summary>
    /// Shows the dictionary definition of the words selected in the reader.
    /// </summary>
    public sealed partial class DefinitionPopup : LayoutAwarePage
    {
        public DefinitionPopup()
        {
            InitializeComponent();
        }

        public string SelectedText
        {
            set { WordBlock.Text = value ?? ""; }
        }

        public string WordDefinition
        {
            set { DefinitionBlock.Text = value ?? ""; }
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            var popup = Parent as Popup;
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
