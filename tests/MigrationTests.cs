using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Xunit;

namespace UICore.Tests
{
    [Collection("Plugin")]
    public class MigrationTests
    {
        private readonly PluginFixture _plugin;

        public MigrationTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        private void Probe(string id, string cmd, object msg)
        {
            _plugin.Clear();
            _plugin.Send(id, cmd, msg);
            var q = (BlockingCollection<JsonElement>)typeof(PluginFixture).GetField("_received", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_plugin);
            var lines = new List<string> { $"=== {id}/{cmd}" };
            while (q.TryTake(out var m, 2000)) lines.Add(m.ToString());
            File.AppendAllLines("/tmp/mig/probe.txt", lines);
        }

        [Fact]
        public void ProbeAll()
        {
            File.Delete("/tmp/mig/probe.txt");
            Probe("LaunchCDMUI", "Start", null);
            Probe("CompatibilityUI", "CompatibilityStatusDetails", null);
            Probe("CompatibilityUI", "ContinueCompatibility", new { ErrorCategory = "Locale" });
            Probe("CompatibilityUI", "CancelCompatibility", null);
            Probe("PairingUI", "CDMVerificationCodeRequest", null);
            Probe("PairingUI", "VerificationCodeResponse", new { VerificationCode = "123456" });
            Probe("MigrationInfoUI", "Init", null);
            Probe("MigrationInfoUI", "FolderTreeDetails", new { FolderTreeDetailsMessage = new[] { "/tmp" } });
            Probe("MigrationInfoUI", "GetEstimatedTime", null);
            Probe("MigrationInfoUI", "SetDriveMapping", new { DriveMappings = new object[0] });
            Probe("MigrationInfoUI", "RecalculateSpaceInformation", new { SelectedCommonFiles = new object[0], UnCheckedFolders = new object[0], DriveMappings = new object[0], DestinationDriveSpaceInfo = new { }, IsDestinationDriveSpaceInfoRequest = "true" });
            Probe("MigrationUI", "Start", new { UserSettings = new object[0], CommonFileSelectionInfo = new { }, DriveMappings = new object[0], DestinationDriveSpaceInfo = new { }, IsReportingEnabled = "true" });
            Probe("MigrationUI", "Stop", null);
            Probe("MigrationUI", "Cancel", null);
            Probe("MigrationUI", "ViewSummary", new { migrationId = "m1" });
            Probe("MigrationUI", "ViewDetailReport", new { migrationId = "m1" });
            Probe("MigrationUI", "ExpandDetailReportTree", new Dictionary<string, object> { ["category"] = "Common", ["RootDirectory"] = "/tmp", ["Category"] = "Common" });
            Probe("MigrationUI", "ViewDashboard", new { migrationId = "m1" });
            Probe("Migration", "FeedbackSubmit", new { StarRating = "4", Description = "ok" });
            Probe("MigrationEntitlementUI", "RemindMeLater", null);
            Probe("MigrationEntitlementUI", "EraseRemindMeLater", null);
            Probe("MigrationEventUI", "ContinueEventStatus", null);
            Probe("PreCheckExtendedUI", "CloseApplications", new { required = new[] { "dotnet" }, userSettings = new object[0] });
            Probe("PreCheckExtendedUI", "InstallApllications", new { userSettings = new object[0] });
        }
    }
}
