/*
 * Keeps a stored list of imported item ids on top of DAOBase; each operation loads the whole list
 * and, when it changes, saves it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Client.ELNONIX.DAO
{
    public class ImportedItemsDao : DAOBase
    {
        public ImportedItemsDao() : base("ImportedItems.bd", typeof(List<string>))
        {

        }


        public async Task Add(string id)
        {
            var list = await LoadFeed();

            IList idList = list;

            // Duplicates are not checked, so the same id can be stored twice.
            idList.Add(id);

            await SaveFeed(idList);

        }

        public async Task<List<string>> GetList()
        {
            var list = (await LoadFeed());

            // Cast throws if any stored element is not a string.
            return list.Cast<string>().ToList();

        }

        public async Task Remove(string uid)
        {
            //Remove ids from list
           var list= (await LoadFeed()).Cast<string>().ToList();


           // Only the first equal id is removed, and nothing is saved when none matches.
           List<string> itemsToRemove = list.Where(item => (item == uid)).ToList();

           if (itemsToRemove.Any())
            {
               list.Remove(itemsToRemove.First());
                await SaveFeed(list);
            }


        }

        public async Task Clear()
        {
            await SaveFeed(new List<string>());
        }


    }//EOC
} //EOF
