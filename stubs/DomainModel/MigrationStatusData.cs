// Stand-in for the framework's migration progress payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationStatusData : IResponseData
    {
        public string MigrationId { get; set; }
        public int SettingMigrationProgress { get; set; }
        public int CommonFileProgress { get; set; }
    }
}
