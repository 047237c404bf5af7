// Stand-in for the host's warranty and entitlement agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IWarranty
    {
        Task<WarrantyDetails> GetWarrantyAsync(bool isRefresh = false);
        Task<List<WarrantyDetails>> GetWarrantyListAsync(bool isRefresh = false);
        Task<WarrantyDetails> GetWarrantyDetailsBeforeExpiryAsync();
        Task<DateTime> GetLongestWarrantyExpiryDateAsync(WarrantyDetails warranty, List<WarrantyDetails> warrantyList);
        Task<DssSubscription> GetActiveDSSSubscriptionAsync(List<WarrantyDetails> warrantyList = null);
        Task<CdmSubcription> GetCDMSubscriptionDetailsAsync();
        Task<bool> CheckProSupportPlusUpgradeEligibleAsync(string model, WarrantyDetails warranty);
        Task<bool> TorritixPremiumServiceVisibilityAsync(string model, WarrantyDetails warranty);
        Task<bool> TorritixPrivacyProtectionVisibilityAsync(IPolicyManager policyManager, List<WarrantyDetails> warrantyList);
        Task<bool> DSSVisibilityAsync(IPolicyManager policyManager, string systemEndOfLife, WarrantyDetails warranty, List<WarrantyDetails> warrantyList);
    }
}
