using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.Objects;

namespace Client.ELNONIX.DAO
{
    public class InAppStateDao : DaoDb
    {
        /// <summary>
        /// Inserts a list of InAppStates.
        /// </summary>
        /// <param name="states">An IEnumerable of InAppStates.</param>
        protected virtual async Task InsertList(IEnumerable<InAppState> states)
        {
            await base.InsertList(states);
        }

        /// <summary>
        /// Inserts an InAppState or updates it, if it already exists in the database.
        /// </summary>
        /// <param name="state">An InAppState object.</param>
        protected virtual async Task InsertOrUpdate(InAppState state)
        {
            IEnumerable<InAppState> states = await GetTable<InAppState>();
            // Matching is by Id, not DbKey; if several rows share an Id, only the first is reused.
            List<InAppState> filteredStates = states.Where(inApp => inApp.Id == state.Id).ToList();
            if (!filteredStates.Any())
            {
                await Insert(state);
            }
            else
            {
                // Copying the stored DbKey makes Update overwrite the existing row instead of
                // adding a second record with the same Id.
                state.DbKey = filteredStates.First().DbKey;
                await Update(state);
            }
        }

        /// <summary>
        /// Gets an InAppState.
        /// </summary>
        /// <param name="id">The id of the InAppState.</param>
        /// <returns>An InAppState.</returns>
        protected virtual async Task<InAppState> Get(string id)
        {
            IEnumerable<InAppState> states = await GetTable<InAppState>();
            List<InAppState> filteredStates = states.Where(item => item.Id == id).ToList();
            // Returns null when no row has the given Id; with duplicates the first match wins.
            return filteredStates.Any() ? filteredStates.First() : null;
        }

        /// <summary>
        /// Clears the table of InAppStates.
        /// </summary>
        public async Task ClearTable()
        {
            IEnumerable<InAppState> states = await GetTable<InAppState>();
            // Materialized with ToList so the whole table is read before any row is deleted; an
            // empty table deletes nothing.
            await DeleteList(states.ToList());
        }
    }
}
