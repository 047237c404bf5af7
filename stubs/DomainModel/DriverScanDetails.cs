// Stand-in for the framework's scanned driver record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriverScanDetails
    {
        public long RecordID { get; set; }
        public string DriverId { get; set; }
        public string DriverTitle { get; set; }
        public string DriverTorritixVersion { get; set; }
        /// <summary>Size in bytes, as text.</summary>
        public string DriverSize { get; set; }
        public string DriverImportanceLevel { get; set; }
        public string DriverTypeName { get; set; }
        public string CatalogVersion { get; set; }
        public string PluginId { get; set; }
        public string FileName { get; set; }
        public string FileUniqueId { get; set; }
        public bool IsBSodCausing { get; set; }
        public DriverScan DriverScan { get; set; }
    }
}
