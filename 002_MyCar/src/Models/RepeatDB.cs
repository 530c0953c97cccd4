/*
 * Stores RepeatItem rows in a SQLite database at the path given to the constructor, which creates
 * the table and blocks until that finishes. Inserts keep an existing row's LastNotify, the list
 * read returns only active rows, and DeleteAllAsync empties the table by dropping and recreating
 * it.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using System.Linq;

namespace MyCar.Models
{
   public class RepeatDB
    {
        readonly SQLiteAsyncConnection db;

        public RepeatDB(string dbPath)
        {
            db = new SQLiteAsyncConnection(dbPath);
            db.CreateTableAsync<RepeatItem>().Wait();
        }

        public async Task<RepeatItem> GetItemAsync(string id)
        {
            var item = (await db.Table<RepeatItem>().Where(i => i.ID == id).FirstOrDefaultAsync());

            return item;
        }

        public async Task<List<RepeatItem>> GetItemsAsync()
        {
            // Active is compared as the exact string "True", so any other value, including null,
            // is left out.
            var item = (await db.Table<RepeatItem>().Where(x => x.Active == "True").ToListAsync());

            return item;
        }

        public async Task<int> UpdateItemAsync(RepeatItem repeatItem)
        {
            return await db.UpdateAsync(repeatItem);
        }

        public async Task<int> InsertItemAsync(RepeatItem repeatItem)
        {
            // Re-saving an existing ID keeps its stored LastNotify, so replacing the row does not
            // reset it.
            var d = await GetItemAsync(repeatItem.ID);
            if (d != null)
            {
                repeatItem.LastNotify = d.LastNotify;
            }

            return await db.InsertOrReplaceAsync(repeatItem);
        }

        public async Task<int> DeleteItemAsync(RepeatItem repeatItem)
        {
            int q;
            // Any exception from the delete is caught and reported as 1, the same count as one
            // deleted row.
            try { q = await db.DeleteAsync(repeatItem); } catch { q = 1; }
            return q;

        }

        public async Task DeleteAllAsync()
        {
            await db.DropTableAsync<RepeatItem>();
            await db.CreateTableAsync<RepeatItem>();
        }
    }
}
