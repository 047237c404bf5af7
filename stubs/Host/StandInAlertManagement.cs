// Stand-in for the host's alert management agent: files cases (hardware and manual) in the data store, where a later call sees them.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInAlertManagement : IAlertManagement
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInAlertManagement(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        /// <summary>Files an open case under a new id and keeps it in the data store.</summary>
        public Task<List<CaseDetails>> CreateCaseAsync(bool isCruOnsite)
        {
            var cases = _dataStore.Cases;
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

        /// <summary>Files an open case of the category and description under a new SR number, kept in the data store, and answers the number.</summary>
        public Task<string> ManualCaseCreationAsync(string category, string description)
        {
            string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var manualCase = new CaseDetails
            {
                CaseId = "SR" + Random.Shared.Next(100000000, 1000000000), Title = category, ErrorDescription = description, Status = "Open",
                CreatedOn = now, LastUpdatedOn = now, ClosedOn = "0"
            };
            lock (_dataStore.Cases)
            {
                _dataStore.Cases.Add(manualCase);
            }
            return Task.FromResult(manualCase.CaseId);
        }

        /// <summary>No case status came back from a back end, so nothing was updated.</summary>
        public Task<bool> UpdateCaseStatusAsync(bool isForced) => Task.FromResult(false);
    }
}
