/*
 * Presents a whole book's content items as one list while holding only one chapter's items in
 * memory. The public indexer and Count block on async helpers. Each indexer read or write first
 * calls MakeSureCorrectItemsLoaded, which finds the chapter whose starting-word range holds the
 * requested index. LoadItems then converts that chapter's section through GetContentItems and
 * replaces the list contents. Chapters, sections, the total count and the last index are each
 * computed once and cached in fields, while loadedFrom and loadedTo record the index span of the
 * current chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Conversion;
using Reader.Functional.Objects;
using Reader.Shared.Utilities;

namespace Reader.Functional.Processors
{
    public class PartialContentItemCollection : List<ContentItem>
    {
        private string filePath;
        private Formats format;
        private IFormatProcessor formatProcessor;

        private List<BookMark> chapters;
        /// <summary>
        /// Both lastIndex and count use -1 to mean "not computed yet".
        /// </summary>
        private int lastIndex = -1;
        private int count = -1;
        private int loadedFrom;
        private int loadedTo;
        private BookSection[] sections;

        public PartialContentItemCollection(IFormatProcessor formatProcessor, Formats format, string filePath)
        {
            this.formatProcessor = formatProcessor;
            this.format = format;
            this.filePath = filePath;
        }

        public int LastContentIndex
        {
            get
            {
                if (lastIndex == -1)
                {
                    // Uses the shadowing Count and indexer, so this loads the final chapter and
                    // reads its last item's Index.
                    lastIndex = this[Count - 1].Index;
                }
                return lastIndex;
            }
        }

        private async Task<List<BookMark>> GetChapters()
        {
            //if this is the first time getting the chapters
            if (chapters == null)
            {
                // When the path has no backslash, LastIndexOf gives -1 and the whole path becomes
                // the file name.
                string fileName = filePath.Substring(filePath.LastIndexOf("\\") + 1);

                chapters = await new BookmarkManager(fileName).GetBookBoundBookmarks(
                    filePath,
                    BookMarkType.Chapter);
            }
            return chapters;
        }

        private async Task LoadItems(int index)
        {
            var items = await GetContentItems(index);
            // An empty conversion leaves the previous chunk and its bounds untouched.
            if (items.Count > 0)
            {
                var parentChapters = await GetChapters();
                // loadedFrom is the chapter's starting word index, not the first converted item's
                // Index.
                loadedFrom = parentChapters[index].StartingWordIndex;
                loadedTo = items[items.Count - 1].Index;

                Clear();
                AddRange(items);
            }
        }

        private async Task MakeSureCorrectItemsLoaded(int from)
        {
            // The base.Count check forces a load on first access, since loadedFrom and loadedTo
            // both start at 0 and would otherwise match index 0.
            if ((from >= loadedFrom && from <= loadedTo && base.Count != 0) == false)
            {
                var chapters = await GetChapters();
                for (int ci = 0; ci < chapters.Count; ci++)
                {
                    // The last chapter is tested first so chapters[ci + 1] is never read past the
                    // end. For example, with chapter starts 0, 120 and 300, from = 150 matches ci
                    // = 1 and from = 500 matches ci = 2.
                    if (ci == chapters.Count - 1 && from >= chapters[ci].StartingWordIndex)
                    {
                        await LoadItems(ci);
                        break;
                    }
                    else if ((from >= chapters[ci].StartingWordIndex && from < chapters[ci + 1].StartingWordIndex) || (from == 0))
                    {
                        await LoadItems(ci);
                        break;
                    }
                }
            }
        }

        public int LoadedFrom
        {
            get { return loadedFrom; }
        }

        public int LoadedTo
        {
            get { return loadedTo; }
        }

        public new ContentItem this[int index]
        {
            get { return AsyncUtilities.RunSync(() => GetByIndexAsync(index)); }
            set
            {
                int arrayIndex = AsyncUtilities.RunSync(() => GetArrayIndexByIndexAsync(index));

                // A write to an index that is still not among the loaded items is silently
                // dropped.
                if (arrayIndex != -1)
                {
                    base[arrayIndex] = value;
                }
            }
        }

        public new int Count
        {
            get
            {
                //if this is the first time getting the count
                if (count == -1)
                {
                    var chapters = AsyncUtilities.RunSync(() => GetChapters());
                    var endingChapterItems = AsyncUtilities.RunSync(() => GetContentItems(chapters.Count - 1));
                    // The total is the last item's Index plus one, so a final Index of 999 gives
                    // 1000. Computing it converts the whole final chapter.
                    count = endingChapterItems[endingChapterItems.Count - 1].Index + 1;
                }

                return count;
            }
        }

        private async Task<List<ContentItem>> GetContentItems(int chapterIndex)
        {
            // The same chapterIndex selects both a navigation item and a chapter bookmark, so both
            // lists must be in the same order.
            var section = FindSection(chapterIndex);
            var chapters = await GetChapters();

            return new ConversionProcessor2().Convert(
                section.Body,
                format,
                chapters[chapterIndex].StartingWordIndex,
                formatProcessor,
                filePath,
                section.FilePath);
        }

        private BookSection[] Sections
        {
            get
            {
                if (sections == null)
                {
                    sections = formatProcessor.Sections;
                    foreach (var section in sections)
                    {
                        var tmp = section.Body;
                    }
                }
                return sections;
            }
        }

        private BookSection FindSection(int chapterIndex)
        {
            foreach (var section in Sections)
            {
                if (formatProcessor.NavigationItems[chapterIndex].ContentSource.Equals(section.Id))
                {
                    return section;
                }
            }

            // Reached when no section Id equals the chapter's ContentSource.
            throw new Exception("Error while importing book to library. No chapter correspond to the provided navPoint");
        }

        private async Task<int> GetArrayIndexByIndexAsync(int index)
        {
            await MakeSureCorrectItemsLoaded(index);
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].Index.Equals(index))
                {
                    return i;
                }
            }
            return -1;
        }

        private async Task<ContentItem> GetByIndexAsync(int index)
        {
            await MakeSureCorrectItemsLoaded(index);
            // Fast search if the index is within the loaded items
            var returnItem = FastFindItem(index);

            if (returnItem != null)
            {
                return returnItem;
            }

            // Null when the index is still outside the loaded chunk, such as an index past the end
            // of the book.
            return null;
        }

        private ContentItem FastFindItem(int index)
        {
            if (base.Count > 0)
            {
                int firstLoadedIndex = base[0].Index;
                int lastLoadedIndex = base[base.Count - 1].Index;

                if (index >= firstLoadedIndex && index <= lastLoadedIndex)
                {
                    // Assumes the loaded items carry consecutive Index values. With a first loaded
                    // Index of 120, index 150 maps to position 30.
                    int value = index - firstLoadedIndex;
                    return base[value];
                }
            }

            return null;
        }
	}
}
