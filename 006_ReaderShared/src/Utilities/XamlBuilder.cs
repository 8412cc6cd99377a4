/*
 * Builds and edits XAML element markup as plain strings, without parsing it. CreateElement
 * produces an empty element in the WinFX presentation namespace. The other methods find a position
 * by searching for the first ">", the last "</" or a key=" pattern, then splice text around it.
 * They expect markup shaped like CreateElement's output, with a separate closing tag; when the
 * marker they search for is missing, they return the input unchanged or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Reader.Shared.Utilities
{
    public class XamlBuilder
    {
        private static string nameSpace = @"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""";
        public static string CreateElement(string elementType)
        {
            return CreateElement(elementType, new Dictionary<string, string>());
        }
        /// <summary>
        /// For "Grid" and { Width: "10" } the result is &lt;Grid xmlns="..."
        /// Width="10"&gt;&lt;/Grid&gt;; attributes follow the dictionary's enumeration order.
        /// </summary>
        public static string CreateElement(string elementType, Dictionary<string, string> properties)
        {
            StringBuilder result = new StringBuilder();
            result.Append("<" + elementType + " " + nameSpace);
            foreach(string propertyName in properties.Keys)
            {
                result.Append(" " + propertyName + "=\"" + properties[propertyName] + "\"");
            }
            result.Append("></" + elementType + ">");
            return result.ToString();
        }
        /// <summary>
        /// Attributes go just before the first "&gt;", which ends the outer opening tag, so they
        /// land on the outermost element even when children are present.
        /// </summary>
        public static string AddProperties(string element, Dictionary<string, string> properties)
        {
            int elementTagEndIndex = element.IndexOf(">");
            if(elementTagEndIndex == -1)
            {
                return element;
            }
            string firstPart = element.Remove(elementTagEndIndex);
            string remainder = element.Substring(elementTagEndIndex);
            foreach(string propertyName in properties.Keys)
            {
                firstPart += " " + propertyName + "=\"" + properties[propertyName] + "\"";
            }
            return firstPart + remainder;
        }
        /// <summary>
        /// Only the text before the first "&gt;" is searched, so attributes of child elements are
        /// not seen.
        /// </summary>
        public static bool ContainsProperty(string element, string key)
        {
            int elementTagEndIndex = element.IndexOf(">");
            if (elementTagEndIndex == -1)
            {
                return false;
            }
            string fisrtPart = element.Remove(elementTagEndIndex);
            if (fisrtPart.IndexOf(key + "=") > -1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the text between the first key=" anywhere in the element and the next quote, so
        /// Text="a" with value "b" becomes Text="b". Unlike ContainsProperty, the search is not
        /// limited to the opening tag.
        /// </summary>
        public static string UpdateProperty(string element, string key, string value)
        {
            string keySegment = key + "=\"";
            int keySegmentIndex = element.IndexOf(keySegment);
            if(keySegmentIndex == -1)
            {
                return element;
            }
            string firstPart = element.Remove(keySegmentIndex + keySegment.Length);
            // The search for the closing quote starts at the value start, so an empty value ("")
            // is recognised as ending there.
            int closingKeyIndex = element.IndexOf("\"", keySegmentIndex + keySegment.Length);
            string secondPart = element.Substring(closingKeyIndex);
            return firstPart + value + secondPart;
        }
        /// <summary>
        /// Inserts the children in order before the last "&lt;/", after any content already there.
        /// </summary>
        public static string AddChildren(string element, string[] children)
        {
            int clostingTagStartIndex = element.LastIndexOf("</");
            if(clostingTagStartIndex == -1)
            {
                return element;
            }
            string firstPart = element.Remove(clostingTagStartIndex);
            string remainder = element.Substring(clostingTagStartIndex);
            for (int childIndex = 0; childIndex < children.Length; childIndex++)
            {
                firstPart += (children[childIndex]);
            }
            return firstPart + remainder;
        }
        /// <summary>
        /// Drops everything between the end of the first tag and the last "&lt;/", then writes the
        /// given children there, so existing content is replaced.
        /// </summary>
        public static string UpdateChildren(string element, string[] children)
        {
            int clostingTagStartIndex = element.LastIndexOf("</");
            int openingTagEndIndex = element.IndexOf(">");
            if (clostingTagStartIndex == -1 || openingTagEndIndex == -1)
            {
                return element;
            }
            string firstPart = element.Remove(openingTagEndIndex + 1);
            string remainder = element.Substring(clostingTagStartIndex);
            for (int childIndex = 0; childIndex < children.Length; childIndex++)
            {
                firstPart += (children[childIndex]);
            }
            return firstPart + remainder;
        }
    }
}
