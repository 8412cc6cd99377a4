/*
 * SQLite row keyed by a fresh GUID string, holding an Id, an integer State and a ValidThrough
 * value kept as text rather than a date.
 */
using System;
using SQLite;

namespace Client.ELNONIX.Objects
{
   public class InAppState
   {
       public InAppState()
       {
           this.DbKey = Guid.NewGuid().ToString();
       }
       [MaxLength(255)]
       [PrimaryKey]
       public string DbKey { get; set; }
       [MaxLength(255)]
        public string Id { get; set; }
       [MaxLength(255)]
        public int State { get; set; }  
       [MaxLength(255)]
        public string  ValidThrough { get; set; }
   }
}
