/*
 * Event data pairing a start index with search results keyed by integer.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Search
{
    public class SeekArgs: EventArgs
    {
        public int StartIndex { get; set; }
        public Dictionary<int, SearchResult> SearchResults { get; set; }
    }
}
