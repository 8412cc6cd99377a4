using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nornelin.Stores.Cloud
{
    public class NornelinAssistant
    {
        /// <summary>
        /// The array passed in is changed in place and returned. Items without a local book whose
        /// UID matches keep their source values.
        /// </summary>
        public async Task<Reader.Shared.Objects.IStoreItem[]> MergeWithLocalItem(Reader.Shared.Objects.IStoreItem[] sourceItems)
        {
            BookInfoCollection localBooks = await new BookInfoManager().GetList();
            foreach (var sourceItem in sourceItems)
            {
                IEnumerable<BookInfo> books = from item in localBooks
                                              where item.UID.Equals(sourceItem.UID)
                                              select item;
                if (books.Any()) 
                {
                    // When several local books share a UID, only the first one in list order is
                    // used.
                    var book = books.First();
                    sourceItem.IconPath = book.TitleImagePath;
                    sourceItem.BookUrl = book.FilePath;
                    sourceItem.Description = book.Description;
                    sourceItem.Name = book.Title;
                    sourceItem.Author = book.Author;
                }
            }

            return sourceItems;
        }
    }
}
