using System;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.Common;
using Nornelin.Events;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Nornelin.Encodings
{
    /// <summary>
    /// Picks the encoding a text book is read with: the choice is kept on the open book's record
    /// and the book is opened again with it.
    /// </summary>
    public sealed partial class EncodingSelectionFlyout : LayoutAwarePage
    {
        private static readonly string[] Encodings = { "UTF-8", "windows-1251", "windows-1252", "koi8-r", "utf-16" };
        private readonly BookInfoManager manager = new BookInfoManager();
        private BookInfo book;

        public EncodingSelectionFlyout()
        {
            InitializeComponent();
            EncodingsList.ItemsSource = Encodings;
            Loaded += LoadedHandler;
        }

        /// <summary>
        /// The path of the open book; it is set before the flyout loads.
        /// </summary>
        public string BookPath { get; set; }

        private async void LoadedHandler(object sender, RoutedEventArgs e)
        {
            book = await manager.Get(BookPath);
            if (book != null)
                EncodingsList.SelectedItem = Array.Find(Encodings, name => name.Equals(book.Encoding ?? "UTF-8", StringComparison.OrdinalIgnoreCase));
        }

        private async void EncodingSelectedHandler(object sender, SelectionChangedEventArgs e)
        {
            book = book ?? await manager.Get(BookPath);
            var encoding = EncodingsList.SelectedItem as string;
            if (book == null || encoding == null || encoding.Equals(book.Encoding ?? "UTF-8", StringComparison.OrdinalIgnoreCase))
                return;
            book.Encoding = encoding;
            await manager.Update(book);
            EventManager.Current.ActivateBookReopeningNeeded();
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            var popup = Parent as Popup;
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
