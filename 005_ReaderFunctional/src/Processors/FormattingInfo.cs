/*
 * Holds settable values for hyphens at page start and end, page lines, page start and content
 * indexes, and leftover hyphen items with a flag; it has no behavior of its own.
 */
using Client.ELNONIX.Objects;
using Reader.Shared.Objects;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Documents;

namespace Reader.Functional.Processors
{
    public class FormattingInfo
    {
        public Inline PageEndHyphen { get; set; }

        public Inline PageStartHyphen { get; set; }

        public List<FrameworkElementXaml> PageLines { get; set; }

        public int PageStartIndex { get; set; }

        public int ContentIndex { get; set; }

        public ContentItem RemainingHyphenForNextPage { get; set; }

        public ContentItem RemainingHyphen { get; set; }

        public bool ThereWasARemainingHyphen { get; set; }
    }
}
