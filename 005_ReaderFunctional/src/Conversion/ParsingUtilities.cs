using Client.ELNONIX.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Windows.UI.Core;
using Windows.UI.Text;

namespace Reader.Functional.Conversion
{
	/// <summary>
	/// Static helpers that turn markup elements into formatting attributes and attach them to the
	/// words produced from each element.
	/// </summary>
	public class ParsingUtilities
	{
		/// <summary>
		/// Assigns an attribute to the specified content item in given collection of content items
		/// </summary>
		/// <param name="item">Content item to assign the attribute</param>
		/// <param name="attribute">Attribute to be assigned to the content item</param>
		/// <param name="isLastNode">Indicates whether the attribute is for the last content item of the chapter</param>
		/// <param name="isFirstNode">Indicates whether the attribute is for the first content item of the chapter</param>
		/// <param name="itemIndex">Index of the specified content items in the collection (where the content item is located)</param>
		/// <param name="items">Collection of content items, in which the specified content item is located.</param>
		public static void AssignAttribute(ContentItem item, FormattingAttribute attribute, bool isLastNode, bool isFirstNode, int itemIndex, List<ContentItem> items)
		{
			// check if the item is "Text" content item
			if (item.ItemType == ContentType.Text)
			{
				// These kinds apply to every word of the element, wherever it falls, so they are
				// copied on without position checks.
				if (attribute.Type == FormattingType.FontWeight
					|| attribute.Type == FormattingType.ForegroundColor
					|| attribute.Type == FormattingType.Annotation
					|| attribute.Type == FormattingType.Poem
					|| attribute.Type == FormattingType.Emphasis
					|| attribute.Type == FormattingType.Subtitle
					|| attribute.Type == FormattingType.Note
					|| attribute.Type == FormattingType.Video
					|| attribute.Type == FormattingType.InternalLink
					|| attribute.Type == FormattingType.Cite)
				{
					item.Attributes.Add(attribute);
				}
				else if (attribute.Type == FormattingType.Title)
				{
					string itemContent = item.GetContent<string>();
					// The last word of the chapter's last title node gets its trailing whitespace
					// replaced by a single newline, so the title ends on its own line.
					if (itemIndex == items.Count - 1 && isLastNode)
					{
						itemContent = itemContent.TrimEnd() + "\n";
						item.SetContent(itemContent);
					}
					// Only the very first word of the first title node is marked TitleStarts
					// instead of Title; every other title word gets Title.
					if (itemIndex == 0 && isFirstNode)
					{
						item.Attributes.Add(new FormattingAttribute { Type = FormattingType.TitleStarts });
					}
					else
					{
						item.Attributes.Add(attribute);
					}
					// Added after the title mark so the break follows the title formatting on the
					// same item.
					if (itemIndex == items.Count - 1 && isLastNode)
					{
						item.Attributes.Add(new FormattingAttribute { Type = FormattingType.Paragraph });
					}
				}
				else if (attribute.Type == FormattingType.Section && itemIndex == 0 && isFirstNode)
				{
					// Section is kept only on the first word of the first node; later words get
					// nothing from it.
					item.Attributes.Add(attribute);
				}
				else if (attribute.Type == FormattingType.Paragraph)
				{
					// A paragraph's first word is indented with four spaces and forced onto a new
					// line, and its last word gets the closing Paragraph. A one-word paragraph
					// gets both.
					if (itemIndex == 0 && isFirstNode)
					{
						string itemContent = item.GetContent<string>();
						// Leading whitespace is dropped before indenting, so the indent is always
						// exactly four spaces.
						itemContent = "    " + itemContent.TrimStart();
						item.SetContent(itemContent);
						item.Attributes.Add(new FormattingAttribute { Type = FormattingType.ParagraphStarts });
					}
					if (itemIndex == items.Count - 1 && isLastNode)
					{
						item.Attributes.Add(attribute);
					}
				}
				else if (attribute.Type == FormattingType.Epigraph || attribute.Type == FormattingType.TextAuthor)
				{
					// Epigraph and author text mark every word, indent the first one and end the
					// last with a line break, like a paragraph.
					item.Attributes.Add(attribute);
					if (itemIndex == 0 && isFirstNode)
					{
						string itemContent = item.GetContent<string>();
						itemContent = "    " + itemContent.TrimStart();
						item.SetContent(itemContent);
					}
					if (itemIndex == items.Count - 1 && isLastNode)
					{
						item.Attributes.Add(new FormattingAttribute { Type = FormattingType.Paragraph });
					}
				}
				else if (attribute.Type == FormattingType.AnnotationBody && itemIndex == 0 && isFirstNode)
				{
					// Only the first word of the first annotation body node carries this mark.
					item.Attributes.Add(attribute);
				}
			}
		}
		/// <summary>
		/// Checks if specified collection of atributes conaints an attribute of the specified formatting type
		/// </summary>
		/// <param name="type">Kind of formatting attribute</param>
		/// <param name="attributes">ColleSection of attributes where the specified formatting attribute is searched</param>
		/// <returns>Returns true if formatting attribute of specified type was found in collection of attributes, otherwise false</returns>
		public static bool ContainsAttribute(FormattingType type, List<FormattingAttribute> attributes)
		{
			// True when at least one attribute has the type; an empty list gives false.
			if (attributes.Where((attr) => attr.Type.Equals(type)).Count() > 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Gets collection of formatting attributes based on input string element(eg. <p>, <a>, <strong>,...)
		/// </summary>
		/// <param name="element">XML element</param>
		/// <param name="formats">File format of input XML</param>
		/// <returns>Returns collection of formatting attributes based on input string element</returns>
		public static List<FormattingAttribute> GetElementAttributes(XElement element, Objects.Formats format)
		{
			// Without a parser, relative "#id" links are kept as they are and not prefixed with a
			// chapter path.
			return GetElementAttributes(element, format, null);
		}

		/// <summary>
		/// Gets collection of formatting attributes based on input string element(eg. <p>, <a>, <strong>,...)
		/// </summary>
		/// <param name="element">XML element</param>
		/// <param name="formats">File format of input XML</param>
		/// <returns>Returns collection of formatting attributes based on input string element</returns>
		public static List<FormattingAttribute> GetElementAttributes(XElement element, Objects.Formats format, IParser parser)
		{
			List<FormattingAttribute> attributes = new List<FormattingAttribute>();

			// Tag names are compared in lower case, so "P" and "p" map the same way.
			string name = element.Name.LocalName.ToLowerInvariant();

			if (name.Equals("strong") || name.Equals("b"))
			{
				// Building the bold font weight goes through the UI dispatcher when called off the
				// UI thread.
				DispatchedHandler h = () =>
				{
					attributes.Add(new FormattingAttribute
					{
						Type = FormattingType.FontWeight,
						Value = new Reader.Shared.Converters.FontWeightConverter().ToFontWeightSerialized(FontWeights.Bold)
					});
				};

				if(!Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.HasThreadAccess)
				{
					// Off the UI thread, wait until the dispatcher has added the bold attribute
					// before the list is returned.
					Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, h).AsTask().Wait();
				}
				else
				{
					h();
				}
				
			}
			else if (name.Equals("title") || name.Equals("h1") || name.Equals("h2") || name.Equals("h3"))
			{
				// Both FB2 titles and HTML h1 to h3 headings map to the same title mark.
				attributes.Add(new FormattingAttribute { Type = FormattingType.Title });
			}
			else if (name.Equals("emphasis"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Emphasis });
			}
			else if (name.Equals("font"))
			{
				foreach (XAttribute attr in element.Attributes())
				{
					if (attr.Name.LocalName.ToLowerInvariant().Equals("color"))
					{
						// Every color attribute found adds its own ForegroundColor entry.
						attributes.Add(new FormattingAttribute { Type = FormattingType.ForegroundColor, Value = attr.Value });
					}
				}
			}
			else if (name.Equals("image"))
			{
				foreach (XAttribute attr in element.Attributes())
				{
					if (attr.Name.LocalName.ToLowerInvariant().Equals("href"))
					{
						attributes.Add(new FormattingAttribute { Type = FormattingType.Image, Value = attr.Value });
						// Only the first href is used; later ones are ignored.
						break;
					}
				}
			}
			else if (name.Equals("img"))
			{
				foreach (XAttribute attr in element.Attributes())
				{
					if (attr.Name.LocalName.ToLowerInvariant().Equals("src"))
					{
						attributes.Add(new FormattingAttribute { Type = FormattingType.Image, Value = attr.Value });
						break;
					}
				}
			}
			else if (name.Equals("p") || name.Equals("div") || name.Equals("v"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Paragraph });
			}
			else if (name.Equals("section"))
			{
				// A section gives two entries: Paragraph first, then Section.
				attributes.Add(new FormattingAttribute { Type = FormattingType.Paragraph });
				attributes.Add(new FormattingAttribute { Type = FormattingType.Section });
			}
			else if (name.Equals("epigraph"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Epigraph });
			}
			else if (name.Equals("annotation"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Annotation });
			}
			else if (name.Equals("empty-line"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.EmptyLine });
			}
			else if (name.Equals("poem"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Poem });
			}
			else if (name.Equals("subtitle"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Subtitle });
			}
			else if (name.Equals("cite"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.Cite });
			}
			else if (name.Equals("a"))
			{
				IEnumerable<XAttribute> hrefAttributes = element.Attributes().Where((hAttr) => hAttr.Name.LocalName.ToLowerInvariant().Equals("href"));
				IEnumerable<XAttribute> titleAttributes = element.Attributes().Where((titleAttr) => titleAttr.Name.LocalName.ToLowerInvariant().Equals("title") && !String.IsNullOrEmpty(titleAttr.Value));
				// check if it is footnote link
				if (element.Attributes().Where((tAttr) => tAttr.Name.LocalName.ToLowerInvariant().Equals("type") && tAttr.Value.ToLowerInvariant().Equals("note")).Count() > 0)
				{
					if (hrefAttributes.Count() > 0)
					{
						attributes.Add(new FormattingAttribute { Type = FormattingType.Note, Value = hrefAttributes.First().Value });
					}
				}
				// check if it is a link to video
				else if (titleAttributes.Count() > 0)
				{
					attributes.Add(new FormattingAttribute { Type = FormattingType.Video, Value = titleAttributes.First().Value });
				}
				// it is a link to something in this or another book
				else if (hrefAttributes.Count() > 0)
				{
					XAttribute attr = hrefAttributes.First();
					// it is a link to something in this book
					if (attr.Name.LocalName.ToLowerInvariant().Equals("href") && !attr.Value.ToLowerInvariant().StartsWith("http") && attr.Value.ToLowerInvariant().IndexOf("#") != -1)
					{
						string linkedPath = attr.Value;
						// For EpubConverter2, an anchor-only href such as "#n1" is prefixed with
						// the chapter file path, giving for example "ch1.xhtml#n1".
						if (linkedPath.IndexOf("#") == 0 && parser != null && parser is EpubConverter2)
						{
							linkedPath = parser.ChapterFilePath + linkedPath;
						}

						attributes.Add(new FormattingAttribute { Type = FormattingType.InternalLink, Value = linkedPath });
					}
				}
			}
			else if (name.Equals("text-author"))
			{
				attributes.Add(new FormattingAttribute { Type = FormattingType.TextAuthor });
			}

			return attributes;
		}
	}
}
