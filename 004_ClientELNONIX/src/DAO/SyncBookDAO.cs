/*
 * Keeps SyncBook records in one XML-backed collection held through the base class. Each change
 * except Clear loads the whole feed, edits it in memory and saves it back. Inserts append without
 * checking Id, so duplicates can be stored; GetList hides them, while Update and Delete touch only
 * the first match.
 */
using Synchronization.DAO;
using Synchronization.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace Client.ELNONIX.DAO
{
    public class SyncBookDAO : DAOBase, ISyncBookDAO
    {
        public SyncBookDAO() : base("sync_books.xml", typeof(SyncBookCollection)) { }

        public async Task Insert(SyncBook book)
        {
            IList feed = await LoadFeed();
            ((SyncBookCollection)feed).Add(book);

            await SaveFeed(feed);
        }

        public virtual async Task<SyncBookCollection> GetList()
        {
            SyncBookCollection list = (await LoadFeed()) as SyncBookCollection;
            Dictionary<Guid, SyncBook> dic = new Dictionary<Guid, SyncBook>();
            // Keeps the first record per Id, so a feed with Ids A, B, A yields A (the first one)
            // and B.
            foreach (SyncBook item in list)
            {
                if (!dic.ContainsKey(item.Id))
                {
                    dic.Add(item.Id, item);
                }
            }
            SyncBookCollection r = new SyncBookCollection();
            r.AddRange(dic.Values);
            return r;

        }

        public virtual async Task InsertList(List<SyncBook> list)
        {
            IList feed = await LoadFeed();
            ((SyncBookCollection)feed).AddRange(list);

            await SaveFeed(feed);
        }

        public async Task Update(SyncBook book)
        {
            IList feed = await LoadFeed();
            int pos = 0;
            // Only the first record with a matching Id is replaced; if none matches, the feed is
            // saved unchanged.
            foreach (SyncBook item in feed)
            {
                if (item.Id == book.Id)
                {
                    feed[pos] = book; break;
                }
                pos++;
            }

            // An empty feed cannot hold a match, so the save is skipped.
            if (feed.Count > 0)
            {
                await SaveFeed((SyncBookCollection)feed);
            }
        }

        public async Task<bool> Delete(Guid syncBookId)
        {
            SyncBookCollection list = (SyncBookCollection)(await LoadFeed());
            List<SyncBook> results = list.Where(item => item.Id == syncBookId).ToList();

            // Only the first match is removed, so any later duplicate stays and still shows in
            // GetList.
            if (results.Any())
            {
                //在原列表中删除掉这些节点
                bool result = list.Remove(results.First());
                //保存结果
                await SaveFeed(list);

                return result;
            }
            return false;
        }

        public async Task Clear()
        {
            // Overwrites the stored feed with an empty collection without loading it first.
            await SaveFeed(new SyncBookCollection());
        }
    }
}
