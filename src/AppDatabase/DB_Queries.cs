/*
 * Stores and reads tbl_Settings rows through a SQLite connection supplied by the ISQLite
 * dependency service. The constructor creates the table first, and reads, inserts and deletes all
 * share one static lock, so calls from any instance run one at a time.
 */
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Civic.AppDatabase
{
    public class DB_Queries
    {
        static readonly object Locker = new object();

        readonly SQLiteConnection Connection;

        public DB_Queries()
        {
            Connection = DependencyService.Get<ISQLite>().GetConnection();
            Connection.CreateTable<tbl_Settings>();
        }


        //Get Value fom DB
        public IEnumerable<tbl_Settings> GetItem()
        {
            lock (Locker)
            {
                return Connection.Query<tbl_Settings>("SELECT * FROM [tbl_Settings]");
            }
        }

        // Save Value to DB
        public int SaveItem(tbl_Settings item)
        {
            lock (Locker)
            {
                // Insert always adds a new row rather than updating one, and returns the count of
                // rows added.
                return Connection.Insert(item);
            }
        }

        public int DeleteTableData()
        {
            lock (Locker)
            {
                return Connection.DeleteAll<tbl_Settings>();
            }
        }

    }
}
