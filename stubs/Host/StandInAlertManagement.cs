// Stand-in for the host's alert management agent: files cases in the data store, where a later call sees them.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInAlertManagement : IAlertManagement
    {
        /// <summary>Files an open case under a new id and keeps it in the data store.</summary>
        public Task<List<CaseDetails>> CreateCaseAsync(bool isCruOnsite)
        {
            var cases = ((StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore))).Cases;
            lock (cases)
            {
                int number = cases.Count + 1;
                while (cases.Exists(c => c.CaseId == "SR-" + number))
                {
                    number++;
                }
                string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                var created = new CaseDetails { CaseId = "SR-" + number, Status = "Open", CreatedOn = now, LastUpdatedOn = now, Time = DateTime.Now };
                cases.Add(created);
                return Task.FromResult(new List<CaseDetails> { created });
            }
        }

        /// <summary>No support request number: nothing was filed.</summary>
        public Task<string> ManualCaseCreationAsync(string category, string description) => Task.FromResult<string>(null);

        /// <summary>No case status came back from a back end, so nothing was updated.</summary>
        public Task<bool> UpdateCaseStatusAsync(bool isForced) => Task.FromResult(false);
    }
}
