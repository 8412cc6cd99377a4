/*
 * Adds a page number, percent text and a link to the source bookmark; GetBase returns a shallow
 * memberwise copy.
 */
using Client.ELNONIX.Objects;

namespace Nornelin.Bookmarks
{
    public class BookMarkEx : BookMark
    {
        public int PageNumber { get; set; }

        public string Percent { get; set; }

        public BookMark OriginalItem { get; set; }

        public BookMark GetBase()
        {
            return (BookMark) this.MemberwiseClone();
        }
    }
}
