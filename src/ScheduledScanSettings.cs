/*
 * Holds scheduled-scan options as a plain serializable record with no logic. The values form three
 * groups (driver updates, system optimization and hardware checks), each with an enable flag, an
 * automatic-action flag and Time, Period and Type frequency values.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Represents the scheduled scan settings.
    /// </summary>
    [System.Serializable]
    public class ScheduledScanSettings
    {
        public bool CheckSoftwareUpdates { get; set; }
        /// <summary>
        /// Nothing checks ranges: each int frequency value starts at 0 and each Type string at null
        /// until it is set.
        /// </summary>
        public int DriverFrequencyTime { get; set; }
        public int DriverFrequencyPeriod { get; set; }
        public string DriverFrequencyType { get; set; }
        public bool AutomaticInstallUpdates { get; set; }
        public bool TestSystemPerfomance { get; set; }
        public int SystemOptimizationFrequencyPeriod { get; set; }
        public string SystemOptimizationFrequencyType { get; set; }
        public int SystemOptimizationFrequencyTime { get; set; }
        public bool AutomaticSystemOptimization { get; set; }
        public bool CheckHardwareIssues { get; set; }
        public int HardwareFrequencyPeriod { get; set; }
        public string HardwareFrequencyType { get; set; }
        public int HardwareFrequencyTime { get; set; }
        public bool AutoCaseCreation { get; set; }
    }
}
