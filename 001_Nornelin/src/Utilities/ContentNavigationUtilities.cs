using System;

namespace Nornelin.Utilities
{
    /// <summary>
    /// Turns a position in a book, the index of a word among its items, into a page number or a
    /// percentage and back. A page is a fixed number of words, so page numbers do not move with the
    /// font or the window size.
    /// </summary>
    public static class ContentNavigationUtilities
    {
        private const int WordsPerPage = 250;

        /// <summary>
        /// Pages count from 1; an index past the end counts as the last item.
        /// </summary>
        public static int PageStartIndexToPage(int pageStartIndex, int itemsCount)
        {
            int index = Math.Max(0, Math.Min(pageStartIndex, itemsCount - 1));
            return index / WordsPerPage + 1;
        }

        /// <summary>
        /// 0 to 100; a book with no items counts as unread.
        /// </summary>
        public static double PageStartIndexToPercent(int pageStartIndex, int itemsCount)
        {
            if (itemsCount <= 0)
                return 0;
            return Math.Min(100.0, Math.Max(0, pageStartIndex) * 100.0 / itemsCount);
        }

        /// <summary>
        /// The index of the first item of a page counted from 1.
        /// </summary>
        public static int PageToIndex(int page)
        {
            return Math.Max(0, page - 1) * WordsPerPage;
        }

        public static int PercentToPageStartIndex(double percent, int itemsCount)
        {
            return (int)(itemsCount * Math.Max(0, Math.Min(100, percent)) / 100);
        }
    }
}
