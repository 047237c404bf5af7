// NHibernate driver for the Microsoft.Data.Sqlite provider, whose native SQLite library loads on x86-64 and Arm64.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using NHibernate.Driver;

namespace Torritix.DordeTor.Client.DataStore
{
    public class MicrosoftDataSqliteDriver : DriverBase
    {
        public override bool UseNamedPrefixInSql => true;

        public override bool UseNamedPrefixInParameter => true;

        public override string NamedPrefix => "@";

        public override bool SupportsMultipleOpenReaders => false;

        public override DbConnection CreateConnection()
        {
            return new SqliteConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqliteCommand();
        }
    }
}
