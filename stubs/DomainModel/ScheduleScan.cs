// Stand-in for the framework's scheduled scan setting (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ScheduleScan
    {
        public string ScanName { get; set; }
        public bool IsAutoScanEnabled { get; set; }
        public string FrequencyType { get; set; }
        public int FrequencyPeriod { get; set; }
        public int FrequencyTime { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        /// <summary>DateTime ticks of the last change.</summary>
        public long ModifiedTime { get; set; }

        /// <summary>The schedule as text: callers tell a changed schedule from the stored one by it.</summary>
        public override string ToString() => $"{ScanName}:{IsAutoScanEnabled}:{FrequencyType}:{FrequencyPeriod}:{FrequencyTime}";
    }
}
