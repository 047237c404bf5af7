// Stand-in for the framework's data store unit of work contract (DataStore).
namespace Torritix.DordeTor.Client.DataStore
{
    /// <summary>One database session over the mapped entities of T's assembly.</summary>
    public interface IUnitOfWork<T>
    {
        void BeginTransaction();

        /// <summary>Writes the changes of the transaction, including changes to entities read in it.</summary>
        void CommitTransaction();

        /// <summary>Undoes the open transaction; does nothing when none is open.</summary>
        void RollbackTransaction();

        IRepository<TEntity> Repository<TEntity>() where TEntity : class;
    }
}
