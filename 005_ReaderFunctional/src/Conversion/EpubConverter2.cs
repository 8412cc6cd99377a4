/*
 * Parser for EPUB. It reads image bytes through the EpubProcessor handed to GetContent, and it
 * passes this parser instance along when parsing element attributes.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;

namespace Reader.Functional.Conversion
{
	public class EpubConverter2 : Parser
	{
		protected override void TrySettingImageContent(ContentItem imageItem, string imagePath)
		{
			try
			{
				// The cast requires GetContent to have received an EpubProcessor; any exception
				// here, including a failed cast, leaves the image item without content.
				Stream stream = new MemoryStream(((EpubProcessor)this.formatProcessor).GetBinaryBytes(imagePath));
				imageItem.SetContent(stream);
			}
			catch
			{
			}
		}

		protected override List<FormattingAttribute> GetAttributes(XElement node)
		{
			return ParsingUtilities.GetElementAttributes(node, Formats.EPUB, this);
		}
	}
}
