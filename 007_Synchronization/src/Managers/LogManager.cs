using System;
using System.Linq;
using System.Threading.Tasks;
using Synchronization.DAO;
using Synchronization.Objects;

namespace Synchronization.Managers
{
    /// <summary>
    /// Class that is wrapper around log dao.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// Used to get and save logs.
        /// </summary>
        private readonly ISyncLogDAO _logDao;

        /// <summary>
        /// Constructor that sets log dao.
        /// </summary>
        /// <param name="logDao">Log dao.</param>
        public LogManager(ISyncLogDAO logDao)
        {
            _logDao = logDao;
        }

        /// <summary>
        /// Appends new log to file.
        /// </summary>
        /// <param name="newData">New log.</param>
        public async Task AppendLog(SyncLog newData)
        {
            // Gets existing logs, cleans old ones and adds new one.
            var list = await _logDao.GetList();
            // TimeSpan.Days truncates to whole days, so an entry 2 days and 23 hours old gives 2
            // and is kept. Entries with future timestamps give negative values and are also kept.
            var cleanList = list.Where(item => DateTime.Now.Subtract(item.SynchronizationAttemptedAt).Days <= 2);
            var logs = new SyncLogCollection();
            logs.AddRange(cleanList);
            // The new entry is added after filtering, so it is never dropped by this pass.
            logs.Add(newData);
            // Saves logs.
            await _logDao.ReplaceList(logs);
        }
    }
}
