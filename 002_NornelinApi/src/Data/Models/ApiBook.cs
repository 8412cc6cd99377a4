/*
 * Server's full record of a book: metadata, URLs, timestamps, sync and deletion flags and a Guid
 * version, optionally with its position, bookmarks and categories.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public class ApiBook
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public string ThumbnailUrl { get; set; }

        public string DownloadUrl { get; set; }

        public DateTimeOffset CreatedUtc { get; set; }

        public DateTimeOffset ModifiedUtc { get; set; }

        public DateTimeOffset? LocalModifiedUtc { get; set; }

        public DateTimeOffset? OpenedUtc { get; set; }

        public bool SynchronizationEnabled { get; set; }

        public bool IsDeleted { get; set; }

        public Guid Version { get; set; }

        public bool? IsModified { get; set; }

        /// <summary>
        /// Position and Bookmarks may be absent; the request types carry IncludePosition and
        /// IncludeBookmarks flags for them.
        /// </summary>
        public ApiPosition Position { get; set; }

        public List<ApiBookmark> Bookmarks { get; set; }

        public List<ApiCategoryDescriptor> Categories { get; set; }
    }
}
