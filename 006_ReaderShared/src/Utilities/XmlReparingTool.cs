/*
 * Repairs malformed XML text and reports whether it changed. RepareXML first tries to load the
 * stream as XML; only when that fails does it parse the text with HtmlAgilityPack, write it back
 * out as UTF-8 XML and strip one wrapping span. A second set of helpers works on the raw text by
 * hand. AddItem walks the tags recursively into the items list, recording each tag's position and
 * its parent's index. GetUnclosedTagsInserted then turns unclosed items into closing tags to
 * insert and stray closing tags into removals, and ApplyCorrections splices these in. These
 * helpers share the items list, so it must be filled before any corrections are computed.
 */
using HtmlAgilityPack;
using Reader.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Reader.Shared.Utilities
{
    public class XmlReparingTool
    {
        #region Members
        /// <summary>
        /// Shared scan state: every tag AddItem finds, numbered from 1 by XmlItemsCollection.Add
        /// and linked to its parent through ForeignKey.
        /// </summary>
        XmlItemsCollection items = new XmlItemsCollection();
        #endregion

        #region RecursiveFinds
        /// <summary>
        /// Returns the position of the next "&lt;" at or after cursorIndex that starts an opening
        /// tag, or -1 when none is left. Closing tags and "&lt;!" comments or declarations are
        /// skipped by resuming the search from their last character. A "&lt;" with no later "&gt;"
        /// yields an empty remainder and is returned as an opening tag.
        /// </summary>
        private int GetOpeningTagIndex(int cursorIndex, string unverifiedXML)
        {
            bool opningTagFound = false;
            int index = cursorIndex;
            while (!opningTagFound)
            {
                int openigIndex = unverifiedXML.IndexOf("<", index);
                if (openigIndex == -1)
                    return openigIndex;

                string tagRemainder = GetTagRemainder(unverifiedXML.Substring(openigIndex));
                if (!tagRemainder.StartsWith("</") && !tagRemainder.StartsWith("<!"))
                    return openigIndex;

                index = openigIndex + tagRemainder.Length - 1;
            }
            return -1;
        }
        /// <summary>
        /// Finds the index of the last character of the closing tag of the direct child that closes
        /// latest. If that child is unclosed (-1 sorts last), then every child is unclosed, so the
        /// method recurses into that child and, if that also finds nothing, uses the end of the
        /// child's opening tag. It returns -1 when the item has no children.
        /// </summary>
        private int GetLastClosedChildTagEndsIndex(XmlItem item)
        {
            int result = -1;
            XmlItem[] sortedChildElementsByClosingTag = items.Where(child => child.ForeignKey.Equals(item.Index)).OrderByDescending(child => child.ClosingTagStartsAt).ToArray();

            if (sortedChildElementsByClosingTag.Count() > 0)
            {
                XmlItem child = sortedChildElementsByClosingTag.ToArray()[0];
                if (child.ClosingTagStartsAt > -1)
                {
                    result = child.ClosingTagStartsAt + child.ClosingTag.Length - 1;
                }
                else
                {
                    result = GetLastClosedChildTagEndsIndex(child);
                    if (result == -1) 
                    {
                        result = child.OpeningTagStartsAt + child.OpeningTag.Length - 1;
                    }
                }
            }

            return result;
        }
        #endregion

        #region R.O.M
        /// <summary>
        /// Parses one element starting at the next opening tag after cursorIndex and returns it, or
        /// null when no opening tag is left. A self-closing tag is recorded as closed at its own
        /// position. Otherwise the method scans each "&lt;/": a match for this item's closing tag
        /// that comes before any further opening tag closes the item. Anything else is handled by
        /// parsing a child recursively, with this item as parent, and moving the cursor past that
        /// child. If no further "&lt;/" is found, or one has no "&gt;", the item stays unclosed
        /// with ClosingTagStartsAt -1.
        /// </summary>
        private XmlItem AddItem(int cursorIndex, int parentIndex, string unverifiedXML)
        {
            int itemOpeningTagIndex = GetOpeningTagIndex(cursorIndex, unverifiedXML);
            if (itemOpeningTagIndex > -1)
            {
                string itemOpeningTag = GetTagRemainder(unverifiedXML.Substring(itemOpeningTagIndex));
                if (!string.IsNullOrEmpty(itemOpeningTag))
                {
                    string itemClosingTag;
                    int closingTagStarts = -1;
                    if (itemOpeningTag.EndsWith("/>"))
                    {
                        itemClosingTag = itemOpeningTag;
                        closingTagStarts = itemOpeningTagIndex;
                    }
                    else
                    {
                        itemClosingTag = GetClosingTag(itemOpeningTag);
                    }
                    XmlItem item = new XmlItem()
                    {
                        ForeignKey = parentIndex,
                        OpeningTagStartsAt = itemOpeningTagIndex,
                        OpeningTag = itemOpeningTag,
                        ClosingTag = itemClosingTag,
                        ClosingTagStartsAt = closingTagStarts
                    };
                    // Added before its children are parsed, so it gets its Index first and the
                    // children can store that Index as their ForeignKey.
                    items.Add(item);
                    if (closingTagStarts == -1)
                    {

                        // The cursor sits on the ">" of the opening tag, so the following searches
                        // start there.
                        cursorIndex = itemOpeningTagIndex + itemOpeningTag.Length - 1;
                        bool closingTagFound = false;
                        while (!closingTagFound)
                        {
                            int itemClosingTagIndex =unverifiedXML.IndexOf("</", cursorIndex);
                            if (itemClosingTagIndex != -1)
                            {
                                string foundClosingTag = GetTagRemainder(unverifiedXML.Substring(itemClosingTagIndex));
                                if (!string.IsNullOrEmpty(foundClosingTag))
                                {
                                    int newItemStartIndex = GetOpeningTagIndex(cursorIndex, unverifiedXML);
                                    if (foundClosingTag.Equals(itemClosingTag) && (newItemStartIndex == -1 || itemClosingTagIndex < newItemStartIndex))
                                    {
                                        closingTagFound = true;
                                        item.ClosingTagStartsAt = itemClosingTagIndex;
                                    }
                                    else
                                    {
                                        XmlItem newItem = AddItem(cursorIndex, item.Index, unverifiedXML);
                                        if (newItem == null)
                                        {
                                            // No opening tag is left, so this closing tag starts
                                            // no new child; skipping past it keeps the loop moving
                                            // toward a matching closing tag or the end of the
                                            // text.
                                            cursorIndex = itemClosingTagIndex + foundClosingTag.Length - 1;
                                        }
                                        else if (newItem.ClosingTagStartsAt == -1)
                                        {
                                            // An unclosed child has no end position of its own, so
                                            // the cursor moves to the end of the last closed
                                            // descendant, or back to the end of this item's
                                            // opening tag when there is none.
                                            int newCursorPointer = GetLastClosedChildTagEndsIndex(item);
                                            if (newCursorPointer > -1)
                                            {
                                                cursorIndex = newCursorPointer;
                                            }
                                            else
                                            {
                                                cursorIndex = item.OpeningTagStartsAt + item.OpeningTag.Length - 1;
                                            }
                                        }
                                        else
                                        {
                                            cursorIndex = newItem.ClosingTagStartsAt + newItem.ClosingTag.Length - 1;
                                        }
                                    }
                                }
                                else
                                {
                                    closingTagFound = true;
                                }
                            }
                            else
                            {
                                closingTagFound = true;
                            }
                        }
                      
                    }
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the input text unchanged, with xmlFixed false, when the stream loads as XML.
        /// Otherwise HtmlAgilityPack rewrites the text as XML, which is saved as UTF-8 without a
        /// byte order mark and decoded back to a string. Any exception along the way leaves the
        /// original text and xmlFixed false, because the flag is set only after every step has
        /// succeeded. The stream is used only for the validity check, while the text argument is
        /// what gets repaired.
        /// </summary>
        public string RepareXML(Stream xmlStream, string unverifiedXML, out bool xmlFixed)
        {
            string result = unverifiedXML;
            xmlFixed = false;
            if (!IsXmlValid(xmlStream))
            {
                try
                {
                    MemoryStream stream = new MemoryStream();
                    HtmlDocument doc = new HtmlDocument()
                    {
                        OptionOutputAsXml = true
                    };
                    doc.LoadHtml(unverifiedXML);
                    doc.Save(stream, new UTF8Encoding(false));
                    byte[] bytes =  stream.ToArray();
                    result = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    result = RemoveExtraSpan(result);
                    xmlFixed = true;
                }
                catch(Exception)
                {

                }
            }

            return result;
        }
        /// <summary>
        /// When the text ends with "&lt;/span&gt;" and a "&lt;span&gt;" appears before any
        /// "&lt;html" (or there is no "&lt;html"), removes that first "&lt;span&gt;" and the
        /// trailing "&lt;/span&gt;", matching without regard to case. For example,
        /// "&lt;span&gt;&lt;p&gt;x&lt;/p&gt;&lt;/span&gt;" becomes "&lt;p&gt;x&lt;/p&gt;".
        /// </summary>
        private string RemoveExtraSpan(string fixedXml)
        {
            string openingSpanXml = "<span>";
            string closingSpanXml = "</span>";
            int firstSpanIndex = fixedXml.IndexOf(openingSpanXml, StringComparison.OrdinalIgnoreCase);
            int htmlTagIndex = fixedXml.IndexOf("<html", StringComparison.OrdinalIgnoreCase);
            if (fixedXml.EndsWith(closingSpanXml, StringComparison.OrdinalIgnoreCase) && firstSpanIndex > -1)
            {
                if (firstSpanIndex < htmlTagIndex || htmlTagIndex == -1)
                {
                    fixedXml = fixedXml.Remove(firstSpanIndex, openingSpanXml.Length);
                    fixedXml = fixedXml.Remove(fixedXml.Length - closingSpanXml.Length);
                }
            }
            return fixedXml;
        }
        /// <summary>
        /// Collects every "&lt;/...&gt;" whose start matches no recorded item's ClosingTagStartsAt,
        /// meaning closing tags that AddItem never paired. Scanning stops at a "&lt;/" with no
        /// "&gt;", and the results are sorted by position.
        /// </summary>
        private XmlItem[] FindUnpairedClosingTags(string unverifiedXML)
        {
            List<XmlItem> unknownClosingItems = new List<XmlItem>();
            int cursorIndex = 0;
            bool itemsEnds = false;
            while (!itemsEnds)
            {
                int closingTagIndex = unverifiedXML.IndexOf("</", cursorIndex);
                if (closingTagIndex == -1)
                    itemsEnds = true;
                else
                {
                    string tag = GetTagRemainder(unverifiedXML.Substring(closingTagIndex));
                    if (string.IsNullOrEmpty(tag))
                        break;
                    cursorIndex = closingTagIndex + tag.Length - 1;
                    int dif = items.Where(item => item.ClosingTagStartsAt.Equals(closingTagIndex)).Count();
                    if (dif == 0)
                    {
                        unknownClosingItems.Add(new XmlItem()
                        {
                            ClosingTag = tag,
                            ClosingTagStartsAt = closingTagIndex
                        });
                    }
                }
            }
            return unknownClosingItems.OrderBy(t => t.ClosingTagStartsAt).ToArray();
        }
        /// <summary>
        /// Turns the scan results into corrections: each unclosed item gets an Insert of its
        /// closing tag at its computed position, each unpaired closing tag gets a Remove, and
        /// ApplyCorrections applies them all in one pass. Depends on AddItem having filled items
        /// from this same text.
        /// </summary>
        private string GetUnclosedTagsInserted(string unverifiedXML)
        {
            XmlItem[] unclosedItems = GetUnclosedItemsWithClosingIndexes(unverifiedXML.Length);
            List<CorrectionAction> actions = new List<CorrectionAction>();
            foreach (XmlItem unclosedItem in unclosedItems)
            {
                actions.Add(new CorrectionAction()
                {
                    Tag = unclosedItem.ClosingTag,
                    StartIndex = unclosedItem.ClosingTagStartsAt,
                    CorrectionType = CorrectionAction.ActionType.Insert
                });
            }
            foreach (XmlItem unpairedClosingTag in FindUnpairedClosingTags(unverifiedXML))
            {
                actions.Add(new CorrectionAction()
                {
                    Tag = unpairedClosingTag.ClosingTag,
                    StartIndex = unpairedClosingTag.ClosingTagStartsAt,
                    CorrectionType = CorrectionAction.ActionType.Remove
                });
            }
            return ApplyCorrections(unverifiedXML, actions.ToArray());
        }
        /// <summary>
        /// Walks the actions in StartIndex order, copying the text between the previous stop and
        /// each action. An Insert appends its tag and resumes at the same index; a Remove resumes
        /// just after the tag. The text after the last action is appended at the end. For example,
        /// "&lt;a&gt;&lt;b&gt;&lt;/a&gt;" with an Insert of "&lt;/b&gt;" at 6 gives
        /// "&lt;a&gt;&lt;b&gt;" + "&lt;/b&gt;" + "&lt;/a&gt;". With no actions, the input is
        /// returned unchanged.
        /// </summary>
        private string ApplyCorrections(string unverifiedXml, CorrectionAction[] actions)
        {
            List<string> xmlParts = new List<string>();
            IOrderedEnumerable<CorrectionAction> orderedActions = actions.OrderBy(a => a.StartIndex);
            string reminider = unverifiedXml;
            int lastStopIndex = 0;
            foreach (CorrectionAction action in orderedActions)
            {
                string xmlPart = unverifiedXml.Substring(lastStopIndex, action.StartIndex - lastStopIndex);
                reminider = unverifiedXml.Substring(action.StartIndex);
                if (action.CorrectionType == CorrectionAction.ActionType.Insert)
                {
                    xmlPart += action.Tag;
                    lastStopIndex = action.StartIndex;
                }
                else if (action.CorrectionType == CorrectionAction.ActionType.Remove)
                {
                    reminider = reminider.Remove(0, action.Tag.Length);
                    lastStopIndex = action.StartIndex + action.Tag.Length;
                }
                xmlParts.Add(xmlPart);
            }

            if (xmlParts.Count > 0)
            {
                return String.Join("", xmlParts.ToArray()) + reminider;
            }

            return unverifiedXml;
        }
        /// <summary>
        /// Assigns each unclosed item a closing position: before the last later sibling's opening
        /// tag, else at its parent's closing tag, else at the end of the content.
        /// </summary>
        private XmlItem[] GetUnclosedItemsWithClosingIndexes(int contentLength)
        {
            IEnumerable<XmlItem> unclosedItems = items.Where(item => item.ClosingTagStartsAt == -1);
            List<XmlItem> fixedItems = new List<XmlItem>();
            foreach (XmlItem unclosedItem in unclosedItems)
            {
                IOrderedEnumerable<XmlItem> childOpeningTags = items.Where(sLChild => sLChild.ForeignKey.Equals(unclosedItem.ForeignKey) && sLChild.OpeningTagStartsAt > unclosedItem.OpeningTagStartsAt).OrderByDescending(sLChild => sLChild.OpeningTagStartsAt);
                if (childOpeningTags.Count() > 0)
                {
                    unclosedItem.ClosingTagStartsAt = childOpeningTags.First().OpeningTagStartsAt;
                }
                else if (unclosedItem.ForeignKey > 0)
                {
                    IEnumerable<XmlItem> parentItems = items.Where(parent => parent.Index.Equals(unclosedItem.ForeignKey));
                    unclosedItem.ClosingTagStartsAt = parentItems.First().ClosingTagStartsAt;
                }
                else
                {
                    // A ForeignKey of 0 matches no Index, since numbering starts at 1, so an
                    // unclosed top-level item is closed at the very end of the content.
                    unclosedItem.ClosingTagStartsAt = contentLength;
                }
                fixedItems.Add(unclosedItem);
            }
            return fixedItems.OrderBy(sortedItem => sortedItem.ClosingTagStartsAt).ToArray();
        }
        /// <summary>
        /// If "&lt;?xml" occurs anywhere in the text (checked without regard to case through
        /// ToLower), returns the text up to and including the first "&gt;" in the whole string;
        /// otherwise returns an empty string.
        /// </summary>
        private string GetHeader(string unverifiedXML)
        {
            if (unverifiedXML.ToLower().IndexOf("<?xml") > -1)
            {
                int headerEnd = unverifiedXML.IndexOf(">");
                return unverifiedXML.Substring(0, headerEnd + 1);
            }

            return "";
        }
        /// <summary>
        /// Passes the stream through SanitationUtilities.SanitizeXmlStream and reports whether
        /// XDocument can load the result; any exception counts as invalid.
        /// </summary>
        private bool IsXmlValid(Stream xmlStream)
        {
            try
            {
                XDocument.Load(SanitationUtilities.SanitizeXmlStream(xmlStream));
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Returns the text up to and including the first "&gt;", or an empty string when there is
        /// none, because IndexOf's -1 makes the length 0.
        /// </summary>
        private string GetTagRemainder(string partialXml)
        {
            int tagEnds = partialXml.IndexOf(">");
            return partialXml.Substring(0, tagEnds + 1);
        }
        /// <summary>
        /// Keeps the name up to the first space and turns "&lt;" into "&lt;/": &lt;p class="x"&gt;
        /// gives &lt;/p&gt;, and &lt;br&gt; gives &lt;/br&gt;.
        /// </summary>
        private string GetClosingTag(string openingTag)
        {
            int tagEnds = openingTag.IndexOf(" ");
            if (tagEnds > -1)
            {
                openingTag = openingTag.Remove(tagEnds) + ">";
            }
            return openingTag.Replace("<", "</");
        } 
        #endregion

        /// <summary>
        /// One tag found in the text. A position of -1 means not yet known. For a self-closing tag
        /// both positions are equal and ClosingTag repeats the opening tag. Index is the item's own
        /// number, starting at 1, and ForeignKey is the Index of its parent.
        /// </summary>
        private class XmlItem
        {
            public XmlItem()
            {
                OpeningTagStartsAt = -1;
                ClosingTagStartsAt = -1;
            }

            public string OpeningTag { get; set; }
            public string ClosingTag { get; set; }
            public int OpeningTagStartsAt { get; set; }
            public int ClosingTagStartsAt { get; set; }
            public int Index { get; set; }
            public int ForeignKey { get; set; }
        }
        private class XmlItemsCollection : List<XmlItem>
        {
            /// <summary>
            /// Hides List.Add so that each item is numbered Count + 1 when inserted; adding through
            /// a List&lt;XmlItem&gt; reference would call the base method and skip the numbering.
            /// </summary>
            public new void Add(XmlItem item)
            {
                item.Index = this.Count + 1;
                base.Add(item);
            }
        }
        /// <summary>
        /// One edit at StartIndex of the original text: Insert places Tag there, and Remove deletes
        /// Tag.Length characters starting there.
        /// </summary>
        private class CorrectionAction
        {
            public string Tag { get; set; }
            public ActionType CorrectionType { get; set; }
            public int StartIndex { get; set; }
            public enum ActionType
            {
                Remove = 0,
                Insert = 1
            }
        }
    }
}
