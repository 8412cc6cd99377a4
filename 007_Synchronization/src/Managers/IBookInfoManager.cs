/*
 * Declares async access to local book records: lookup by file name or UID, listing, update and
 * deletion. SyncManager calls Update to save a book's sync flag.
 */
using Synchronization.Objects;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Synchronization.Managers
{
    public interface IBookInfoManager
    {
        Task<IBookInfo> Get(string fileName);
        Task<IBookInfo> GetByUID(string uid);
        Task<IList<IBookInfo>> GetListS();
        Task Update(IBookInfo book);
        Task DeleteBook(IBookInfo book);
    }
}
