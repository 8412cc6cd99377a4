/*
 * SQLite row tying a category, by nullable Id and kind, to a book key. Each new instance gets a
 * fresh GUID string as its primary key.
 */
using System;
using SQLite;
using Synchronization.Objects;

namespace Client.ELNONIX.Objects
{
    public class CategorySubset : ICategorySubset
    {
        public CategorySubset()
        {
            this.DbKey = Guid.NewGuid().ToString();
        }
        [PrimaryKey]
        [MaxLength(255)]
        public string DbKey { get; set; }
        [MaxLength(255)]
        public string BookIndex
        {
            get;
            set;
        }
        public Guid? Id
        {
            get;
            set;
        }
        /// <summary>
        /// Integer view of Kind, sharing one value with it; any int casts to CategoryKind without
        /// error.
        /// </summary>
        public Int32 SKind
        {
            get { return (int)Kind; }
            set { Kind = (CategoryKind)value; }
        }
        public CategoryKind Kind
        {
            get;
            set;
        }
    }
}
