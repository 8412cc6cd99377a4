using System.Linq;
using Client.ELNONIX.Objects;
using Reader.Functional.Conversion;
using Reader.Functional.Processors.Hyphenation;
using Xunit;

namespace Nornelin.Tests
{
	public class ReaderTests
	{
		[Fact]
		public void WordsSplitIntoSyllablesAndHyphens()
		{
			var hyphenation = new HyphenationProcessor();

			Assert.Equal(new[] { "мо", "ло", "ко" }, hyphenation.SplitInSyllables("молоко"));
			Assert.Equal(new[] { "сест", "ра" }, hyphenation.SplitInSyllables("сестра"));
			// A one-letter syllable is never a part of its own, at the start or at the end.
			Assert.Equal(new[] { "оса" }, hyphenation.SplitInHyphens("оса"));
			Assert.Equal(new[] { "моя" }, hyphenation.SplitInHyphens("моя"));
		}

		[Fact]
		public void TextBecomesIndexedWordsWithParagraphEnds()
		{
			var items = new TextConverter().GetContent("One two\nThree four\r\nfive", 5, null);

			Assert.Equal(new[] { "One", "two", "Three", "four", "five" }, items.Select(i => i.Content));
			Assert.Equal(new[] { 5, 6, 7, 8, 9 }, items.Select(i => i.Index));
			Assert.Equal(new[] { "two", "four" }, items.Where(i => ParsingUtilities.ContainsAttribute(FormattingType.Paragraph, i.Attributes)).Select(i => i.Content));
		}
	}
}
