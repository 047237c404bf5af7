// Stand-in for the framework's driver scan/install history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DnDHistory
    {
        public string ScanName { get; set; }
        public string Type { get; set; }
        public string Triggered { get; set; }
        public string FinalResult { get; set; }
        public DateTime Time { get; set; }
        public long RestoreId { get; set; }
        public bool IsValidRestorePoint { get; set; }
        public int UpdatesAvailable { get; set; }
        public List<AvailableDrivers> DriversDetails { get; set; }
    }
}
