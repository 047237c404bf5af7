// SQLite dialect whose table creation leaves tables that already exist untouched (DataStore).
using NHibernate.Dialect;

namespace Torritix.DordeTor.Client.DataStore
{
    public class SQLiteCreateIfMissingDialect : SQLiteDialect
    {
        public override string CreateTableString => "create table if not exists";
    }
}
