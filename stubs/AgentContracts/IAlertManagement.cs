// Stand-in for the host's hardware alert and support case agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IAlertManagement
    {
        Task<List<CaseDetails>> CreateCaseAsync(bool isCruOnsite);
        Task<string> ManualCaseCreationAsync(string category, string description);
        Task<bool> UpdateCaseStatusAsync(bool isForced);
    }
}
