// Stand-in for the host's alert management agent: a manual case is filed here (kept in the data store under a new SR number); no hardware case is created.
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

        /// <summary>No case created (null is the caller's failure answer).</summary>
        public Task<List<CaseDetails>> CreateCaseAsync(bool isCruOnsite) => Task.FromResult<List<CaseDetails>>(null);

        /// <summary>Files an open case of the category and description under a new SR number, kept in the data store, and answers the number.</summary>
        public Task<string> ManualCaseCreationAsync(string category, string description)
        {
            string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var manualCase = new CaseDetails
            {
                CaseId = "SR" + Random.Shared.Next(100000000, 1000000000), Title = category, ErrorDescription = description, Status = "Open",
                CreatedOn = now, LastUpdatedOn = now, ClosedOn = "0"
            };
            _dataStore.Cases.Add(manualCase);
            return Task.FromResult(manualCase.CaseId);
        }

        /// <summary>No case status came back from a back end, so nothing was updated.</summary>
        public Task<bool> UpdateCaseStatusAsync(bool isForced) => Task.FromResult(false);
    }
}
