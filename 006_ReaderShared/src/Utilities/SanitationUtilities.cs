using System.IO;
using System.Linq;
using System.Xml;

namespace Reader.Shared.Utilities
{
    /// <summary>
    /// Drops the characters that XML 1.0 does not allow (control characters other than tab, line
    /// feed and carriage return), which the XML parser would otherwise reject.
    /// </summary>
    public static class SanitationUtilities
    {
        public static string SanitizeXmlString(string xml)
        {
            if (xml == null)
                return null;
            return new string(xml.Where(XmlConvert.IsXmlChar).ToArray());
        }

        /// <summary>
        /// Works on the bytes, so the file's own encoding and declaration stay as they are. The
        /// dropped bytes never occur inside a multi-byte UTF-8 sequence; UTF-16 text, whose
        /// bytes do, is passed on unchanged.
        /// </summary>
        public static Stream SanitizeXmlStream(Stream xmlStream)
        {
            var buffer = new MemoryStream();
            xmlStream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            bool utf16 = bytes.Length > 1 && ((bytes[0] == 0xFF && bytes[1] == 0xFE) || (bytes[0] == 0xFE && bytes[1] == 0xFF));
            if (!utf16)
            {
                bytes = bytes.Where(b => b >= 0x20 || b == 0x09 || b == 0x0A || b == 0x0D).ToArray();
            }
            return new MemoryStream(bytes);
        }
    }
}
