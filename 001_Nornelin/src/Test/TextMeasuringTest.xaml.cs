/*
 * Shows two pages of book text, side by side, in the rich text blocks bl1 and bl2. On load, both
 * blocks take their font family, size and colour from the content settings, and then the
 * calculator opens the book. When the calculator raises PagesCalculated, each block is refilled
 * with the paragraphs of its own page.
 */
using Nornelin.Test;
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
namespace Nornelin.Test {
	public sealed partial class TextMeasuringTest:Page {
		public TextMeasuringTest() {
			InitializeComponent();
			Loaded += TextMeasuringTest_Loaded;
			// The subscription is made in the constructor, so it is in place before Loaded calls
			// OpenBook.
			calculator.PagesCalculated += calculator_PagesCalculated;
		}

		private void calculator_PagesCalculated(object sender, EventArgs e) {
			// The sender is the object array built by CalculatePages: index 0 holds the first page
			// and index 1 the second.
			var page1 = (sender as object[])[0] as List<Paragraph>;
			var page2 = (sender as object[])[1] as List<Paragraph>;
			// Clearing first replaces the previous page rather than appending to it.
			this.bl1.Blocks.Clear();
			foreach (var paragraph in page1) {
				this.bl1.Blocks.Add(paragraph);
			}
			this.bl2.Blocks.Clear();
			foreach (var paragraph in page2) {
				this.bl2.Blocks.Add(paragraph);
			}
		}

		private void TextMeasuringTest_Loaded(object sender, RoutedEventArgs e) {
			this.bl1.FontFamily = Settings.ContentSettings.Instance.FontFamily;
			this.bl1.FontSize = Settings.ContentSettings.Instance.FontSize;
			this.bl1.Foreground = new Windows.UI.Xaml.Media.SolidColorBrush(Reader.Shared.Utilities.ColorConverter.HexStringToColor(Settings.ContentSettings.Instance.FontColor));
			this.bl2.FontFamily = Settings.ContentSettings.Instance.FontFamily;
			this.bl2.FontSize = Settings.ContentSettings.Instance.FontSize;
			this.bl2.Foreground = new Windows.UI.Xaml.Media.SolidColorBrush(Reader.Shared.Utilities.ColorConverter.HexStringToColor(Settings.ContentSettings.Instance.FontColor));
			// The book is opened only after both blocks are styled.
			this.calculator.OpenBook();
		}

		protected override void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e) {
		}
	}
}
