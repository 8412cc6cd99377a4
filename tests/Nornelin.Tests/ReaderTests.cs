using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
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
			// A one-syllable word has no head; all of it is the tail.
			Assert.Equal(new[] { "", "сад" }, hyphenation.Hyphenate(new Reader.Shared.Objects.FrameworkElementXaml { Value = "сад" }, 10));
		}

		[Fact]
		public void TextBecomesIndexedWordsWithParagraphEnds()
		{
			var items = new TextConverter().GetContent("One two\nThree four\r\nfive", 5, null);

			Assert.Equal(new[] { "One", "two", "Three", "four", "five" }, items.Select(i => i.Content));
			Assert.Equal(new[] { 5, 6, 7, 8, 9 }, items.Select(i => i.Index));
			Assert.Equal(new[] { "two", "four" }, items.Where(i => ParsingUtilities.ContainsAttribute(FormattingType.Paragraph, i.Attributes)).Select(i => i.Content));
		}

		[Fact]
		public void Fb2ElementsBecomeTheFormattingOfTheirWords()
		{
			var types = new System.Func<string, IEnumerable<FormattingType>>(xml =>
				ParsingUtilities.GetElementAttributes(XElement.Parse(xml), Formats.FB2).Select(a => a.Type));

			Assert.Equal(new[] { FormattingType.Paragraph }, types("<p/>"));
			Assert.Equal(new[] { FormattingType.Paragraph, FormattingType.Section }, types("<section/>"));
			Assert.Equal(new[] { FormattingType.Title }, types("<title/>"));
			Assert.Equal(new[] { FormattingType.Note }, types("<a type=\"note\" href=\"#n1\"/>"));
			Assert.Equal(new[] { FormattingType.InternalLink }, types("<a href=\"#chapter2\"/>"));
			Assert.Empty(types("<a href=\"http://example.org/\"/>"));

			// A paragraph's first word is indented and starts a line; its last word ends it.
			var words = new[] { "One", "two", "three" }.Select(w => { var item = new ContentItem { ItemType = ContentType.Text }; item.SetContent(w); return item; }).ToList();
			var paragraph = new FormattingAttribute { Type = FormattingType.Paragraph };
			for (int i = 0; i < words.Count; i++)
				ParsingUtilities.AssignAttribute(words[i], paragraph, true, true, i, words);

			Assert.Equal("    One", words[0].Content);
			Assert.True(ParsingUtilities.ContainsAttribute(FormattingType.ParagraphStarts, words[0].Attributes));
			Assert.Empty(words[1].Attributes);
			Assert.True(ParsingUtilities.ContainsAttribute(FormattingType.Paragraph, words[2].Attributes));

			// Copying an image item leaves its stream readable.
			var image = new ContentItem { ItemType = ContentType.Image };
			image.SetContent(new System.IO.MemoryStream(new byte[] { 7 }));
			Assert.Equal(image.Content, image.Clone().Content);
			Assert.Equal(7, image.GetContent<System.IO.MemoryStream>().ReadByte());
		}
	}
}
