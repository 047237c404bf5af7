// Stand-in for the framework's data store repository contract (DataStore).
namespace Torritix.DordeTor.Client.DataStore
{
    public interface IRepository<TEntity> where TEntity : class
    {
        /// <summary>All stored entities of the type.</summary>
        IList<TEntity> Read();

        void Create(TEntity entity);

        /// <summary>Deletes the entity; null deletes every stored entity of the type.</summary>
        void Delete(TEntity entity);
    }
}
