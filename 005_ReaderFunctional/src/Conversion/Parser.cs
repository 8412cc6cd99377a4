/*
 * Shared engine that turns one XML section into a flat, numbered list of content items, one per
 * word or image. GetContent stores the format processor and the starting index, strips span tags,
 * parses the markup and walks it recursively through GetChildren. Text nodes become word items and
 * image elements become image items. Any other element applies its formatting attributes to the
 * items produced beneath it. Subclasses supply attribute parsing and image loading, and each
 * GetContent call restarts numbering at its own sectionStartIndex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using Windows.UI.Core;

namespace Reader.Functional.Conversion
{
	public abstract class Parser : IParser
	{
		/// <summary>
		/// Next index to hand out; GetContent sets it and AssignIndexes advances it once per item.
		/// </summary>
		protected int index;
		protected IFormatProcessor formatProcessor;
		private CoreDispatcher dispatcher;

		public List<ContentItem> GetContent(string xml, int sectionStartIndex, IFormatProcessor formatProcessor)
		{
			this.formatProcessor = formatProcessor;
			this.index = sectionStartIndex;

			return this.GetContentItems(XElement.Parse(EscapeSpans(xml)));
		}

		private string EscapeSpans(string xml)
		{
			// Opening and closing span tags are dropped while their inner text stays; the lazy
			// match ends at the first '>', so the opening tag's attributes go with it.
			return Regex.Replace(Regex.Replace(xml, "<span(.*?)>", string.Empty), "</span>", string.Empty);
		}

		public List<ContentItem> GetContentItems(XElement section)
		{
			List<ContentItem> items = this.GetChildren(section);

			//Temporary fix to avoid exceptions in client.
			if (items.Count == 0)
			{
				// An empty section still yields one blank text item, so callers always get at
				// least one item with an index.
				items.Add(new ContentItem
				{
					Content = " ",
					ItemType = ContentType.Text,
				});
			}

			// Numbering runs after the whole tree is flattened, so indexes follow document order:
			// a section starting at 40 with three words gets 40, 41 and 42.
			this.AssignIndexes(items);

			return items;
		}

		private void AssignIndexes(List<ContentItem> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				items[i].Index = this.index;
				this.index++;
			}
		}

		protected abstract List<FormattingAttribute> GetAttributes(XElement node);

		/// <summary>
		/// The main view's dispatcher is looked up on first use and then kept.
		/// </summary>
		private CoreDispatcher Dispatcher
		{
			get
			{
				if (this.dispatcher == null)
				{
					this.dispatcher = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher;
				}

				return this.dispatcher;
			}
		}

		private List<ContentItem> GetChildren(XNode node)
		{
			List<ContentItem> children = new List<ContentItem>();

			if (node.NodeType == XmlNodeType.Element)
			{
				// Attributes are read for every element; for images they also carry the image
				// path.
				var attributes = this.GetAttributes(node as XElement);
				if (this.IsImage(node as XElement))
				{
					ContentItem imageItem = new ContentItem
					{
						ItemType = ContentType.Image,
						Attributes = attributes,
					};

					// With an empty path nothing is loaded, but the image item is still added.
					string imagePath = this.GetImagePathFromAttributes(attributes);
					if (!string.IsNullOrEmpty(imagePath))
					{
						this.TrySettingImageContent(imageItem, imagePath);
					}

					children.Add(imageItem);
				}
				else
				{
					// An exception while walking the children ends the loop without error; items
					// already added from earlier children are kept.
					try
					{
						foreach (XNode child in (node as XElement).Nodes())
						{
							bool hasThreadAccess = this.Dispatcher.HasThreadAccess;
							// Each child's items receive this element's attributes, along with
							// flags saying whether the child is the element's last and first node.
							children.AddRange(this.GetItemsWithAttributes(this.GetChildren(child),
								attributes, (child.NextNode == null), child.PreviousNode == null));
						}
					}
					catch (Exception)
					{
						
					}
				}
			}
			else if (node.NodeType == XmlNodeType.Text)
			{
				// Text splits on spaces and newlines with empty entries dropped, so
				// whitespace-only text adds no items.
				foreach (string item in (node as XText).Value.Split(new string[] { " ", "\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					var contentItem = new ContentItem
					{
						ItemType = ContentType.Text
					};

					contentItem.SetContent(item.Trim());
					// The word takes the id of its direct parent element, matched
					// case-insensitively, with the first match winning.
					SetElementId(contentItem, node.Parent);
					children.Add(contentItem);
				}
			}

			return children;
		}

		/// <summary>
		/// Sets id for content item
		/// </summary>
		private void SetElementId(ContentItem item, XNode node)
		{
			if (node != null && node.NodeType == XmlNodeType.Element && (node as XElement).HasAttributes)
			{
				foreach (XAttribute attribute in (node as XElement).Attributes())
				{
					if (attribute.Name.LocalName.Equals("id", System.StringComparison.InvariantCultureIgnoreCase))
					{
						item.ElementId = attribute.Value;
						break;
					}
				}
			}
		}

		public string FilePath { get; set; }
		public string ChapterFilePath { get; set; }

		private string GetImagePathFromAttributes(List<FormattingAttribute> attributes)
		{
			IEnumerable<FormattingAttribute> imagePathAttributes = attributes.Where(attribute => attribute.Type == FormattingType.Image);
			if (imagePathAttributes.Count() > 0)
			{
				// Any failure in resolving, such as a chapter path with too few folders for its
				// '..' steps, ends in an empty string.
				try
				{
					string path = imagePathAttributes.First().Value as string;

					// Paths are resolved against the chapter only when a chapter path exists and
					// is not an .fb2 file; otherwise the attribute value is returned unchanged.
					if (!string.IsNullOrEmpty(this.ChapterFilePath) && Path.GetExtension(this.ChapterFilePath).ToLower() != ".fb2")
					{
						path = path.Replace("/", @"\");
						string prefix = this.ChapterFilePath.Replace("/", @"\");

						// Leading ".." segments drop the file name and then one folder from the
						// chapter path for each step; "../img/a.png" in "OEBPS/Text/c1.xhtml"
						// resolves to "OEBPS\img\a.png".
						if (path.StartsWith(".."))
						{
							path = path.Remove(0, 2);

							int length = 2;
							while (path.StartsWith(@"\.."))
							{
								path = path.Remove(0, 3);
								length++;
							}

							for (int j = 0; j < length; j++)
							{
								prefix = prefix.Remove(prefix.LastIndexOf(@"\"));
							}
						}
						else
						{
							// A path without a leading '..' goes into the chapter's own folder:
							// 'img/a.png' with 'OEBPS/Text/c1.xhtml' gives 'OEBPS\Text\img\a.png'.
							prefix = prefix.Remove(prefix.LastIndexOf(@"\")) + @"\";
						}

						path = prefix + path;
					}

					return path;
				}
				catch (Exception)
				{
				}
			}

			return string.Empty;
		}

		private bool IsImage(XElement element)
		{
			// The element names 'image' and 'img' count as images in any letter case, and the
			// namespace is ignored.
			if (element.Name.LocalName.ToLowerInvariant().Equals("image")
				|| element.Name.LocalName.ToLowerInvariant().Equals("img"))
			{
				return true;
			}

			return false;
		}

		protected abstract void TrySettingImageContent(ContentItem imageItem, string imagePath);

		private List<ContentItem> GetItemsWithAttributes(List<ContentItem> items, List<FormattingAttribute> attributes, bool isLastNode, bool isFirstNode)
		{
			// wordIndex is the item's position within this child's list; it is passed together
			// with the whole list to AssignAttribute for each attribute.
			int wordIndex = 0;

			foreach (ContentItem item in items)
			{
				foreach (FormattingAttribute attribute in attributes)
				{
					ParsingUtilities.AssignAttribute(item, attribute, isLastNode, isFirstNode, wordIndex, items);
				}

				wordIndex++;
			}

			return items;
		}
	}
}
