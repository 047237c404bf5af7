// Stand-in for the host's warranty agent: answers from the warranty the data store keeps; not entitled and nothing to offer by default.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInWarranty : IWarranty
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInWarranty(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        /// <summary>Entitlements only a test sets; none by default.</summary>
        public WarrantyDetails WarrantyBeforeExpiry { get; set; }
        public DssSubscription ActiveDssSubscription { get; set; }
        public CdmSubcription CdmSubscription { get; set; }
        /// <summary>Upgrade offers only a test enables; none by default.</summary>
        public bool IsProSupportPlusUpgradeEligible { get; set; }
        public bool IsPremiumServiceOffered { get; set; }
        public bool IsPrivacyProtectionOffered { get; set; }
        public bool IsDssOffered { get; set; }

        /// <summary>There is no warranty server to refresh from: the stored warranty is the answer.</summary>
        public Task<WarrantyDetails> GetWarrantyAsync(bool isRefresh = false) => _dataStore.GetWarrantyAsync();

        public Task<List<WarrantyDetails>> GetWarrantyListAsync(bool isRefresh = false) => _dataStore.GetWarrantyListAsync();

        public Task<WarrantyDetails> GetWarrantyDetailsBeforeExpiryAsync() => Task.FromResult(WarrantyBeforeExpiry);

        /// <summary>The latest expiry among the warranties given; DateTime.MinValue (expired) when there are none.</summary>
        public Task<DateTime> GetLongestWarrantyExpiryDateAsync(WarrantyDetails warranty, List<WarrantyDetails> warrantyList)
        {
            var all = (warrantyList ?? new List<WarrantyDetails>()).Append(warranty).Where(w => w != null);
            return Task.FromResult(all.Select(w => w.ExpiryDate).DefaultIfEmpty(DateTime.MinValue).Max());
        }

        /// <summary>The DSS subscription, while its end date has not passed.</summary>
        public Task<DssSubscription> GetActiveDSSSubscriptionAsync(List<WarrantyDetails> warrantyList = null) =>
            Task.FromResult(ActiveDssSubscription?.EndDate >= DateTime.Now ? ActiveDssSubscription : null);

        public Task<CdmSubcription> GetCDMSubscriptionDetailsAsync() => Task.FromResult(CdmSubscription);

        public Task<bool> CheckProSupportPlusUpgradeEligibleAsync(string model, WarrantyDetails warranty) => Task.FromResult(IsProSupportPlusUpgradeEligible && warranty != null);

        public Task<bool> TorritixPremiumServiceVisibilityAsync(string model, WarrantyDetails warranty) => Task.FromResult(IsPremiumServiceOffered);

        public Task<bool> TorritixPrivacyProtectionVisibilityAsync(IPolicyManager policyManager, List<WarrantyDetails> warrantyList) => Task.FromResult(IsPrivacyProtectionOffered);

        public Task<bool> DSSVisibilityAsync(IPolicyManager policyManager, string systemEndOfLife, WarrantyDetails warranty, List<WarrantyDetails> warrantyList) =>
            Task.FromResult(IsDssOffered);
    }
}
