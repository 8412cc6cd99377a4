/*
 * Stores sync log records through DAOBase, giving it the file name "SyncLog.xml" and the
 * collection type SyncLogCollection. Each Add reads the whole stored list, appends one record and
 * saves the whole list back.
 */
namespace Client.ELNONIX.DAO {
  using System.Collections;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Objects;

  using Synchronization.DAO;
  using Synchronization.Objects;

  //*******************************************************************
  public class SyncLogDAO : DAOBase, ISyncLogDAO {
    #region ctors

    //-----------------------------------------------------------------
    public SyncLogDAO()
      : base("SyncLog.xml", typeof(SyncLogCollection)) {

    }

    #endregion

    #region Implementation of ISyncLogDAO

    //-----------------------------------------------------------------
    public async Task Add(SyncLog record) {
      SyncLogCollection feed = await GetList();
      feed.Add(record);

      await SaveFeed(feed);
    }

    //-----------------------------------------------------------------
    public virtual async Task<SyncLogCollection> GetList() {
      IList returnedList = await LoadFeed();
      // The "as" cast gives null rather than throwing when the loaded list is not a
      // SyncLogCollection.
      return returnedList as SyncLogCollection;
    }

    //-----------------------------------------------------------------
    public virtual async Task ReplaceList(SyncLogCollection list) {
      // Passes the caller's whole list straight to SaveFeed, the same save step that Add ends
      // with.
      await SaveFeed(list);
    }

    #endregion
  }
}
