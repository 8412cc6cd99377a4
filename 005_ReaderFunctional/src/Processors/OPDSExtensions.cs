/*
 * Turns one entry of an OPDS catalog feed into an OPDSStoreItem that is either a purchasable or
 * downloadable book or a sub-catalog to browse, or drops it by returning null. ToOPDSStoreItem is
 * the public entry point: it sets the name, lets SetItemLinks classify the entry from its links
 * and content, and then adds a cover, description and author for books only. SetItemLinks tries a
 * fixed chain of strategies in order, and the first that matches usually returns, so reordering
 * them changes which URL and price win. The link lookups share one rule: the first matching link
 * is taken, and a relative URI is resolved against feedUrl and written back onto that link object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Reader.Shared.Objects;
using Reader.Shared.Utilities;
using Windows.Web.Syndication;

namespace Reader.Functional.Processors
{
    public static class OPDSExtensions
    {
        /// <summary>
        /// Returns null for the root shelf entry and for entries SetItemLinks marks as None, so
        /// callers must skip nulls. Category entries get no icon, description or author.
        /// </summary>
        public static OPDSStoreItem ToOPDSStoreItem(this SyndicationItem item, string feedUrl)
        {
            if (item.Id.Equals("tag:root:shelf")) return null;
            var sItem = new OPDSStoreItem();
            sItem.Name = WebUtility.HtmlDecode(item.Title.Text);
            SetItemLinks(item, sItem, feedUrl);

            if (sItem.ItemType == StoreItemType.Book)
            {
                var linkImage = GetImageLink(item, feedUrl);
                if (linkImage != null) sItem.IconPath = linkImage.Uri.AbsoluteUri;
                // The description is assigned before the author, so when Authors is empty and
                // indexing [0] throws, the description survives and only the author stays unset.
                try
                {
                    sItem.Description = GetDescription(item);
                    sItem.Author = item.Authors[0].Name.Replace("Author:", "").Trim();
                }
                catch
                {
                }
            }
            else if (sItem.ItemType == StoreItemType.None)
            {
                return null;
            }
            return sItem;
        }

        /// <summary>
        /// Prefers the standard OPDS image relation and falls back to the thumbnail relation only
        /// when no image link exists; the result can still be null.
        /// </summary>
        private static SyndicationLink GetImageLink(SyndicationItem item, string feedUrl)
        {
            var linkImage = GetLinkByRelationType(item, "http://opds-spec.org/image", feedUrl);
            if (linkImage == null)
                linkImage = GetLinkByRelationType(item, "x-stanza-cover-image-thumbnail", feedUrl);
            return linkImage;
        }

        /// <summary>
        /// Summary wins whenever it is present; Content is read only when Summary is null. Content
        /// of any type other than "text/html" or "xhtml" yields an empty string.
        /// </summary>
        private static string GetDescription(SyndicationItem item)
        {
            var res = "";
            if (item.Summary != null)
            {
                try
                {
                    res = item.Summary.Text;
                }
                catch
                {
                }
            }
            else if (item.Content != null)
            {
                try
                {
                    if (item.Content.Type.Equals("text/html"))
                    {
                        res = EscapeText(item.Content.Text);
                    }
                    else if (item.Content.Type.Equals("xhtml"))
                    {
                        res = EscapeText(item.Content.Text);
                    }
                }
                catch (Exception)
                {
                }
            }
            // TrimStart with an empty character array removes leading white space, so a
            // description that starts with blank lines begins at its first visible character.
            return res.TrimStart(new char[0]);
        }

        private static string EscapeText(string text)
        {
            return TextUtilities.HtmlToText(text);
        }

        /// <summary>
        /// Attribute names are compared exactly and case-sensitively, and the first match wins; a
        /// missing attribute gives an empty string rather than null.
        /// </summary>
        private static string GetNodeAttributeValue(string attributeName, ISyndicationNode node)
        {

            foreach (var att in node.AttributeExtensions)
            {
                if (att.Name.Equals(attributeName)) return att.Value;
            }

            return "";
        }

        /// <summary>
        /// Unlike attribute lookup, the element name is matched without regard to case, and null
        /// means no such extension on the link.
        /// </summary>
        private static ISyndicationNode GetExtension(SyndicationLink link, string outerName)
        {
            foreach (var ext in link.ElementExtensions)
            {
                if (ext.NodeName.Equals(outerName, StringComparison.OrdinalIgnoreCase)) return ext;
            }
            return null;
        }

        /// <summary>
        /// True only when the link carries an indirectAcquisition extension whose type attribute
        /// contains "adobe" in any letter case.
        /// </summary>
        private static bool IndirectAquisitionContainsAdobe(SyndicationLink link)
        {
            var ia = GetExtension(link, "indirectAcquisition");
            if (ia != null)
            {
                var type = GetNodeAttributeValue("type", ia);
                if (!string.IsNullOrEmpty(type))
                {
                    if (type.ToLower().Contains("adobe")) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null node (no price element) gives an empty cost string instead of null.
        /// </summary>
        private static string GetCost(ISyndicationNode ext)
        {
            var res = "";
            if (ext != null) return ext.NodeValue;
            return res;
        }

        /// <summary>
        /// Each strategy below ends with a return once it has classified the item, so the order is
        /// a priority list. The store-id rule comes first, then the buy relation, bookinfo with an
        /// inline price, a "Buy Now" titled link, a special text/html detail page, direct fb2,
        /// fb2+zip and epub downloads, and finally Atom catalog links. Items that match none end as
        /// None.
        /// </summary>
        private static void SetItemLinks(SyndicationItem item, OPDSStoreItem sItem, string feedUrl)
        {
            //Load Litres Book
            var litresBookId = GetLitresBookId(item, feedUrl);
            if (!string.IsNullOrEmpty(litresBookId))
            {
                // Cost is a fixed "1.0" here and no currency sign is set for this path.
                sItem.Cost = "1.0";
                sItem.ItemType = StoreItemType.Book;
                sItem.BookUrl = "http://www.litres.ru/" + litresBookId;
            }
            else
            {

                //buy
                var linkbuy = GetLinkByRelationType(item, "http://opds-spec.org/acquisition/buy", feedUrl);
                if (linkbuy != null)
                {
                    try
                    {
                        // ItemType and BookUrl are set before anything that can throw, so if the
                        // price lookup fails the item still returns as a book without a cost.
                        sItem.ItemType = StoreItemType.Book;
                        sItem.BookUrl = linkbuy.Uri.AbsoluteUri;
                        // When no price element exists, ext is null, Cost is "" and the
                        // currency sign is left unset.
                        var ext = GetExtension(linkbuy, "price");
                        sItem.Cost = GetCost(ext);
                        if (ext != null) sItem.CurrencySign = GetNodeAttributeValue("currencycode", ext);
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }

                //bookinfo
                var linkbookinfo = GetLinkByRelationType(item, "bookinfo", feedUrl);
                if (linkbookinfo != null)
                {
                    try
                    {
                        // The item is marked as a book before the price is parsed. If no "$" price
                        // is found, or Content is null and throws, control falls through to the
                        // later strategies, which may overwrite the type and URL.
                        sItem.ItemType = StoreItemType.Book;
                        sItem.BookUrl = linkbookinfo.Uri.AbsoluteUri;

                        if (item.Content.Type.Equals("xhtml"))
                        {
                            const string psStart = "<span class=\"price\">";
                            var ps = item.Content.Text;
                            var psl = ps.IndexOf(psStart);
                            if (psl > -1)
                            {
                                // Example: "...<span class=\"price\">$4.99</span>..." becomes
                                // "$4.99</span>..." after the first Remove and "$4.99" after the
                                // second, and Cost becomes "4.99". A missing "</span>" makes
                                // IndexOf return -1, Remove throws, and the catch leaves Cost
                                // unset.
                                ps = ps.Remove(0, psl + psStart.Length);
                                ps = ps.Remove(ps.IndexOf("</span>"));
                                if (ps.IndexOf("$") > -1)
                                {
                                    sItem.Cost = ps.Replace("$", "");
                                    sItem.CurrencySign = "$";
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                //get by the Buy Now Link
                var linkbuyNow = GetLinkByTitle(item, "Buy Now");
                // This branch always returns, whether or not a price could be read, so a matching
                // title ends the search with an epub book.
                if (linkbuyNow != null)
                {
                    sItem.ItemType = StoreItemType.Book;
                    sItem.ContentType = StoreContentType.Epub;
                    sItem.BookUrl = linkbuyNow.Uri.AbsoluteUri;
                    if (item.Content != null && item.Content.Type.Equals("xhtml"))
                    {
                        const string psStart = "Buy now for $";
                        var ps = item.Content.Text;
                        var psl = ps.IndexOf(psStart);
                        if (psl > -1)
                        {
                            try
                            {
                                // Example: "...Buy now for $2.99</span></a>..." leaves "2.99" as
                                // the cost. If the closing tags are absent, Remove(-1) throws and
                                // only the price is skipped.
                                ps = ps.Remove(0, psl + psStart.Length);
                                ps = ps.Remove(ps.IndexOf("</span></a>"));
                                sItem.Cost = ps;
                                sItem.CurrencySign = "$";
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (item.Content != null && item.Content.Type.Equals("text/html"))
                    {
                        const string psStart = "Buy now for $";
                        // Decoded twice so that doubly escaped markup such as "&amp;lt;a&amp;gt;"
                        // becomes "<a>" and the "Buy now for $" marker and "</a>" can be found.
                        string ps = WebUtility.HtmlDecode(WebUtility.HtmlDecode(item.Content.Text));
                        // The marker is matched without regard to case here, unlike the exact
                        // match in the xhtml branch above.
                        var psl = ps.IndexOf(psStart, StringComparison.OrdinalIgnoreCase);

                        if (psl > -1)
                        {
                            try
                            {
                                ps = ps.Remove(0, psl + psStart.Length);
                                ps = ps.Remove(ps.IndexOf("</a>"));
                                sItem.Cost = ps;
                                sItem.CurrencySign = "$";
                            }
                            catch
                            {
                            }
                        }
                    }

                    return;
                }

                //get Text HTML Link
                var linktexthtml = GetLinkByMediaType(item, "text/html", feedUrl);
                // Only a text/html link whose original URI contains this exact detail-page prefix
                // is treated as a category; any other text/html link falls through to the download
                // checks.
                if (linktexthtml != null
                    && linktexthtml.Uri.OriginalString.Contains(
                        "http://manybooks.net/opds/title_detail.php?tid="))
                {
                    sItem.ItemType = StoreItemType.Category;
                    sItem.BookUrl = linktexthtml.Uri.AbsoluteUri;
                }
                else
                {

                    //get by FictionBook type
                    var linkfb2 = GetLinkByMediaType(item, "application/fb2", feedUrl);
                    // Plain fb2 is preferred over fb2+zip, which is preferred over epub, when an
                    // entry offers several formats.
                    if (linkfb2 != null)
                    {
                        sItem.ItemType = StoreItemType.Book;
                        sItem.ContentType = StoreContentType.Fb2;
                        sItem.BookUrl = linkfb2.Uri.AbsoluteUri;
                        return;
                    }
                    var linkfb2Zip = GetLinkByMediaType(item, "application/fb2+zip", feedUrl);
                    if (linkfb2Zip != null)
                    {
                        sItem.ItemType = StoreItemType.Book;
                        sItem.ContentType = StoreContentType.Zip;
                        sItem.BookUrl = linkfb2Zip.Uri.AbsoluteUri;
                        return;
                    }
                    //if has've epub
                    var linkByMediaType = GetLinkByMediaType(item, "application/epub+zip", feedUrl);
                    if (linkByMediaType != null)
                    {
                        sItem.ItemType = StoreItemType.Book;
                        sItem.ContentType = StoreContentType.Epub;
                        sItem.BookUrl = linkByMediaType.Uri.AbsoluteUri;
                        return;
                    }

                    // The search is by substring, so this link also matches the broader
                    // "application/atom+xml" search below. That search then runs too and its first
                    // match overwrites the name and URL set here, then returns.
                    var linkOPDSProf = GetLinkByMediaType(item,
                        "application/atom+xml;profile=opds-catalog", true, feedUrl);
                    if (linkOPDSProf != null)
                    {
                        sItem.ItemType = StoreItemType.Category;
                        if (!string.IsNullOrEmpty(linkOPDSProf.Title))
                        {
                            sItem.Name = linkOPDSProf.Title;
                        }
                        sItem.BookUrl = linkOPDSProf.Uri.AbsoluteUri;
                    }

                    //finded by media type
                    var linkByMediaTypeatom = GetLinkByMediaType(item,
                        "application/atom+xml", true, feedUrl);
                    if (linkByMediaTypeatom != null)
                    {
                        sItem.ItemType = StoreItemType.Category;
                        if (!string.IsNullOrEmpty(linkByMediaTypeatom.Title))
                        {
                            sItem.Name = linkByMediaTypeatom.Title;
                        }
                        sItem.BookUrl = linkByMediaTypeatom.Uri.AbsoluteUri;
                        return;
                    }
                    // Reached only when no link fits any strategy; ToOPDSStoreItem turns this into
                    // a null result.
                    sItem.ItemType = StoreItemType.None;

                }
            }
        }

        /// <summary>
        /// Returns an id only when the feed URL contains the store host and the fb2+zip link ends
        /// in ".fb2.zip". Example: ".../abc/B123.fb2.zip" is lowercased to ".../abc/b123.fb2.zip",
        /// the suffix is cut, and the last path segment "b123" is returned. Otherwise the result is
        /// an empty string.
        /// </summary>
        private static String GetLitresBookId(SyndicationItem item, string feedUrl)
        {
            // http://i.litres.ru/b12345/opds-1.2/epub/b12345.epub.zip
            var linkfb2 = GetLinkByMediaType(item, "application/fb2+zip", feedUrl);
            if (linkfb2 != null && feedUrl.ToLower().Contains("litres.ru"))
            {
                try
                {
                    // Lowercasing happens before the suffix test, so ".FB2.ZIP" also matches, and
                    // the returned id is always lower case.
                    string linkfb2zipurl = linkfb2.Uri.AbsoluteUri.ToLower();

                    const string linkend = ".fb2.zip";
                    if (linkfb2zipurl.EndsWith(linkend))
                    {
                        linkfb2zipurl = linkfb2zipurl.Remove(linkfb2zipurl.Length - linkend.Length);
                        var pos = linkfb2zipurl.LastIndexOf("/") + 1;
                        linkfb2zipurl = linkfb2zipurl.Substring(pos);
                        return linkfb2zipurl;
                    }
                }
                catch (Exception)
                {
                }
            }
            return "";

        }
        /// <summary>
        /// Uses exact, case-insensitive media type matching.
        /// </summary>
        private static SyndicationLink GetLinkByMediaType(SyndicationItem item, string type, string feedUrl)
        {
            return GetLinkByMediaType(item, type, false, feedUrl);
        }

        /// <summary>
        /// With strict false the title is matched as a case-sensitive substring. With strict true
        /// it must equal the criteria ignoring case. Any exception, such as a link with a null
        /// title, makes the whole lookup return null even if a later link would have matched.
        /// </summary>
        private static SyndicationLink GetLinkByTitle(SyndicationItem item, string criteria, bool strict = false)
        {
            try
            {
                if (!strict)
                {
                    foreach (var lnk in item.Links)
                    {
                        if (lnk.Title.Contains(criteria)) return lnk;
                    }
                    return null;
                }
                var links = item.Links.Where(link => link.Title.Equals(criteria, StringComparison.OrdinalIgnoreCase));
                if (links.Count() > 0)
                {
                    return links.First();
                }
                return null;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Despite the name, strict true means the lowercased media type only has to contain the
        /// type, so it also matches values with parameters such as a profile. Strict false requires
        /// exact equality ignoring case. Links without a media type are ignored.
        /// </summary>
        private static SyndicationLink GetLinkByMediaType(SyndicationItem item, string type, bool strict, string feedUrl)
        {
            var arrlinks = new SyndicationLink[0];

            try
            {
                if (strict)
                {
                    arrlinks = item.Links.Where(link => link.MediaType != null && link.MediaType.ToLower().Contains(type.ToLower())).ToArray();
                }
                else
                {
                    arrlinks = item.Links.Where(link => link.MediaType != null && link.MediaType.Equals(type, StringComparison.OrdinalIgnoreCase)).ToArray();
                }

            }
            catch (Exception)
            {
            }

            // Only the first match is used. A relative URI is replaced on the link itself, so
            // later lookups that return the same link see the already resolved absolute URI.
            if (arrlinks.Count() > 0)
            {
                var res = arrlinks.First();
                if (!res.Uri.IsAbsoluteUri)
                {
                    res.Uri = new Uri(PathUtilities.JoinRelativeUrlWithBaseUrl(feedUrl, res.Uri.OriginalString));
                }
                return res;
            }
            return null;
        }

        /// <summary>
        /// Relationship values are compared to the type ignoring case, and links without one are
        /// skipped. The first match is resolved against feedUrl like the media type lookup, and any
        /// exception, including a link with a null Uri, gives null.
        /// </summary>
        private static SyndicationLink GetLinkByRelationType(SyndicationItem item, string type, string feedUrl)
        {
            try
            {
                var prepareRes = new List<SyndicationLink>();

                foreach (var link in item.Links)
                {
                    if (link.Relationship != null && link.Relationship.Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        prepareRes.Add(link);
                    }
                }
                if (prepareRes.Count() > 0)
                {
                    var res = prepareRes.First();
                    if (!res.Uri.IsAbsoluteUri)
                    {
                        res.Uri = new Uri(PathUtilities.JoinRelativeUrlWithBaseUrl(feedUrl, res.Uri.OriginalString));
                    }
                    return res;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }
    }
}
