// Stand-in for the framework's data store unit of work (DataStore): NHibernate with FluentNHibernate over a SQLite file.
using System.Collections.Concurrent;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using Microsoft.Data.Sqlite;
using NHibernate;
using NHibernate.Cfg;

namespace Torritix.DordeTor.Client.DataStore
{
    public class UnitOfWork<T> : IUnitOfWork<T>
    {
        /// <summary>One session factory per database file, built once: it maps the ClassMaps and creates the missing tables.</summary>
        private static readonly ConcurrentDictionary<string, ISessionFactory> SessionFactories = new ConcurrentDictionary<string, ISessionFactory>();

        private readonly ISession _session;

        private ITransaction _transaction;

        /// <param name="dbFile">The SQLite file; a relative path is taken from the working directory.</param>
        /// <param name="showSql">Whether NHibernate writes the SQL it runs to the console.</param>
        public UnitOfWork(string dbFile, bool showSql)
        {
            _session = SessionFactories.GetOrAdd(Path.GetFullPath(dbFile), path => BuildSessionFactory(path, showSql)).OpenSession();
        }

        /// <summary>
        /// The session is shared by the threads that use this unit of work: each one holds it from its
        /// BeginTransaction to its CommitTransaction or RollbackTransaction.
        /// </summary>
        public void BeginTransaction()
        {
            Monitor.Enter(_session);
            try
            {
                _transaction = _session.BeginTransaction();
            }
            catch
            {
                Monitor.Exit(_session);
                throw;
            }
        }

        public void CommitTransaction()
        {
            try
            {
                _transaction.Commit();
            }
            finally
            {
                Release();
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                if (_transaction != null && _transaction.IsActive)
                {
                    _transaction.Rollback();
                }
            }
            finally
            {
                Release();
            }
        }

        private void Release()
        {
            if (Monitor.IsEntered(_session))
            {
                Monitor.Exit(_session);
            }
        }

        public IRepository<TEntity> Repository<TEntity>() where TEntity : class
        {
            return new Repository<TEntity>(_session);
        }

        /// <summary>
        /// Microsoft.Data.Sqlite gives no schema metadata, which SchemaUpdate needs, so missing tables are created
        /// with "create table if not exists" and the keywords are not read from the database.
        /// </summary>
        private static ISessionFactory BuildSessionFactory(string dbFile, bool showSql)
        {
            string connectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString();
            SQLiteConfiguration database = SQLiteConfiguration.Standard
                .ConnectionString(connectionString)
                .Driver<MicrosoftDataSqliteDriver>()
                .Dialect<SQLiteCreateIfMissingDialect>();
            if (showSql)
            {
                database.ShowSql();
            }
            Configuration configuration = Fluently.Configure()
                .Database(database)
                .Mappings(mappings => mappings.FluentMappings.AddFromAssembly(typeof(T).Assembly))
                .ExposeConfiguration(nhibernateConfiguration => nhibernateConfiguration.SetProperty(NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "none"))
                .BuildConfiguration();
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                foreach (string statement in configuration.GenerateSchemaCreationScript(new SQLiteCreateIfMissingDialect()))
                {
                    using var command = connection.CreateCommand();
                    command.CommandText = statement;
                    command.ExecuteNonQuery();
                }
            }
            return configuration.BuildSessionFactory();
        }
    }
}
