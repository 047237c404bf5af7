// Stand-in for the host's alert management agent: it has no support back end to file a case with, so no case is created.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInAlertManagement : IAlertManagement
    {
        /// <summary>No case created (null is the caller's failure answer).</summary>
        public Task<List<CaseDetails>> CreateCaseAsync(bool isCruOnsite) => Task.FromResult<List<CaseDetails>>(null);

        /// <summary>No support request number: nothing was filed.</summary>
        public Task<string> ManualCaseCreationAsync(string category, string description) => Task.FromResult<string>(null);

        /// <summary>No case status came back from a back end, so nothing was updated.</summary>
        public Task<bool> UpdateCaseStatusAsync(bool isForced) => Task.FromResult(false);
    }
}
