/*
 * Builds the list shown in a search-results popup and reports which result was tapped.
 * LoadReasults turns each search hit into a row: the hit's text is split around the first
 * case-insensitive match of its selected text, and the row also gets a page label and the hit's
 * key. The rows are bound to resultsView. Tapping a row closes the enclosing Popup and raises
 * ResultClick with that row's key. The back button only closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Controls.Primitives;
using Nornelin.Common;
using Nornelin.Utilities;

namespace Nornelin.Search
{
    public sealed partial class SearchResultsFlyout : LayoutAwarePage
    {
        public delegate void SearchResultClickHandler(int index);

        public SearchResultsFlyout()
        {
            this.InitializeComponent();
        }

        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
        }

        protected override void SaveState(Dictionary<String, Object> pageState)
        {
        }

        /// <summary>
        /// Each row is a tuple of text before the match, the selected text, text after the match,
        /// the page label and the key. Select is lazy, so the rows are built when resultsView
        /// enumerates ItemsSource. Example: Text "The Red fox" with SelectedText "red" gives "The
        /// ", "red" and " fox". The middle part keeps the casing of SelectedText, not the casing in
        /// the text.
        /// </summary>
        public void LoadReasults(SeekArgs e, int totalItemsCount)
        {
            IEnumerable<Tuple<string, string, string, string, int>> results =
                e.SearchResults.ToArray().Select(item => new Tuple<string, string, string, string, int>(
                GetTextBeforeSelection(item.Value.Text, item.Value.SelectedText),
                item.Value.SelectedText,
                GetTextAfterSelection(item.Value.Text, item.Value.SelectedText),
                GetPage(item.Key, totalItemsCount), item.Key));
            resultsView.ItemsSource = results;
        }

        private string GetPage(int key, int count)
        {
            // The result's key and the total item count go to ContentNavigationUtilities, and the
            // page number it returns becomes text for display.
            return ContentNavigationUtilities.PageStartIndexToPage(key, count).ToString();
        }

        private string GetTextBeforeSelection(string text, string selectedText)
        {
            var index = text.IndexOf(selectedText, StringComparison.OrdinalIgnoreCase);
            // If there is no match, both this method and GetTextAfterSelection return "", so the
            // row shows only the selected text.
            if (index < 0)
                return "";
            return text.Substring(0, index);
        }

        private string GetTextAfterSelection(string text, string selectedText)
        {
            // This repeats the same first-match search as GetTextBeforeSelection, so the before
            // and after parts fit around the same occurrence.
            var index = text.IndexOf(selectedText, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return "";
            return text.Substring(index + selectedText.Length); ;
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        private void ClosePopup()
        {
            // If the page is not hosted in a Popup, closing does nothing.
            var p = Parent as Popup;

            if (p != null)
                p.IsOpen = false;
        }

        public event SearchResultClickHandler ResultClick;

        private void OnResultClick(int index)
        {
            // With no subscribers, a tap only closes the popup.
            if (ResultClick != null)
                ResultClick(index);
        }

        private void ItemSelectedHandler(object sender, TappedRoutedEventArgs e)
        {
            // The popup closes before subscribers get the key.
            ClosePopup();

            // The tapped item's key, the index of the result, is its last member.
            var item = (Tuple<string, string, string, string, int>)(sender as StackPanel).DataContext;
            OnResultClick(item.Item5);
        }
    }
}
