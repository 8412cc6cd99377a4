/*
 * Copies book data between cloud records and local objects. SetDownloadData turns an account's
 * book record into a BookInfo and bookmark array stored on the cover. MergeWithLocalItem loads the
 * local book list once, then overwrites display details on each store item whose UID matches a
 * local book.
 */
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Nornelin.Api.Data.Models;
using Nornelin.DataModel.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nornelin.Stores.Cloud
{
    public class NornelinAssistant
    {
        /// <summary>
        /// The account's data for a book it downloads, which the import restores: the position,
        /// the time last opened, the categories and the bookmarks.
        /// </summary>
        public void SetDownloadData(BookCover cover, ApiBook book)
        {
            cover.NornelinDownloadData = new BookInfo
            {
                CurrentPageStartsAt = book.Position != null && !book.Position.IsDeleted ? (int)book.Position.Value : 0,
                LastOpened = book.OpenedUtc.HasValue ? book.OpenedUtc.Value.LocalDateTime : DateTime.MinValue,
                Categories = (book.Categories ?? new List<ApiCategoryDescriptor>()).Select(category => new CategorySubset { Id = category.Id, SKind = (int)category.Type }).ToArray()
            };
            // Deleted bookmarks are left out, so the array can be shorter than book.Bookmarks; a
            // null list gives an empty array.
            cover.NornelinDownloadedBookmarks = (book.Bookmarks ?? new List<ApiBookmark>()).Where(bookmark => !bookmark.IsDeleted).Select(bookmark => new BookMark
            {
                Id = bookmark.Id,
                AnchorIndex = (int)bookmark.Position,
                BookmarkType = bookmark.Type,
                Color = bookmark.Color,
                Content = bookmark.Content,
                Note = bookmark.Note,
                Version = bookmark.Version,
                LocalModified = bookmark.ModifiedUtc.LocalDateTime
            }).ToArray();
        }

        /// <summary>
        /// Returns the same array it was given, with matched items changed in place; items with no
        /// local book keep their store values.
        /// </summary>
        public async Task<Reader.Shared.Objects.IStoreItem[]> MergeWithLocalItem(Reader.Shared.Objects.IStoreItem[] sourceItems)
        {
            // The local list is read once before the loop rather than once per item.
            BookInfoCollection localBooks = await new BookInfoManager().GetList();
            foreach (var sourceItem in sourceItems)
            {
                IEnumerable<BookInfo> books = from item in localBooks
                                              where item.UID.Equals(sourceItem.UID)
                                              select item;
                if (books.Any()) 
                {
                    // If several local books share a UID, only the first supplies the values.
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
