/*
 * Platform contract that hands DB_Queries a ready SQLite connection.
 */
using SQLite;

namespace Civic.AppDatabase
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
