/*
 * Plain data holder for one hardware issue; the handlers here keep only the first issue per
 * Commodity before sending issue lists to the UI.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{  
    public class HardwareIssue
    {
        public int AlertId { get; set; }
        public string Issue { get; set; }
        public string SolutionTitle { get; set; }
        public string SolutionDescription { get; set; }
        public string Commodity { get; set; }
        public string Type { get; set; }
    }
}
