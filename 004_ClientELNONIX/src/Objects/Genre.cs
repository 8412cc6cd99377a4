/*
 * Genre name stored under a GUID string primary key. The constructor calls GenerateDbKey, which
 * can be called again to assign a new key.
 */
using System;
using SQLite;

namespace Client.ELNONIX.Objects
{
    public class Genre
    {
        [PrimaryKey]
        [MaxLength(255)]
        public string DbKey { get; set; }
        //Caption
        [MaxLength( 500 )]
        public string Name { get; set; }
        public Genre()
        {
            GenerateDbKey();
        }
        public void GenerateDbKey()
        {
            this.DbKey = Guid.NewGuid().ToString();
        }
    }
}
