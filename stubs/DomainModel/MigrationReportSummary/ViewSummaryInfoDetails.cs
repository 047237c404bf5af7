// Stand-in for the framework's migration summary/feedback file model (DomainModel.MigrationReportSummary).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torritix.DordeTor.Client.DomainModel.MigrationReportSummary
{
    public class ViewSummaryInfoDetails
    {
        public string Rating { get; set; }
        public string Feedback { get; set; }

        /// <summary>The summary file's other fields, kept so that rewriting the file with the feedback does not drop them.</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement> OtherFields { get; set; }
    }
}
