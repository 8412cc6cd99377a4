/*
 * Format processor for plain text files, which have no metadata, cover or notes. The file is read
 * whole and decoded with the encoding saved in the book's info record, or with UTF-8 when none is
 * saved. The text is cut into sections of up to 6000 space-separated parts each, numbered from 1,
 * and these ids also serve as navigation entries. Sections are built once and cached, while
 * BodyInnerXmlItems rereads and decodes the file on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Shared.Objects;
using Reader.Shared.Objects.Epub;
using Reader.Shared.Utilities;

namespace Reader.Functional.Processors
{
    public class TextProcessor : IFormatProcessor
    {
        private readonly string _filePath;
        /// <summary>
        /// Built lazily by Sections and reused afterwards.
        /// </summary>
        private BookSection[] _sections;

        public TextProcessor(string filePath)
        {
            _filePath = filePath;
        }

        public string BookTitle { get { return ""; } }
        public string AuthorName { get { return ""; } }
        public byte[] CoverImage { get { return null; } }

        public string CoverPageImageLink { get { return ""; } }

        /// <summary>
        /// Each section id serves as both text and source, so reading this property builds the
        /// sections if they do not exist yet.
        /// </summary>
        public NavPoint[] NavigationItems
        {
            get
            {
                return this.Sections.Select(section => new NavPoint
                {
                    Text = section.Id,
                    ContentSource = section.Id
                }).ToArray();
            }
        }

        public BookSection[] Sections
        {
            get
            {
                if (_sections == null)
                {
                    // Splitting on single spaces keeps newlines inside parts, and consecutive
                    // spaces give empty parts that still count toward a section's 6000; an empty
                    // file yields one section with an empty body.
                    string[] parts = this.GetContent().Split(' ');
                    List<BookSection> sections = new List<BookSection>();

                    int id = 1;
                    for (int i = 0; i < parts.Length; i += 6000)
                    {
                        // The range length is 6000 or whatever remains: 13000 parts give sections
                        // of 6000, 6000 and 1000.
                        string[] sectionParts = new List<string>(parts).GetRange(i, i + 6000 >= parts.Length ? parts.Length - i : 6000).ToArray();
                        // Rejoining with spaces restores each section's text exactly, except for
                        // the single space lost at each section boundary.
                        string sectionBody = string.Join(" ", sectionParts);
                        sections.Add(new BookSection()
                        {
                            Body = sectionBody,
                            Id = id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            FilePath = _filePath
                        });

                        id++;
                    }

                    _sections = sections.ToArray();
                }

                return _sections;
            }
        }

        private string GetContent()
        {
            // The async file open runs synchronously, and the stream and reader are both disposed
            // after the full read.
            using (Stream inputStream = AsyncUtilities.RunSync(GetFileStream))
            {
                using (StreamReader reader = new StreamReader(inputStream, this.GetEncoding()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private async Task<Stream> GetFileStream()
        {
            StorageFile file = await StorageFile.GetFileFromPathAsync(_filePath);
            System.IO.Stream streamIn = (await file.OpenReadAsync()).AsStream();

            return streamIn;
        }

        private Encoding GetEncoding()
        {
            // The encoding name comes from the stored book info for this path; a missing record or
            // an empty name falls back to UTF-8.
            BookInfo bookInfo = AsyncUtilities.RunSync(() =>
                ((BookInfoDAO)new BookInfoManager()).Get(_filePath));

            if (bookInfo == null || string.IsNullOrEmpty(bookInfo.Encoding))
            {
                return Encoding.UTF8;
            }

            string encoding = bookInfo.Encoding;
            if (encoding.Equals(Encoding.UTF8.WebName, StringComparison.InvariantCultureIgnoreCase))
            {
                return Encoding.UTF8;
            }

            // Any other name goes to Encoding.GetEncoding, which throws for names the platform
            // does not recognize.
            return Encoding.GetEncoding(encoding);
        }

        public string BookDescription { get { return ""; } }

        public string[] Genres { get { return new string[] { }; } }

        public BodyInnerXmlItem[] BodyInnerXmlItems
        {
            get
            {
                return new[]
				{
					new BodyInnerXmlItem
					{
						// Body holds the file's decoded plain text as one item, keyed by the file
						// path.
						Body = GetContent(),
						Path = _filePath,
					} 
				};
            }
        }

        public NoteItem[] Notes { get { return new NoteItem[] { }; } }

        /// <summary>
        /// Both arguments are ignored, and the result is always an empty array.
        /// </summary>
        public NoteItem[] GetNotes(string sourceFile, string noteId)
        {
            return Notes;
        }
    }
}
