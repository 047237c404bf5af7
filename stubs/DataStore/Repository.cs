// Stand-in for the framework's data store repository (DataStore): entity access through an NHibernate session.
using NHibernate;
using NHibernate.Linq;

namespace Torritix.DordeTor.Client.DataStore
{
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private readonly ISession _session;

        public Repository(ISession session)
        {
            _session = session;
        }

        public IList<TEntity> Read()
        {
            return _session.Query<TEntity>().ToList();
        }

        public void Create(TEntity entity)
        {
            _session.Save(entity);
        }

        public void Delete(TEntity entity)
        {
            if (entity == null)
            {
                _session.Query<TEntity>().Delete();
            }
            else
            {
                _session.Delete(entity);
            }
        }
    }
}
