/*
 * Holds one piece of page content as an untyped object, with its formatting attributes, type,
 * index, line and hyphenation flags and highlight settings, in a shape XmlSerializer can write.
 * Strings are kept as they are. A MemoryStream is exposed through Content as base64 text, and
 * GetContent turns that text back into a new stream when a stream is requested. The rendering
 * delegates are not serialized, so they must be set again on deserialized items.
 * FormattingAttribute keeps FontWeight values as their ToString text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Documents;

namespace Client.ELNONIX.Objects
{
    [XmlIncludeAttribute(typeof(FormattingAttribute)), XmlIncludeAttribute(typeof(FormattingType)), XmlIncludeAttribute(typeof(ContentType))]
    public class ContentItem
    {
        private object content;
        private List<FormattingAttribute> attributes = new List<FormattingAttribute>();
        /// <summary>
        /// Starts at -1 until a value is assigned.
        /// </summary>
        private int highlightAnchorIndex = -1;

        /// <summary>
        /// Only one conversion is done: a held string requested as MemoryStream is base64-decoded
        /// into a new stream on each call. Every other request is a plain cast, so the requested
        /// type must match what is held. When MemoryStream is requested, content must not be null,
        /// since GetType is called on it.
        /// </summary>
        public valueType GetContent<valueType>()
        {
            if (typeof(valueType) == typeof(MemoryStream) && content.GetType() == typeof(String))
            {
                return (valueType)(Object)new MemoryStream(Convert.FromBase64String((String)content));
            }
            return (valueType)content;
        }
        public void SetContent(Object value)
        {
            content = value;
        }

        /// <summary>
        /// Null and unsupported types both read as an empty string. A MemoryStream reads as base64
        /// of its whole buffer.
        /// </summary>
        public string Content
        {
            get
            {
                if (content == null) return String.Empty;

                if (content.GetType() == typeof(String))
                {
                    return GetContent<String>();
                }
                else if (content.GetType() == typeof(MemoryStream))
                {
                    // ToArray copies the whole stream and leaves it open for later reads.
                    return Convert.ToBase64String((content as MemoryStream).ToArray());
                }
                else return "";
            }
            set
            {
                content = value;
            }
        }
        public List<FormattingAttribute> Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }


        public ContentType ItemType { get; set; }
        public bool IsHyphenationPart { get; set; }

        public bool IsLineStart { get; set; }

        public int Index { get; set; }

        public String ElementId { get; set; }

        public double ImageHeight { get; set; }

        public delegate Inline ToInlineHandler();
        [XmlIgnore]
        public ToInlineHandler ToInline { get; set; }

        public delegate Inline ToInlineHandlerP(string newContent);
        [XmlIgnore]
        public ToInlineHandlerP ToInlineParametrized { get; set; }

        public int HighlightAnchorIndex
        {
            get { return highlightAnchorIndex; }
            set { highlightAnchorIndex = value; }
        }

        public string HighlightColor { get; set; }

        /// <summary>
        /// Attributes and the handlers are shared with the copy, not duplicated; content goes
        /// through Content, so the copy of a stream source holds it as base64 text.
        /// </summary>
        public ContentItem Clone()
        {
            var ret = new ContentItem
            {
                Attributes = this.Attributes,
                ItemType = this.ItemType,
                Index = this.Index,
                IsHyphenationPart = this.IsHyphenationPart,
                ToInline = this.ToInline,
                ToInlineParametrized = this.ToInlineParametrized,
                ElementId = this.ElementId,
                ImageHeight = this.ImageHeight,
                IsLineStart = this.IsLineStart,
                HighlightAnchorIndex = this.HighlightAnchorIndex,
                HighlightColor = this.HighlightColor
            };
            // Because the copy goes through Content, content of any type other than string or
            // MemoryStream becomes an empty string in the copy.
            ret.SetContent(this.Content);
            return ret;
        }
    }

    [XmlRootAttribute("ContentItems")]
    public class ContentItemCollection : List<ContentItem>
    {

    }
    public class FormattingAttribute
    {
        private object _value;
        public FormattingType Type { get; set; }
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Value must not be null, since GetType is called on it.
                if (value.GetType() == typeof(FontWeight))
                {
                    _value = ((FontWeight)value).ToString();
                }
                else _value = value;
            }
        }
    }
}
