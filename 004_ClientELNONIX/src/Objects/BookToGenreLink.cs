/*
 * SQLite row linking a book to a genre by two string keys. Each new instance gets a fresh GUID
 * string as its primary key.
 */
using SQLite;
using System;

namespace Client.ELNONIX.Objects
{
    public class BookToGenreLink
    {
        public BookToGenreLink()
        {
            this.DbKey = Guid.NewGuid().ToString();
        }
        [PrimaryKey]
        [MaxLength(255)]
        public string DbKey { get; set; }
        [MaxLength(255)]
        public string BookIndex { get; set; }
        [MaxLength(255)]
        public string GenreIndex { get; set; }
    }
}
