// Stand-in for the framework's data migration entitlement (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationEntitlementDetails
    {
        public bool ShowDataMigrationFeature { get; set; }
        public bool IsMigrationEnabled { get; set; }
        public bool IsExpired { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool IsMigrationCompleted { get; set; }
        public bool IsMultipleMigrationCompleted { get; set; }
        public string MigrationId { get; set; }
        public bool IsLastMigrationIncomplete { get; set; }
        public bool ShowMigrationBanner { get; set; }
        public bool IsDSSUpgradeEligible { get; set; }
        public bool DSSBanner { get; set; }
    }
}
