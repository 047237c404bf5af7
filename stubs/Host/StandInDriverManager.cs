// Stand-in for the host's driver manager agent: answers through DriverProgressChangedEvent and serves the stored restore points.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInDriverManager : IDriverManager
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInDriverManager(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> DriverProgressChangedEvent;

        /// <summary>The cancelled job's final message, marked cancelled, back to the caller.</summary>
        public Task CancelAsync(RequestDetails requestDetails, string sessionId)
        {
            var cancelled = new DriverUpdateProgressResponse { PercentageCompleted = 100, IsFinalResponse = true, IsCancelled = true };
            return AgentResponder.Respond(this, () => DriverProgressChangedEvent, requestDetails, null, cancelled);
        }

        /// <summary>The restore points known to the data store, newest first (none on a system without system restore).</summary>
        public Task<List<RestorePointDetails>> GetFilteredRestorePointDetailsAsync()
        {
            lock (_dataStore.RestorePoints)
            {
                return Task.FromResult(_dataStore.RestorePoints.OrderByDescending(r => r.RestorePointInfo?.ModifiedTime).ToList());
            }
        }
    }
}
