using System.Collections.Generic;
using System.Threading.Tasks;
using Synchronization.Objects;

namespace Synchronization.DAO
{
    /// <summary>
    /// Local store of books taken from the user's online library.
    /// </summary>
    public interface ISyncBookDAO
    {
        /// <summary>
        /// Return SyncBookCollection containing previously synchronized books
        /// </summary>
        /// <returns>Previously synchronized documents list</returns>
        Task<SyncBookCollection> GetList();

        /// <summary>
        /// Clears user documents list from local storage
        /// </summary>
        /// <returns>Nothing</returns>
        Task Clear();

        /// <summary>
        /// Inserts one document to documents downloaded from user library locally
        /// </summary>
        /// <param name="book">Book to insert</param>
        /// <returns>Nothing</returns>
        Task Insert(SyncBook book);

        /// <summary>
        /// Updates local record about the document downloaded from user library
        /// </summary>
        /// <param name="book">Book to update</param>
        /// <returns>Nothing</returns>
        Task Update(SyncBook book);

        /// <summary>
        /// Adds a list of books to local storage
        /// </summary>
        /// <param name="list">Books to add</param>
        /// <returns>Nothing</returns>
        Task InsertList(List<SyncBook> list);
    }
}
