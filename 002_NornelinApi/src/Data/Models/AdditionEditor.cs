/*
 * Client-side edits to one book's position and bookmarks, each carrying its own local version.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class AdditionEditor
    {
        public Guid BookId { get; set; }

        public PositionEditor Position { get; set; }

        public IReadOnlyCollection<BookmarkEditor> Bookmarks { get; set; }
    }
}
