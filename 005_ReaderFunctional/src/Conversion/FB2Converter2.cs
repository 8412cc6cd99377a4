/*
 * Parser for FB2. It takes image bytes from the FB2Processor handed to GetContent and parses
 * element attributes with the FB2 rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;

namespace Reader.Functional.Conversion
{
	public class FB2Converter2 : Parser
	{
		protected override void TrySettingImageContent(ContentItem imageItem, string imagePath)
		{
			try
			{
				// A wrong processor type or an image that cannot be read is swallowed, and the
				// image item stays empty.
				Stream stream = new MemoryStream(((FB2Processor)this.formatProcessor).GetBinaryBytes(imagePath));
				imageItem.SetContent(stream);
			}
			catch
			{
			}
		}

		protected override List<FormattingAttribute> GetAttributes(XElement node)
		{
			return ParsingUtilities.GetElementAttributes(node, Formats.FB2);
		}
	}
}
