/*
 * Serializable record of a cached page's start and content indexes, two hyphen content items with
 * a flag, and a width and height.
 */
using System.Xml.Serialization;

namespace Client.ELNONIX.Objects
{
    [XmlIncludeAttribute( typeof(ContentItem))]
    public class CachedPageInfo
    {


        private int _pageStartIndex;

        #region sirialized properties
        public int PageStartIndex
        {
            // A stored -1 reads back as 0. Any other value, including other negatives, passes
            // through unchanged.
            get { return _pageStartIndex == -1 ? 0 : _pageStartIndex; }
            set { _pageStartIndex = value; }
        }

        public int ContentIndex { get; set; }

        public ContentItem RemainingHyphenForNextPage { get; set; }

        public ContentItem RemainingHyphen { get; set; }

        public bool ThereWasARemainingHyphen { get; set; }
        #endregion
      
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
