/*
 * Reads an EPUB that has already been unpacked into a folder beside the book file, and exposes its
 * metadata, reading order, table of contents, chapter bodies, notes and embedded files. Every
 * lookup starts from META-INF\container.xml, which names the OPF package file; the OPF manifest
 * and spine then drive chapters, and the NCX file found through the manifest supplies navigation
 * labels. The container, OPF root, NCX root, navigation items and sections are each loaded once on
 * first use and kept in fields. File access goes through LoadFile, which refuses paths that
 * resolve outside the book folder, and XML goes through a sanitizing step before parsing. Most
 * lookups swallow errors and fall back to empty strings, empty arrays or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Windows.Storage;
using Windows.Storage.Streams;
using Reader.Functional.Objects;
using Reader.Shared;
using Reader.Shared.Objects;
using Reader.Shared.Objects.Epub;
using Reader.Shared.Utilities;

namespace Reader.Functional.Processors
{
    /// <summary>
    /// Implements IFormatProcessor for EPUB. Instances are not shared between books, since every
    /// cache below belongs to the single file passed to the constructor.
    /// </summary>
    public class EpubProcessor : IFormatProcessor
    {
        /// <summary>
        /// Full path of the book file; BookFolder is derived from it.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Empty string marks "not computed yet" for BookFolder.
        /// </summary>
        private string bookFolder = "";
        private XDocument container;
        private XElement opf;
        /// <summary>
        /// Root of the NCX table of contents; stays null when the manifest lists no NCX.
        /// </summary>
        private XElement ncxRoot;
        /// <summary>
        /// Cached Dublin Core namespace URI; an empty result is searched for again on every access.
        /// </summary>
        private string dc;
        /// <summary>
        /// Cached result of NavigationItems.
        /// </summary>
        private NavPoint[] nItems;
        /// <summary>
        /// Cached chapter list built by Sections; the property hands out a new array each time.
        /// </summary>
        private List<BookSection> sections;

        public EpubProcessor(string filePath)
        {
            this.filePath = filePath;
        }

        private XDocument Container
        {
            get
            {
                // Loaded lazily and synchronously, because OpfPath and everything after it needs
                // the container first.
                if (container == null)
                {
                    container = AsyncUtilities.RunSync(() => LoadXdocument(BookFolder + @"META-INF\container.xml"));
                }
                return container;
            }
        }

        private async Task<XDocument> LoadXdocument(string path)
        {
            // CheckFile is awaited before the file is opened, so the load only proceeds once that
            // call completes.
            var xmlController = new XmlStandardController();
            await xmlController.CheckFile(path);
            var fileStream = await LoadFile(path);
            // The raw stream is passed through the sanitizer before XDocument sees it, so parsing
            // works on the cleaned copy.
            var sanitizedStream = SanitationUtilities.SanitizeXmlStream(fileStream.AsStream());
            var xmlStream = XDocument.Load(sanitizedStream);

            fileStream.Dispose();

            return xmlStream;
        }
        private async Task<IRandomAccessStreamWithContentType> LoadFile(string path)
        {
            try
            {
                // Every open is routed through the containment check. A path that climbs out of
                // the book folder gives null, as does any exception from opening the file. The
                // caller owns and must dispose the returned stream.
                var fullPath = GetPathInsideBook(path);
                if (fullPath == null) return null;

                var jointFile = await StorageFile.GetFileFromPathAsync(fullPath);
                var jointFileStream = await jointFile.OpenReadAsync();

                return jointFileStream;
            }
            catch{}

            return null;
        }

        private string GetPathInsideBook(string path)
        {
            // Both paths are normalized the same way before comparing. BookFolder ends in a
            // backslash, and normalization keeps the trailing empty segment, so the root keeps
            // that backslash. For example, root "C:\Books\Book\" accepts
            // "C:\Books\Book\OEBPS\a.xhtml" but not "C:\Books\BookX\a.xhtml". The comparison
            // ignores case.
            var root = NormalizeBookPath(BookFolder);
            var fullPath = NormalizeBookPath(path);
            if (root == null || fullPath == null || !fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }

        private string NormalizeBookPath(string path)
        {
            // Resolves "." and ".." segments textually after turning forward slashes into
            // backslashes. For example, "C:\B\OEBPS/../cover.jpg" becomes "C:\B\cover.jpg". A ".."
            // with nothing left to remove, or a segment made only of dots such as "...", yields
            // null.
            var segments = new List<string>();
            foreach (var segment in path.Replace("/", @"\").Split('\\'))
            {
                // Trailing spaces are ignored only when classifying the segment. The untrimmed
                // segment is what gets kept.
                var name = segment.TrimEnd(' ');
                if (name == "..")
                {
                    while (segments.Count > 0 && segments[segments.Count - 1].Length == 0) segments.RemoveAt(segments.Count - 1);
                    if (segments.Count == 0) return null;
                    segments.RemoveAt(segments.Count - 1);
                }
                else if (name == ".")
                {
                }
                else if (name.Length > 0 && name.Trim('.').Length == 0)
                {
                    return null;
                }
                else
                {
                    segments.Add(segment);
                }
            }
            return string.Join(@"\", segments);
        }

        private string OpfPath
        {
            get
            {
                XNamespace ns = Container.Root.Name.Namespace;
                // The rootfile's full-path is relative to the book folder and uses forward
                // slashes. For example, "OEBPS/content.opf" gives
                // "C:\Books\Book\OEBPS\content.opf". This value is recomputed on each access, but
                // Container is cached.
                return BookFolder + Container.Root.Element(ns + "rootfiles").Element(ns + "rootfile").Attribute("full-path").Value.Replace("/", @"\");
            }
        }

        private string BookFolder
        {
            get
            {
                if (bookFolder == "")
                {
                    // Removes the file name after the last backslash, then appends the name
                    // without its extension. For example, "C:\Books\Book.epub" gives
                    // "C:\Books\Book\".
                    bookFolder = (filePath.Replace(filePath.Substring(filePath.LastIndexOf(@"\")+1), "") + Path.GetFileNameWithoutExtension(filePath) + @"\");
                }

                return bookFolder;
            }
        }

        private XElement OpfRoot
        {
            get
            {
                if (opf == null)
                {
                    // The OPF is parsed once. Only its root element is kept.
                    opf = AsyncUtilities.RunSync(() => LoadXdocument(OpfPath)).Root;
                }
                return opf;
            }
        }

        private IEnumerable<XElement> GetManifestItems(XElement root)
        {
            // Returns the manifest's direct children. A missing manifest element throws here.
            return (root.Element(root.Name.Namespace + "manifest")).Elements();
        }

        /// <summary>
        /// Keeps an item when the lowercased value of the given attribute ends with any of the
        /// filters, so filters must be lowercase. The break stops an item being added twice when
        /// several filters match. An item without the attribute throws.
        /// </summary>
        private List<XElement> FilterItemsByType(IEnumerable<XElement> items, string key, string[] filterExtentions)
        {
            var filteredItems = new List<XElement>();

            foreach (var item in items)
            {
                foreach (var filterExtention in filterExtentions)
                {
                    if (item.Attribute(key).Value.ToLower().EndsWith(filterExtention))
                    {
                        filteredItems.Add(item);
                        break;
                    }
                }
            }

            return filteredItems;
        }

        private XElement OpfMetadata
        {
            get { return OpfRoot.Element(OpfRoot.Name.Namespace + "metadata"); }
        }

        public string BookTitle
        {
            get
            {
                try
                {
                    // Prefers an element whose local name is exactly "title" in any case and any
                    // namespace. Failing that, it takes the first whose name contains "title". Any
                    // exception, such as a missing metadata element, gives "".
                    var titleElements = OpfMetadata.Elements().Where(item => item.Name.LocalName.Equals("title", StringComparison.OrdinalIgnoreCase));
                    if (titleElements.Any())
                    {
                        return titleElements.First().Value;
                    }
                    var possibleTitleElements = OpfMetadata.Elements().Where(item => item.Name.LocalName.ToLower().Contains("title"));

                    return possibleTitleElements.Any() ? possibleTitleElements.First().Value : "";
                }
                catch(Exception)
                {
                }
                return "";
            }
        }

        private string DCnamespace
        {
            get
            {
                // Searches in a fixed order and stops at the first hit. First an attribute on
                // metadata whose local name ends in "dc" (for example xmlns:dc). Then the same on
                // the OPF root. Then a root attribute ending in "dcns". Last, attributes on
                // metadata's child elements. The attribute's value is taken as the namespace URI.
                if (string.IsNullOrEmpty(dc))
                {
                    dc = "";
                    foreach (var attribute in OpfMetadata.Attributes())
                    {
                        if (attribute.Name.LocalName.ToLower().EndsWith("dc"))
                        {
                            dc = attribute.Value;
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(dc))
                    {
                        foreach (var attribute in OpfRoot.Attributes())
                        {
                            if (attribute.Name.LocalName.ToLower().EndsWith("dc"))
                            {
                                dc = attribute.Value;
                                break;
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(dc))
                    {
                        foreach (var attribute in OpfRoot.Attributes())
                        {
                            if (attribute.Name.LocalName.ToLower().EndsWith("dcns"))
                            {
                                dc = attribute.Value;
                                break;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(dc))
                    {
                        return dc;
                    }

                    // Without child elements there is nothing left to search, so the empty result
                    // is returned.
                    if (!OpfMetadata.HasElements) return dc;

                    foreach (var element in OpfMetadata.Elements())
                    {
                        if (element.HasAttributes)
                        {
                            foreach (var attribute in element.Attributes())
                            {
                                if (attribute.Name.LocalName.ToLower().EndsWith("dc"))
                                {
                                    dc = attribute.Value;
                                    return dc;
                                }
                            }
                        }
                    }
                }
                return dc;
            }
        }

        public string AuthorName
        {
            get
            {
                // Same two-step match as BookTitle: an exact "creator" name first, then any name
                // containing "creator". There is no error guard, so a missing metadata element
                // throws.
                var creatorElements = OpfMetadata.Elements().Where(item => item.Name.LocalName.Equals("creator", StringComparison.OrdinalIgnoreCase));
                if (creatorElements.Any())
                {
                    return creatorElements.First().Value;
                }
                var possibleCreatorElements = OpfMetadata.Elements().Where(item => item.Name.LocalName.ToLower().Contains("creator"));

                return possibleCreatorElements.Any() ? possibleCreatorElements.First().Value : "";
            }
        }

        public string BookDescription
        {
            get
            {
                // When DCnamespace is empty, this matches only a description element with no
                // namespace.
                var descriptionElement = OpfMetadata.Element(XName.Get("description", DCnamespace));
                if (descriptionElement != null)
                {
                    return descriptionElement.Value;
                }
                return "";
            }
        }

        public byte[] CoverImage
        {
            get { return new byte[] {}; }
        }

        public string CoverPageImageLink
        {
            get
            {
                string coverImageId = "";

                // Looks for meta name="cover" in the OPF namespace. The loop has no break, so with
                // several such elements the last one's content wins.
                foreach (XElement metaElement in OpfMetadata.Elements(XName.Get("meta", OpfMetadata.Name.Namespace.NamespaceName)))
                {
                    if (metaElement.Attribute("name") != null && metaElement.Attribute("name").Value == "cover")
                    {
                        coverImageId = metaElement.Attribute("content").Value;
                    }
                }
                string res = "";

                var itemList = new List<XElement>(GetManifestItems(OpfRoot));
                // With no cover meta, the first manifest item whose media-type contains "image" is
                // used instead.
                if (string.IsNullOrEmpty(coverImageId))
                {
                    foreach (var element in itemList)
                    {
                        var attribute = element.Attribute("media-type");
                        if (attribute != null && attribute.Value.ToLower().Contains("image"))
                        {
                            coverImageId = element.Attribute("id").Value;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(coverImageId))
                {
                    var coverItem = FindElementWithExactAttribute("id", coverImageId, itemList);

                    if (coverItem != null)
                    {
                        // The href is relative to the OPF file, so it is appended to the OPF's
                        // folder. For example, "C:\B\OEBPS\content.opf" with href "images/c.jpg"
                        // gives "C:\B\OEBPS\images/c.jpg", and the forward slash is kept.
                        res = OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), "") + coverItem.Attribute("href").Value;
                    }
                }

                return res;
            }
        }

        private XElement FindElementWithAttribute(string key, string value, List<XElement> items)
        {
            try
            {
                foreach (XElement item in items)
                {
                    // Matches when the attribute value contains the search text, ignoring case. An
                    // item lacking the attribute raises inside the try, which ends the whole
                    // search with null.
                    if (item.Attribute(key).Value.ToLower().Contains(value.ToLower()))
                    {
                        return item;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private XElement FindElementWithExactAttribute(string key, string value, List<XElement> items)
        {
            try
            {
                foreach (XElement item in items)
                {
                    if (item.HasAttributes)
                    {
                        foreach (var itemAttribute in item.Attributes())
                        {
                            // Compares the attribute's local name and its value, both ignoring
                            // case. Namespace prefixes therefore don't matter, and the first item
                            // in list order wins.
                            if (itemAttribute.Name.LocalName.Equals(key, StringComparison.OrdinalIgnoreCase) && itemAttribute.Value.Equals(value, StringComparison.OrdinalIgnoreCase))
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private IEnumerable<XElement> NavMap
        {
            get
            {
                // Throws when the book has no NCX, because NcxRoot is then null. NavigationItems
                // catches that.
                return ExtractNavPoints(NcxRoot.Element(XName.Get("navMap", NcxRoot.Name.Namespace.NamespaceName)), new List<XElement>());
            }

        }

        private List<XElement> ExtractNavPoints(XElement parent, List<XElement> listToAdd)
        {
            // Depth-first, with each navPoint placed before its nested navPoints. Nesting in the
            // table of contents is flattened into one list in reading order.
            foreach (XElement element in parent.Elements(XName.Get("navPoint", NcxRoot.Name.Namespace.NamespaceName)))
            {
                listToAdd.Add(element);
                listToAdd = ExtractNavPoints(element, listToAdd);
            }
            return listToAdd;
        }


        public NavPoint[] NavigationItems
        {
            get
            {
                if (nItems == null)
                {
                    // First builds one entry per spine item that points to an XHTML manifest item,
                    // in spine order. The entries are numbered "1", "2", … as a fallback label.
                    var res = new List<NavPoint>();

                    IEnumerable<XElement> reNavMap = null;

                    try
                    {
                        reNavMap = NavMap;
                    }
                    catch { }

                    var docsItems = FilterItemsByType(GetManifestItems(OpfRoot), "media-type", new string[] { "application/xhtml+xml" });

                    // The idref-to-id join ignores case. Spine items whose manifest entry isn't
                    // XHTML are left out.
                    var spinePointTitles = Spine.Join(docsItems, (s) => s.Attribute("idref").Value.ToLower(), c => c.Attribute("id").Value.ToLower(),
                        (s, c) => new NavPoint
                        {
                            ContentSource = c.Attribute("href").Value.ToLower(),
                            Text = "",
                        });

                    res.AddRange(spinePointTitles);
                    for (var i = 0; i < res.Count; i++)
                    {
                        res[i].Text = (i + 1).ToString();
                    }

                    // Then left-joins the NCX entries onto those spine files, using the manifest
                    // href against the NCX src without its fragment. For example, with spine
                    // [a.xhtml, b.xhtml] and NCX points a.xhtml#c1 and a.xhtml#c2, the result has
                    // three entries: a/c1, a/c2 and b. The b entry has an empty Text, so the
                    // numeric fallback is replaced there too.
                    if (reNavMap != null)
                    {
                        var navWithContent = new List<NavPoint>(from point in res
                                                                join n in reNavMap on point.ContentSource equals GetNavPointSource(n) into jointPointsAndMap
                                                                from navPoint in jointPointsAndMap.DefaultIfEmpty()
                                                                select new NavPoint
                                                                {
                                                                    // navPoint is null for spine files the NCX doesn't
                                                                    // mention. GetNavpointAnchor returns "" for null.
                                                                    Text = navPoint != null ? GetNavPointText(navPoint) : "",
                                                                    ContentSource = point.ContentSource,
                                                                    Anchor = GetNavpointAnchor(navPoint)
                                                                });

                        res.Clear();
                        res.AddRange(navWithContent);
                    }

                    nItems = res.ToArray();
                }
                return nItems;
            }
        }

        private IEnumerable<XElement> Spine
        {
            // The itemref elements are looked up in the OPF root's namespace. Their order is the
            // reading order.
            get { return OpfRoot.Element(OpfRoot.Name.Namespace + "spine").Elements(XName.Get("itemref", OpfRoot.Name.NamespaceName)); }
        }

        private string GetNavPointText(XElement navPoint)
        {
            var label = navPoint.Element(XName.Get("navLabel", navPoint.Name.NamespaceName));
            // Reads navLabel/text in the navPoint's own namespace. A navPoint without a label
            // throws.
            return label.Element(XName.Get("text", label.Name.NamespaceName)).Value;
        }

        private string GetNavPointSource(XElement navPoint)
        {
            // Lowercased src with any fragment removed. For example, "Text/Ch1.xhtml#s2" gives
            // "text/ch1.xhtml", matching the lowercased manifest href.
            var source = navPoint.Element(XName.Get("content", navPoint.Name.NamespaceName)).Attribute("src").Value.ToLower();
            var si = source.IndexOf("#");
            if (si > -1)
            {
                source = source.Remove(si);
            }
            return source;
        }

        private string GetNavpointAnchor(XElement navPoint)
        {
            // Null comes from unmatched spine files in the left join.
            if (navPoint == null) return "";

            var source = navPoint.Element(XName.Get("content", navPoint.Name.NamespaceName)).Attribute("src").Value.ToLower();
            var si = source.IndexOf("#");
            if (si > -1)
            {
                // Keeps only what follows the first "#". For example, "ch1.xhtml#s2" gives "s2".
                source = source.Remove(0, si + 1);
            }
            else
            {
                source = "";
            }
            return source;
        }

        public BookSection[] Sections
        {
            get
            {
                if (sections == null)
                {
                    var items = FilterItemsByType(GetManifestItems(OpfRoot), "media-type", new string[] { "application/xhtml+xml" });

                    sections = new List<BookSection>();

                    // The same spine/manifest join as NavigationItems, so sections follow reading
                    // order. Id uses backslashes, but ChapterFileName keeps the href's forward
                    // slashes.
                    var spinePointTitles = from s in Spine
                                           join c in items on s.Attribute("idref").Value.ToLower() equals c.Attribute("id").Value.ToLower()
                                           select new
                                           {
                                               Id = c.Attribute("href").Value.ToLower().Replace("/", @"\"),
                                               ChapterFileName = c.Attribute("href").Value.ToLower()
                                           };

                    foreach (var spinePointTitle in spinePointTitles)
                    {
                        // The href is taken relative to the OPF folder. For example, "C:\B\OEBPS\"
                        // plus "text/ch1.xhtml".
                        string chapterFilePath = OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), "") + spinePointTitle.ChapterFileName;
                        try
                        {
                            sections.Add(new BookSection
                            {
                                Id = spinePointTitle.Id,
                                FilePath = chapterFilePath,
                                GetBody = () =>
                                {
                                    // The chapter is read only when GetBody is invoked. Building
                                    // the list opens no chapter files, and load errors surface to
                                    // the caller of GetBody.
                                    XDocument chapterDocument = LoadDocument(chapterFilePath);
                                    XElement body = GetChapterBody(chapterDocument);
                                    // Returns the body element's markup, including the body tag,
                                    // without added indentation.
                                    return body.ToString(SaveOptions.DisableFormatting);
                                }
                            });
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                return sections.ToArray();
            }
        }

        private XElement GetChapterTitle(XDocument chapterDocument)
        {
            // Expects html/head/title in the root's namespace. A missing head throws.
            var head = chapterDocument.Root.Element(chapterDocument.Root.Name.Namespace + "head");
            var title = head.Element(head.Name.Namespace + "title");

            return title;
        }

        private XElement GetChapterBody(XDocument chapterDocument)
        {
            // Returns null when the root has no body element in its namespace.
            var body = chapterDocument.Root.Element(chapterDocument.Root.Name.Namespace + "body");

            return body;
        }

        private XDocument LoadDocument(string documentPath)
        {
            // The check is run to completion before the document is opened.
            AsyncUtilities.RunSync(() =>
            {
                XmlStandardController xmlController;
                xmlController = new XmlStandardController();
                return xmlController.CheckFile(documentPath);
            });
            Stream sanitizedStream =
                   SanitationUtilities.SanitizeXmlStream(AsyncUtilities.RunSync(() => LoadFile(documentPath))
                       .AsStream());
            XmlReaderSettings settings = new XmlReaderSettings();
            // The default Prohibit setting throws on a DOCTYPE, which XHTML chapters often carry.
            // Ignore skips it. Auto conformance accepts either a full document or a fragment.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.ConformanceLevel = ConformanceLevel.Auto;
            XDocument document = XDocument.Load(XmlReader.Create(sanitizedStream, settings));

            sanitizedStream.Dispose();

            return document;
        }

        private string NcxPath
        {
            get
            {
                // First a manifest item whose id contains "ncx", then one whose media-type
                // contains the NCX type. The two lists are rebuilt for each search. With neither
                // found the result is "", which NcxRoot treats as "no NCX".
                var res = FindElementWithAttribute("id", "ncx", new List<XElement>(GetManifestItems(OpfRoot)));
                if (res == null)
                {
                    res = FindElementWithAttribute("media-type", "application/x-dtbncx+xml", new List<XElement>(GetManifestItems(OpfRoot)));
                }

                if (res == null)
                {
                    return "";
                }

                // The href is used as written, relative to the OPF folder.
                return OpfFolder + res.Attribute("href").Value;
            }
        }

        private string OpfFolder
        {
            // Directory part of OpfPath including its trailing backslash. For example,
            // "C:\B\OEBPS\content.opf" gives "C:\B\OEBPS\".
            get { return OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), ""); }
        }
        private XElement NcxRoot
        {
            get
            {
                // While ncxRoot is still null, NcxPath is recomputed on each access. A book
                // without an NCX pays that search every time.
                if (ncxRoot == null && NcxPath != "")
                {
                    ncxRoot = LoadDocument(NcxPath).Root;
                }
                return ncxRoot;
            }
        }
        private string GetChapterTitleByContentSrc(string chapterFileName)
        {
            // Only top-level navPoints are checked, not nested ones.
            var result = NcxRoot.Element(XName.Get("navMap", NcxRoot.Name.Namespace.NamespaceName)).Elements();

            foreach (var navPoint in result)
            {
                // Matches when the content element's "anchor" attribute contains the file name
                // with backslashes turned into forward slashes.
                if (navPoint.Element(XName.Get("content", navPoint.Name.NamespaceName)).Attribute("anchor").Value.Contains(chapterFileName.Replace("\\", "/")))
                {
                    var label = navPoint.Element(XName.Get("navLabel", navPoint.Name.NamespaceName));
                    return label.Element(XName.Get("text", label.Name.NamespaceName)).Value;
                }
            }

            return "";
        }

        public BodyInnerXmlItem[] BodyInnerXmlItems
        {
            get
            {
                // Unlike Sections, this reads and parses every chapter immediately on each access,
                // with no caching.
                var items = FilterItemsByType(GetManifestItems(OpfRoot), "media-type", new string[] { "application/xhtml+xml" });
                var res = new List<BodyInnerXmlItem>();
                foreach (var spinePoint in Spine)
                {
                    foreach (var item in items)
                    {
                        // Nested loops rather than a join. Manifest items sharing an id with the
                        // spine entry each produce a result.
                        if (item.Attribute("id").Value.ToLower().Equals(spinePoint.Attribute("idref").Value.ToLower()))
                        {
                            // Backslash form, so these paths differ from Section.FilePath, which
                            // keeps forward slashes.
                            var chapterFileName = item.Attribute("href").Value.ToLower().Replace("/", @"\");
                            var chapterFilePath = OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), "") + chapterFileName;

                            // A chapter that fails to load or has no body is left out, and the
                            // others are still returned.
                            try
                            {
                                var chapterDocument = LoadDocument(chapterFilePath);
                                var body = GetChapterBody(chapterDocument);

                                res.Add(new BodyInnerXmlItem
                                {
                                    Body = body.ToString(SaveOptions.DisableFormatting),
                                    Path = chapterFilePath
                                });
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                return res.ToArray();
            }
        }

        public byte[] GetBinaryBytes(string binaryId)
        {
            // Accepts forward or back slashes and drops one leading backslash. The id may be
            // relative to the OPF folder or already contain it. For example, "/images/a.png" gives
            // "C:\B\OEBPS\images\a.png", while an id already containing "C:\B\OEBPS\" is used
            // unchanged. The containment check ignores case.
            var trimImagePath = binaryId.Replace("/", @"\");
            if (trimImagePath.StartsWith(@"\"))
            {
                trimImagePath = trimImagePath.Remove(0, 1);
            }

            var folder = OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), "");
            var imageFullPath = trimImagePath.ToLower().Contains(folder.ToLower()) ? trimImagePath : folder + trimImagePath;

            try
            {
                var file = AsyncUtilities.RunSync(() => LoadFile(imageFullPath)).AsStream();
                if (file == null) return new byte[0];
                // The whole file is copied into memory, so the book file isn't held open after
                // returning. Any failure gives an empty array.
                using (var memoryStream = new MemoryStream())
                {
                    file.CopyTo(memoryStream);
                    file.Dispose();
                    var binaries = memoryStream.ToArray();
                    memoryStream.Dispose();
                    return binaries;
                }
            }
            catch
            {
            }
            return new byte[0];
        }
        /// <summary>
        /// Resolves the id against the OPF folder and copies the whole file into memory. The
        /// returned stream is positioned at zero; it is empty when the file can't be opened, as
        /// GetBinaryBytes gives an empty array.
        /// </summary>
        public async Task<Stream> GetBinaryStream(string binaryId)
        {
            binaryId = binaryId.Replace("/", @"\");
            if (binaryId.StartsWith(@"\"))
            {
                binaryId = binaryId.Remove(0, 1);
            }

            var folder = OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), "");
            // Unlike GetBinaryBytes, the OPF folder is always prefixed here, so the id must be
            // relative to it.
            var imageFullPath = folder + binaryId;

            var file = await LoadFile(imageFullPath);
            if (file == null) return new MemoryStream();

            var fileStream = file.AsStream();
            var memStream = new MemoryStream();
            // Copied before disposing the source, so the caller gets an independent stream.
            await fileStream.CopyToAsync(memStream);
            fileStream.Dispose();
            file.Dispose();
            memStream.Position = 0;

            return memStream;
        }

        public XElement GetBinary(string binaryId)
        {
            var x = OpfPath.Replace(OpfPath.Substring(OpfPath.LastIndexOf(@"\") + 1), "") + binaryId;

            return null;
        }


        public NoteItem[] Notes
        {
            get
            {
                return new List<NoteItem>().ToArray();
            }
        }

        public NoteItem[] GetNotes(string sourceFile, string noteId)
        {
            var notes = new List<NoteItem>();
            // Only a single leading "../" is removed; other slashes keep the section path form.
            if (sourceFile.StartsWith("../"))
            {
                sourceFile = sourceFile.Remove(0, 3);
            }
            // Finds the chapter holding the note. A path already containing the OPF folder is used
            // directly. Otherwise it takes the first section whose FilePath contains it, ignoring
            // case. For example, "../Text/notes.xhtml" becomes "Text/notes.xhtml", which matches
            // "C:\B\OEBPS\text/notes.xhtml".
            var sourceFilePath = "";
            if (sourceFile.ToLower().Contains(OpfFolder.ToLower()))
            {
                sourceFilePath = sourceFile;
            }
            else
            {
                var bookSection =
                    (from section in Sections where section.FilePath.IndexOf(sourceFile, StringComparison.OrdinalIgnoreCase) > -1 select section);

                if (bookSection.Count() > 0)
                {
                    sourceFilePath = bookSection.First().FilePath;
                }
            }

            if (AsyncUtilities.RunSync(async () => await PathUtilities.FileExists(sourceFilePath)))
            {

                // The whole chapter is parsed to find one id. Nothing is cached between calls.
                XDocument footnotes = LoadDocument(sourceFilePath);

                var noteElement = FindElementRecursive(footnotes.Elements(), "id", noteId);

                if (noteElement != null)
                {
                    // An element with text of three characters or fewer, such as a marker "12" or
                    // "[3]", is treated as the note's label. When its parent is one of the listed
                    // text or block tags, the parent's full text is returned so the note body
                    // comes with it. Otherwise the element's own text is the note.
                    string value =
                        noteElement.Value != null && noteElement.Value.Length <= 3 && noteElement.Parent != null &&
                        (noteElement.Parent.Name.LocalName.ToLower().Equals("p") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("span") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("b") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("strong") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("h1") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("h2") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("h3") ||
                         noteElement.Parent.Name.LocalName.ToLower().Equals("div"))
                            ? noteElement.Parent.Value
                            : noteElement.Value;


                    notes.Add(new NoteItem
                    {
                        NoteId = noteId,
                        NoteIdText = "",
                        NoteText = value
                    });
                }
            }

            return notes.ToArray();
        }

        private XElement FindElementRecursive(IEnumerable<XElement> elements, string attributeName, string value)
        {
            // At each level, every sibling is checked for the attribute before any subtree is
            // entered. The search then descends into the siblings' children one by one, so the
            // first match closest to the top wins.
            XElement result = null;
            foreach (XElement element in elements)
            {
                // The full sibling list is scanned on each pass of the loop, not just the current
                // element.
                result = FindElementWithExactAttribute(attributeName, value, new List<XElement>(elements));
                if (result != null) break;
                if (element.HasElements)
                {
                    result = FindElementRecursive(element.Elements(), attributeName, value);
                    if (result != null) break;
                }
            }
            return result;
        }

        public string[] Genres
        {
            get
            {
                // Collects every Dublin Core subject element in document order.
                var subjects = OpfMetadata.Elements(XName.Get("subject", DCnamespace));

                var res = new List<string>();
                foreach (var subject in subjects)
                {
                    // HTML entities still present in the text after XML parsing are decoded. For
                    // example, "&amp;amp;" in the file reads as "&amp;" and ends as "&".
                    res.Add(WebUtility.HtmlDecode(subject.Value));
                }

                return res.ToArray();
            }
        }
    }
}
