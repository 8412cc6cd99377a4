/*
 * Shows a button reporting how many books are importing, visible only while the shared
 * ImportingUIDispatcher.Current.Items collection is non-empty. The constructor creates a
 * ButtonContent as the button's DataContext, sets the initial text and visibility, then subscribes
 * to the collection so each change recomputes both from the current count. Clicking the button
 * opens the downloads view through SettingsUIManager.
 */
using Nornelin.BooksManagement;
using Nornelin.DataModel.Objects;
using Nornelin.Localization;
using Nornelin.Settings;
using System.Collections.Specialized;
using System.ComponentModel;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Controls
{
    public sealed partial class ImportingProgressShortcut : UserControl
    {
        public ImportingProgressShortcut()
        {
            this.InitializeComponent();
            this.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            // Must run before the subscription and before any SetVisibility call, because
            // SetVisibility writes through StatusButtonContent, which BindContent creates.
            this.BindContent();
            ImportingUIDispatcher.Current.Items.CollectionChanged += CollectionChangedHandler;
        }

        private void CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SetVisibility();
        }

        private void SetVisibility()
        {
            // Count is read fresh on every change rather than tracked from the event arguments, so
            // adds, removes and resets are all handled alike.
            int count = ImportingUIDispatcher.Current.Items.Count;

            this.StatusButtonContent.SetContent(count);

            if (count > 0)
                this.Visibility = Windows.UI.Xaml.Visibility.Visible;                
            else
                this.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

		private void BindContent()
		{
            this.StatusButtonContent = new ButtonContent();
            this.statusButton.DataContext = this.StatusButtonContent;

            this.SetVisibility();
		}

        public class ButtonContent : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string name)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            public void SetContent(int booksInProgress)
            {
                // Joins two localized strings around the count with spaces; with 3 books this
                // yields the "ImportingProgress_Importing" text, then "3", then the
                // "ImportingProgress_Books" text.
                this.Content = AppResourceManager.Current.GetString("ImportingProgress_Importing") + " " + booksInProgress.ToString() + " " + AppResourceManager.Current.GetString("ImportingProgress_Books");
            }

            /// <summary>
            /// Replaced at construction, since BindContent calls SetVisibility, which calls
            /// SetContent.
            /// </summary>
            private string content = "importing";
            public string Content
            {
                get
                {
                    return this.content;
                }
                set
                {
                    this.content = value;
                    // Raising the notification makes the bound button text refresh.
                    this.OnPropertyChanged("Content");
                }
            }
        }

        public ButtonContent StatusButtonContent { get; set; }

        private void ButtonClickHandler(object sender, RoutedEventArgs e)
        {
            new SettingsUIManager().ShowDownloads();
        }
	}
}
