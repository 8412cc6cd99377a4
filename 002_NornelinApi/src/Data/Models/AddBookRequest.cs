/*
 * Request to add a book: the shared book fields plus a local modification time and the book's
 * initial bookmarks and position.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class AddBookRequest : BookRequestBase
    {
        public DateTimeOffset LocalModifiedUtc { get; set; }

        public IReadOnlyCollection<BookmarkEditor> Bookmarks { get; set; }

        public PositionEditor Position { get; set; }
    }
}
