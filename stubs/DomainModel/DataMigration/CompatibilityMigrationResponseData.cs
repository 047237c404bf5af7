// Stand-in for the framework's data migration compatibility result (DomainModel.DataMigration).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel.DataMigration
{
    public class CompatibilityMigrationResponseData : IResponseData
    {
        /// <summary>"Locale" or "Profile" when the PCs are not compatible.</summary>
        public string ErrorCategory { get; set; }
        public string ErrorType { get; set; }
        public string DisplayErrorCode { get; set; }
        public string OldPCProfile { get; set; }
        public string NewPCProfile { get; set; }
    }
}
