/*
 * Gives access to the app's SQLite file through two sqlite-net connections opened on the same
 * path. An async one serves the Task-returning methods and a blocking one serves the synchronous
 * methods, which jobDispatcher uses. Both store DateTime values as ticks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

namespace zero
{
    class SqlDba
    {
        readonly SQLiteAsyncConnection database;
       readonly SQLiteConnection dbsync;
        public SqlDba()
        {

            // The file path comes from the platform's IFileHelper service, so that service must be
            // registered before this is built.
            var path = DependencyService.Get<IFileHelper>().GetLocalFilePath(Constants.DB_NAME);

            database = new SQLiteAsyncConnection(path,true);
            dbsync = new SQLiteConnection(path, true);

        }
        public void CreateTable<T>() where T : new()
        {
            // Blocks until the table exists; an existing table is kept.
            database.CreateTableAsync<T>().Wait();
        }

        public Task<int> InsertAsync<T>(T item)
        {
            return database.InsertAsync(item);
        }
        public Task<int> InsertAllAsync<T>(IEnumerable<T> ListToInsert)
        {
            return database.InsertAllAsync(ListToInsert);
        }
        public Task<List<T>> GetItemsAsync<T>() where T : new()
        {
            return database.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Table and column names are spliced into the SQL text and only cond is a bound parameter.
        /// "bus" filters on Schedule and "mess" on Session, and an empty cond drops the filter.
        /// </summary>
        public Task<List<T>> GetLists<T>(string objname, string name, string listname, string cond) where T : new()
        {

            if (name == "bus")
            {
                if (cond == "")
                {
                    return database.QueryAsync<T>("SELECT DISTINCT " + listname + " FROM " + objname);
                }
                else
                {
                    return database.QueryAsync<T>("SELECT DISTINCT " + listname + " FROM " + objname + " WHERE Schedule=?", cond);
                }

            }
            else if (name == "mess")
            {
                if (cond == "")
                {
                    return database.QueryAsync<T>("SELECT DISTINCT " + listname + " FROM " + objname);
                }
                else
                {
                    return database.QueryAsync<T>("SELECT DISTINCT " + listname + " FROM " + objname + " WHERE Session=?", cond);
                }
            }

            // Any other name returns null rather than a Task.
            return null;
        }

        public Task<int> DeleteTable<T>() where T : new()
        {
            return database.DropTableAsync<T>();
        }

        public Task<int> UpdateItemAsync<T>(T item)
        {
            return database.UpdateAsync(item);
        }

        public Task<int> UpdateItemsAsync<T>(IEnumerable<T> items)
        {
            return database.UpdateAllAsync(items);
        }

        //Sync
        public  List<T> GetItems<T>() where T : new()
        {
            // Loads the whole table into memory.
            return System.Linq.Enumerable.ToList(dbsync.Table<T>());
        }
        public List<T> GetItem<T>(string objname, string name, string cond) where T : new()
        {

            if (name == "cms")
            {
                // Only "cms" is handled; it returns the rows whose ID equals cond, and any other
                // name returns null.
                return dbsync.Query<T>("SELECT * FROM " + objname + " WHERE ID=?", cond);
            }
            else
            {
                return null;
            }


        }
        public int UpdateItem<T>(T item)
        {
            // Matches the row by T's primary key; the return value is the number of rows changed.
            return dbsync.Update(item);
        }

        public int UpdateItems<T>(IEnumerable<T> items)
        {
            return dbsync.UpdateAll(items);
        }

        public int DelteItem<T>(T item)
        {
            return dbsync.Delete(item);
        }

        public int Insert<T>(T item)
        {
            return dbsync.Insert(item);
        }

        public List<T> GetListsQuery<T>(string query) where T : new()
        {
            return dbsync.Query<T>(query);
        }
    }




}
