/*
 * Reads an FB2 book, which is an XML file, from a storage path and exposes its metadata, cover,
 * footnotes, table of contents and section markup through the IFormatProcessor members. The
 * constructor reads nothing. The first property that touches Document loads the file
 * synchronously, after detecting its encoding from the XML declaration and sanitizing the text.
 * Element getters chain from Root to description, title-info and body, each looked up in the
 * root's namespace. Sections, navigation points and body XML are built from SectionElements and
 * cached in fields, and a navigation point's ContentSource matches the Id of the section at the
 * same position.
 */
using Reader.Functional.Objects;
using Reader.Shared;
using Reader.Shared.Objects;
using Reader.Shared.Objects.Epub;
using Reader.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media.Imaging;

namespace Reader.Functional.Processors
{
    public class FB2Processor : IFormatProcessor
    {
        /// <summary>
        /// Parsed book, null until the first Document access loads it, then kept for the life of
        /// this object.
        /// </summary>
        XDocument document;
        string filePath;

        /// <summary>
        /// Only stores the path, so a bad path or unreadable file surfaces on the first Document
        /// access, not here.
        /// </summary>
        public FB2Processor(string filePath)
        {
            this.filePath = filePath;
        }

        public XDocument Document
        {
            get
            {
                // Blocks on the asynchronous load through AsyncUtilities.RunSync so every
                // synchronous getter below can share one parsed document.
                if (document == null)
                    document = AsyncUtilities.RunSync<XDocument>(() => LoadDocument());
                return document;
            }
        }

        #region Loading
		/// <summary>
		/// The file is opened twice: once inside GetEncoding to read the declaration, then here to
		/// decode the whole text with that encoding.
		/// </summary>
		async private Task<XDocument> LoadDocument()
        {
            StorageFile file = await StorageFile.GetFileFromPathAsync(filePath);
            
            var stream = await file.OpenReadAsync();
            // Necessary to specify the file's encoding!
            string encoding = await GetEncoding(file);

            var content = new StreamReader(WindowsRuntimeStreamExtensions.AsStream(stream), Encoding.GetEncoding(encoding)).ReadToEnd();
            content = SanitationUtilities.SanitizeXmlString(content);
            // Re-encodes the sanitized text in the same encoding the XML declaration names, so the
            // bytes XDocument.Load reads from the stream agree with that declaration.
            MemoryStream memStream = new MemoryStream(Encoding.GetEncoding(encoding).GetBytes(content));
            var _document = XDocument.Load(memStream);

            memStream.Dispose();
            stream.Dispose();

            return _document;
        }

        private async Task<string> GetEncoding(StorageFile file)
        {
            using (Stream stream = await file.OpenStreamForReadAsync())
            {
                var encoding = GetEncodingString(stream);

                if (string.IsNullOrEmpty(encoding))
                {
                    throw new Exception("This text encoding is not supported");
                }
                return encoding;
            }
        }

        /// <summary>
        /// Checks only the lower-cased first line for the exact text encoding="windows-1251" or
        /// encoding="utf-8". Single quotes, any other encoding or a declaration that is not on the
        /// first line give an empty string, which GetEncoding turns into an exception; for example,
        /// a first line naming encoding="UTF-8" yields "UTF-8".
        /// </summary>
        string GetEncodingString(Stream stream)
        {
            var encodingLine = new StreamReader(stream).ReadLine();
            stream.Position = 0;
            if (encodingLine.ToLower().IndexOf("encoding=\"windows-1251\"") > -1)
            {
                return "windows-1251";
            }
            else if (encodingLine.ToLower().IndexOf("encoding=\"utf-8\"") > -1)
            {
                return "UTF-8";
            }

            return "";
        }
        #endregion

        public XElement Root
        {
            get { return Document.Root; }
        }

        public XElement Description
        {
            // Names are built from the root's namespace so lookups match the file's default
            // namespace; a missing element gives null, and the getters chained on it then throw.
            get { return Root.Element(Root.Name.Namespace + "description"); }
        }

        public XElement Annotation
        {
            get { return TitleInfo.Element(TitleInfo.Name.Namespace + "annotation"); }
        }

        public XElement TitleInfo
        {
            get { return Description.Element(Description.Name.Namespace + "title-info"); }
        }

        public XElement BookTitleElement
        {
            get { return TitleInfo.Element(TitleInfo.Name.Namespace + "book-title"); }
        }

        public XElement AuthorElement
        {
            get { return TitleInfo.Element(TitleInfo.Name.Namespace + "author"); }
        }

        public XElement AuthorFirstNameElement
        {
            get 
            {
                // When there is no author element, the lookup throws NullReferenceException, and
                // the catch turns that into null so AuthorName can skip the part.
                try { return AuthorElement.Element(AuthorElement.Name.Namespace + "first-name"); }
                catch { return null; }
            }
        }

        public XElement AuthorLastNameElement
        {
            get 
            {
                try { return AuthorElement.Element(AuthorElement.Name.Namespace + "last-name"); }
                catch { return null; }
            }
        }

        public XElement CoverPage
        {
            get { return TitleInfo.Element(TitleInfo.Name.Namespace + "coverpage"); }
        }

        public XElement CoverPageImage
        {
            get
            {
                if (CoverPage != null) return CoverPage.Element(CoverPage.Name.Namespace + "image");
                return null;
            }
        }

        /// <summary>
        /// Compares each binary's id with binaryId after removing every '#', so "#cover.jpg"
        /// matches id "cover.jpg"; each binary needs an id attribute or reading its Value throws.
        /// </summary>
        public XElement GetBinary(string binaryId)
        {
            List<XElement> binaries = new List<XElement>(Root.Elements(Root.Name.Namespace + "binary"));
            foreach (XElement binary in binaries)
            {
                if (binary.Attribute("id").Value == binaryId.Replace("#", ""))
                {
                    return binary;
                }
            }

            // When no id matches but binaries exist, the first binary is returned instead of null.
            if (binaries.Count > 0)
            {
                return binaries[0];
            }

            return null;
        }
        
        public XElement Body
        {
            get { return Root.Element(Root.Name.Namespace + "body"); }
        }

        /// <summary>
        /// Skips one wrapper level: if the first body has exactly one child and that child holds
        /// sections, that child's children are returned, all of them and not only sections. For
        /// body &gt; section &gt; [title, section, section], the result is title, section, section.
        /// </summary>
        public IEnumerable<XElement> SectionElements
        {
            get
            {
                IEnumerable<XElement> children = Body.Elements();

                if (children.Count() == 1)
                {
                    XElement firstElement = children.ElementAt(0);

                    if (firstElement.Elements(firstElement.Name.Namespace + "section").Any()) return firstElement.Elements();
                }

                return Body.Elements();
            }
        }

        /// <summary>
        /// Collects matching children depth-first, each before its own descendants, and descends
        /// only through matching elements, so a section inside a non-section child is not found.
        /// </summary>
        private IEnumerable<XElement> FindElementsByID(string elementName, XElement parent)
        {
            if (parent.Elements(parent.Name.Namespace + elementName) == null) return new XElement[0];

            List<XElement> sections = new List<XElement>();
            foreach (XElement child in parent.Elements(parent.Name.Namespace + elementName))
            {
                sections.Add(child);

                var childSections = FindElementsByID(elementName, child);
                foreach (XElement childSection in childSections)
                {
                    sections.Add(childSection);
                }
            }
            return sections;
        }

        public IEnumerable<XElement> FootnotesElements
        {
            get
            {
                // Looks at every body, not only the first, and takes the sections of the first one
                // whose name attribute equals "notes" ignoring case.
                IEnumerable<XElement> bodies = Root.Elements(Root.Name.Namespace + "body");
                foreach (var body in bodies)
                {
                    if (body.HasAttributes && body.Attribute("name") != null && body.Attribute("name").Value.Equals("notes", StringComparison.OrdinalIgnoreCase))
                    {
                        return body.Elements(body.Name.Namespace + "section");
                    }
                }
                return new XElement[0];
            }
        }

        /// <summary>
        /// Builds one NoteItem per footnote section. For a section with id "n1", title "1" and a
        /// paragraph "See text", the result is NoteId "n1", NoteIdText "1 -" and NoteText "See
        /// text". Texts of several non-title children are joined with no separator.
        /// </summary>
        public NoteItem[] Notes
        {
            get
            {
                List<NoteItem> items = new List<NoteItem>();
                foreach (XElement item in FootnotesElements)
                {
                    string noteIdText = "";
                    XElement noteTitleElement = item.Element(item.Name.Namespace + "title");
                    string noteId = "";
                    if (noteTitleElement != null)
                    {
                        noteIdText = noteTitleElement.Value;
                    }
                    if (item.HasAttributes && item.Attribute("id") != null)
                    {
                        noteId = item.Attribute("id").Value;
                    }
                    string noteText = "";
                    IEnumerable<XElement> noteElements = item.Elements();
                    foreach (var noteElement in noteElements)
                    {
                        if (!noteElement.Name.LocalName.Equals("title"))
                            noteText += noteElement.Value;
                    }
                    items.Add(new NoteItem() { NoteIdText = noteIdText + " -", NoteText = noteText, NoteId = noteId });
                }
                return items.ToArray();
            }
        }

        /// <summary>
        /// Ignores both arguments and always returns an empty array.
        /// </summary>
        public NoteItem[] GetNotes(string sourceFile, string noteId)
        {
            return new List<NoteItem>().ToArray();
        }

        public string BookTitle
        {
            get { return BookTitleElement.Value; }
        }

        /// <summary>
        /// Uses only the first author element. First "Anna" and last "Ivanova" give "Anna Ivanova";
        /// with only a last name the result starts with a space, as in " Ivanova".
        /// </summary>
        public string AuthorName
        {
            get
            {
                XElement firstNameEle = AuthorFirstNameElement;
                XElement lastNameEle = AuthorLastNameElement;
                string name = "";
                if (firstNameEle != null)
                {
                    name += firstNameEle.Value;
                }
                if (lastNameEle != null)
                {
                    name = name + " " + lastNameEle.Value;
                }
                return name;
            }
        }

        public string BookDescription
        {
            get
            {
                if (Annotation != null)
                {
                    // The annotation's serialized XML, its own tag included, goes through
                    // TextUtilities.HtmlToText; a missing annotation yields the fixed fallback
                    // text.
                    return TextUtilities.HtmlToText(Annotation.ToString());
                }
                return "No description available.";
            }
        }

        public string CoverPageImageLink
        {
            get
            {
                if (CoverPageImage != null)
                {
                    // Takes the value of the image element's first attribute whatever its name, so
                    // GetBinary receives a reference such as "#cover.jpg".
                    return CoverPageImage.FirstAttribute.Value;
                }

                return "";
            }
        }

        public byte[] GetBinaryBytes(string binaryId)
        {
            XElement binaryElement = GetBinary(binaryId);
            if (binaryElement == null)
            {
                return new byte[0];
            }

            // Decodes the element text as Base64; an empty array comes back only when the file has
            // no binary elements at all.
            return Convert.FromBase64String(binaryElement.Value);
        }

        public byte[] CoverImage
        {
            get
            {
                if (CoverPageImageLink != "")
                    return GetBinaryBytes(CoverPageImageLink);
                return new byte[0];
            }
        }

        /// <summary>
        /// Cache for NavigationItems, filled on first read and never cleared.
        /// </summary>
        NavPoint[] navigationItems = null;

        /// <summary>
        /// This function calculates the items for the table of contents.
        /// The table of contents must be a flat array and there is no text-hierarchy support.
        /// </summary>
        public NavPoint[] NavigationItems
        {
            get
            {
                if (navigationItems == null)
                {
                    List<NavPoint> items = new List<NavPoint>();

                    var index = 0;
                    // Each top-level section adds a point with ChildIndex -1, then each nested
                    // section under it shares the parent's index and counts up from 1. Sections A
                    // (holding A1, which holds A1a) and B give A "0"/-1, A1 "0"/1, A1a "0"/2, B
                    // "1"/-1, so the list stays flat.
                    foreach (XElement section in SectionElements)
                    {
                        AddNavPoint(section, index, items);

                        var childIndex = 1;
                        foreach (var childSection in FindElementsByID("section", section))
                        {
                            AddNavPoint(childSection, index, items, childIndex);
                            childIndex++;
                        }

                        index++;
                    }

                    navigationItems = items.ToArray();
                }
                return navigationItems;
            }
        }

        private void AddNavPoint(XElement item, int index, List<NavPoint> navPoints)
        {
            AddNavPoint(item, index, navPoints, -1);
        }

        /// <summary>
        /// ContentSource is the top-level section position as text, matching the Id that Sections
        /// gives the same section.
        /// </summary>
        private void AddNavPoint(XElement item, int index, List<NavPoint> navPoints, int childIndex)
        {
            NavPoint point = new NavPoint()
            {
                Text = GetTitleFromSectionElement(item),
                ContentSource = index.ToString(),
                ChildIndex = childIndex,
            };
            navPoints.Add(point);
        }

        private string GetTitleFromSectionElement(XElement section)
        {
            XElement sectionTitleElement = section.Element(section.Name.Namespace + "title");

            string sectionTitle = "";

            if (sectionTitleElement != null)
            {
                // Value joins all text below the title without separators, so two paragraphs
                // "Chapter 1" and "Start" become "Chapter 1Start".
                sectionTitle = sectionTitleElement.Value;
            }

            return sectionTitle;
        }

        BodyInnerXmlItem[] bodyInnerXmlItems = null;

        public BodyInnerXmlItem[] BodyInnerXmlItems
        {
            get
            {
                if (bodyInnerXmlItems == null)
                {
                    // Holds a single item: the whole first body serialized without indentation,
                    // tagged with the file path; it is cached after the first read.
                    bodyInnerXmlItems = new BodyInnerXmlItem[]
                    {
                        new BodyInnerXmlItem()
                        {
                            Body = Body.ToString(SaveOptions.DisableFormatting),
                            Path = filePath,
                        }
                    };
                }
                return bodyInnerXmlItems;
            }
        }

        BookSection[] sections = null;

        public BookSection[] Sections
        {
            get
            {
                if (sections == null) 
                {
                    List<BookSection> bookSections = new List<BookSection>();
                    int index = 0;
                    foreach (XElement section in SectionElements)
                    {
                        // Id is the running position as text, the same value NavigationItems puts
                        // in ContentSource for that section; DisableFormatting keeps the
                        // serialized markup free of added whitespace.
                        bookSections.Add(new BookSection()
                        {
                            Body = section.ToString(SaveOptions.DisableFormatting),
                            Id = index.ToString(),
                            FilePath = filePath,
                        });
                        index++;
                    }
                    sections = bookSections.ToArray();
                }

                return sections;
            }
        }

        public string[] Genres
        {
            get
            {
                // Rebuilt on every read from all genre elements under title-info, in document
                // order.
                IEnumerable<XElement> genreList = TitleInfo.Elements(TitleInfo.Name.Namespace + "genre");
                List<string> genres = new List<string>();
                foreach (XElement item in genreList)
                {
                    genres.Add(item.Value);
                }
                return genres.ToArray();
            }
        }        
    }
}
