/*
 * Drives the software scans, the PUP fixes and the optimization configs over the shared WebSocket.
 * Checks the replies together with the state left in StandInCentralDataStore. Most tests clear the
 * queue, send one UI message, then read its ACK, progress and final answers in the order they are
 * sent, since Receive drops whatever it passes over. Tests that add records, register another
 * agent or mark the system busy undo that in finally blocks, because the same store and plug-in
 * serve every test in the Plugin collection. Scans are also followed to their UIHomePage redirect.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// The software scans: the UI starts each one, the SRE stand-in answers through its progress event, the scan's
    /// Api handler passes the answer on to the UI, and the UI is sent home when the scan ends.
    /// </summary>
    [Collection("Plugin")]
    public class SoftwareTests
    {
        private readonly PluginFixture _plugin;

        /// <summary>
        /// Looked up once, when the class is first used, so HostAgents must already hold the data
        /// store by then.
        /// </summary>
        private static readonly StandInCentralDataStore Store = (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        public SoftwareTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// ACK replies are told apart from answers by the MessageType in their MetaData.
        /// </summary>
        private static bool IsAck(JsonElement m) => m.GetProperty("MetaData").GetProperty("MessageType").GetString() == "ACK";

        /// <summary>
        /// Throws InvalidOperationException when Receive timed out and returned null, which fails
        /// the test at that point.
        /// </summary>
        private static JsonElement Header(JsonElement? m) => m.Value.GetProperty("MessageHeader");

        /// <summary>
        /// A progress answer is any non-ACK message with Status true under the given IDs.
        /// </summary>
        private JsonElement? Progress(string messageId, string command) =>
            _plugin.Receive(messageId, command, m => !IsAck(m) && Header(m).GetProperty("Status").GetBoolean());

        /// <summary>
        /// An error is any message with Status false under the given IDs.
        /// </summary>
        private JsonElement? Error(string messageId, string command) =>
            _plugin.Receive(messageId, command, m => !Header(m).GetProperty("Status").GetBoolean());

        private static IMessageTracker Tracker => UIPlugin.DependencyContainer.GetService<IMessageTracker>();

        /// <summary>
        /// Each row gives the message the UI sends and the ID and command its answers come under:
        /// DIY3 to DIY5 answer as DIY1, and Internet/FixConnection answers as
        /// DIY20/TroubleshootNetwork.
        /// </summary>
        [Theory]
        [InlineData("CleanFiles", "Start", "CleanFiles", "Scan")]
        [InlineData("OptimizeNetwork", "Start", "OptimizeNetwork", "Scan")]
        [InlineData("TunePerformance", "Start", "TunePerformance", "Scan")]
        [InlineData("Security", "Start", "Security", "Scan")]
        [InlineData("DIY1", "UITroubleshoot", "DIY1", "Scan")]
        [InlineData("DIY1", "Wired", "DIY1", "Scan")]
        [InlineData("DIY1", "Wireless", "DIY1", "Scan")]
        [InlineData("DIY1", "UIRecheck", "DIY1", "Scan")]
        [InlineData("DIY3", "UITroubleshoot", "DIY1", "Scan")]
        [InlineData("DIY4", "UITroubleshoot", "DIY1", "Scan")]
        [InlineData("DIY5", "UITroubleshoot", "DIY1", "Scan")]
        [InlineData("DIY6", "UITroubleshoot", "DIY6", "Scan")]
        [InlineData("DIY13", "UITroubleshoot", "DIY13", "Scan")]
        [InlineData("DIY15", "UITroubleshoot", "DIY15", "Scan")]
        [InlineData("DIY20", "TroubleshootNetwork", "DIY20", "TroubleshootNetwork")]
        [InlineData("Internet", "FixConnection", "DIY20", "TroubleshootNetwork")]
        public void ScanRunsThroughTheSreAgentAndEndsOnTheHomePage(string messageId, string command, string replyId, string replyCommand)
        {
            _plugin.Clear();
            _plugin.Send(messageId, command, new Dictionary<string, object> { { "Type", "Scan" } });
            // The ACK comes under the sent ID and command, not under the reply ones.
            Assert.NotNull(_plugin.Receive(messageId, command, IsAck));
            // Half-way, then the final answer, each under the screen the UI shows for this scan.
            Assert.NotNull(Progress(replyId, replyCommand));
            Assert.NotNull(Progress(replyId, replyCommand));
            Assert.NotNull(_plugin.Receive("UIHomePage", "Redirect"));
            // The scan's state is gone: the system is free for the next job.
            Assert.DoesNotContain(Store.GetCurrentAppStateAsync().Result, s => s.OperationType == EOperationType.SoftwareDiagnostics);
        }

        [Fact]
        public void ScanProgressCarriesThePercentAndTheScanName()
        {
            _plugin.Clear();
            _plugin.Send("CleanFiles", "Start", new Dictionary<string, object> { { "Type", "Scan" } });
            // The first answer is the half-way one, at TASKPERCENT 50 with the scan named in its
            // message.
            var half = Header(Progress("CleanFiles", "Scan"));
            Assert.Equal(50, half.GetProperty("Progress").GetProperty("TASKPERCENT").GetInt32());
            Assert.Equal("CleanFiles", half.GetProperty("Message").GetProperty("ScanName").GetString());
            // The second answer is the final one, at 100.
            Assert.Equal(100, Header(Progress("CleanFiles", "Scan")).GetProperty("Progress").GetProperty("TASKPERCENT").GetInt32());
            // The scan ends (and frees the system for the tests after) with the redirect.
            _plugin.Receive("UIHomePage", "Redirect");
        }

        [Theory]
        [InlineData("CleanFiles", "Start", "ScanUIStatus", "CURRENTTASK", "SCANERROR")]
        [InlineData("DIY13", "UITroubleshoot", "UITroubleshootComplete", "INFO", "DIY005")]
        [InlineData("DIY20", "TroubleshootNetwork", "TroubleshootNetwork", "INFO", "DIY005")]
        public void ScanWhileAnotherJobHoldsTheSystemAnswersBusy(string messageId, string command, string errorCommand, string key, string value)
        {
            // A busy data-migration state stands for another job holding the system, so the scan
            // started next must be refused.
            var other = new StateInfo { Context = ELaunchContext.User, OperationType = EOperationType.DataMigration, IsServiceBusy = true };
            Store.SaveCurrentAppStateAsync(other).Wait();
            try
            {
                _plugin.Clear();
                _plugin.Send(messageId, command);
                var error = Header(Error(messageId, errorCommand));
                // 1015 is the busy code. The key and value give what the screen shows: SCANERROR
                // for CleanFiles and DIY005 for the DIY screens.
                Assert.Equal(1015, error.GetProperty("ErrorDetails").GetProperty("Code").GetInt32());
                Assert.Equal(value, error.GetProperty("Message").GetProperty(key).GetString());
                if (errorCommand == "ScanUIStatus")
                {
                    // A failed start is sent again for the remediation view.
                    Assert.NotNull(Error(messageId, "FixUIStatus"));
                }
            }
            finally
            {
                // Removed even when an assert fails, so later tests aren't answered busy.
                Store.RemoveCurrentAppStateAsync(EOperationType.DataMigration, EScanSource.DordeTor).Wait();
            }
        }

        [Fact]
        public void ScanWithoutTheSreAgentAnswersAnError()
        {
            var sre = HostAgents.Get(typeof(ISreDiagnostics));
            // Registering null leaves no SRE agent, and the scan then fails with code 1002.
            HostAgents.Register(typeof(ISreDiagnostics), null);
            try
            {
                _plugin.Clear();
                _plugin.Send("TunePerformance", "Start");
                Assert.Equal(1002, Header(Error("TunePerformance", "ScanUIStatus")).GetProperty("ErrorDetails").GetProperty("Code").GetInt32());
            }
            finally
            {
                // Put back first in cleanup, so later tests find the agent.
                HostAgents.Register(typeof(ISreDiagnostics), sre);
                // This path leaves the scan's state behind (the error ends only the InternalError state).
                Store.RemoveCurrentAppStateAsync(EOperationType.SoftwareDiagnostics, EScanSource.UI).Wait();
            }
        }

        [Fact]
        public void FailedSecurityScanShowsAsAVirusScanFailureInTheConfigs()
        {
            // The run-all helper keeps scan error codes between tests; clearing them before and
            // after keeps this check to the Security failure alone.
            var errors = UIPlugin.DependencyContainer.GetService<IRunAllScanHelper>().GetScanErrorCode();
            errors.Clear();
            // The busy state makes the Security scan fail with 1015, which the configs then
            // report.
            var other = new StateInfo { Context = ELaunchContext.User, OperationType = EOperationType.DataMigration, IsServiceBusy = true };
            Store.SaveCurrentAppStateAsync(other).Wait();
            try
            {
                _plugin.Clear();
                _plugin.Send("Security", "Start");
                Assert.NotNull(Error("Security", "ScanUIStatus"));
                _plugin.Send("SystemOptimization", "GetConfigs");
                var configs = Header(_plugin.Receive("SystemOptimization", "GetConfigs", m => !IsAck(m))).GetProperty("Message");
                Assert.Equal("1015", configs.GetProperty("VirusMalware").GetProperty("Failure").GetProperty("Type").GetString());
                // Only the failed scan's area shows a failure; BoostPerformance's stays null.
                Assert.Equal(JsonValueKind.Null, configs.GetProperty("BoostPerformance").GetProperty("Failure").ValueKind);
            }
            finally
            {
                Store.RemoveCurrentAppStateAsync(EOperationType.DataMigration, EScanSource.DordeTor).Wait();
                errors.Clear();
            }
        }

        [Fact]
        public void BoostPerformanceConfigsTakeTheLastNonDiyCleanupAndTheMeanDuration()
        {
            // Noon local time, turned into UTC, stays on 7 March when it is read back as a local
            // date.
            var march7 = new DateTime(2024, 3, 7, 12, 0, 0, DateTimeKind.Local).ToUniversalTime();
            // ModifiedTime counts seconds since the Unix epoch.
            var scan = new CleanFile { Id = 9001, ModifiedTime = (long)(march7 - DateTime.UnixEpoch).TotalSeconds };
            // The DIY cleanup is 30 days (2592000 seconds) newer, yet LastScanDate stays 7 March,
            // so entries with a DIY value are not counted.
            var diy = new CleanFile { Id = 9002, DIY = "DIY13", ModifiedTime = scan.ModifiedTime + 86400 * 30 };
            Store.CleanFiles.AddRange(new[] { scan, diy });
            // The mean of 5 and 8 is 6.5, and the reply carries 6, the fraction dropped.
            Store.EstimatedTimes["CleanFiles"] = 5;
            Store.EstimatedTimes["TunePerformance"] = 8;
            try
            {
                _plugin.Clear();
                _plugin.Send("SystemOptimization", "GetConfigs");
                var boost = Header(_plugin.Receive("SystemOptimization", "GetConfigs", m => !IsAck(m))).GetProperty("Message").GetProperty("BoostPerformance");
                Assert.Equal("03/07/2024", boost.GetProperty("LastScanDate").GetString());
                Assert.Equal(6, boost.GetProperty("AverageScanTime").GetInt64());
            }
            finally
            {
                Store.CleanFiles.Remove(scan);
                Store.CleanFiles.Remove(diy);
                Store.EstimatedTimes.Remove("CleanFiles");
                Store.EstimatedTimes.Remove("TunePerformance");
            }
        }

        [Fact]
        public void GetPupListsTheDetectedGroups()
        {
            // A group added straight to the store shows up among GetPup's FixesAvailable groups.
            Store.PupGroups.Add(new PupGroup { Name = "Toolbars" });
            try
            {
                _plugin.Clear();
                _plugin.Send("Security", "GetPup");
                var groups = Header(_plugin.Receive("Security", "GetPup")).GetProperty("Message").GetProperty("FixesAvailable").GetProperty("Group");
                Assert.Contains(groups.EnumerateArray(), g => g.GetProperty("Name").GetString() == "Toolbars");
            }
            finally
            {
                Store.PupGroups.RemoveAll(g => g.Name == "Toolbars");
            }
        }

        [Fact]
        public void FixPupFixesTheChosenGroupsAndSafelistsTheIgnoredOnes()
        {
            // One anti-virus record and two groups are added; all are removed in the finally
            // block.
            var lastScan = new AntiVirus { Id = 9001 };
            Store.AntiViruses.Add(lastScan);
            Store.PupGroups.AddRange(new[] { new PupGroup { Name = "Toolbars" }, new PupGroup { Name = "Miners" } });
            try
            {
                _plugin.Clear();
                // Group names go as JSON array text: Miners is fixed, and Toolbars is ignored and
                // therefore safelisted.
                _plugin.Send("Security", "FixPup", new Dictionary<string, object> { { "fixParameter", "[\"Miners\"]" }, { "ignoreParameter", "[\"Toolbars\"]" }, { "scanType", "Pup" } });
                Assert.NotNull(_plugin.Receive("Security", "FixPup", IsAck));
                // The fix reports progress under SoftwareScanFixMessage/Pup, with the scan named
                // SecurityFixPupMessage.
                Assert.Equal("SecurityFixPupMessage", Header(Progress("SoftwareScanFixMessage", "Pup")).GetProperty("Message").GetProperty("ScanName").GetString());
                Assert.NotNull(_plugin.Receive("UIHomePage", "Redirect"));
                // PupNames(false) lists the groups still offered for fixing; PupNames(true) lists
                // the safelisted ones.
                Assert.Equal(new[] { "Miners" }, PupNames(false));
                Assert.Equal(new[] { "Toolbars" }, PupNames(true));

                // Fixing a safelisted group takes it off the safelist.
                _plugin.Send("Security", "FixPup", new Dictionary<string, object> { { "fixParameter", "[\"Toolbars\"]" }, { "scanType", "Pup" } });
                Assert.NotNull(_plugin.Receive("UIHomePage", "Redirect"));
                // After this fix, Toolbars is no longer among the safelisted groups.
                Assert.Empty(PupNames(true));
            }
            finally
            {
                Store.AntiViruses.Remove(lastScan);
                Store.PupGroups.RemoveAll(g => g.Name == "Toolbars" || g.Name == "Miners");
                // Safelisted names are cleared through the anti-virus preferences as well.
                Store.RemoveAntiVirusPreferencesAsync(new List<string> { "Toolbars", "Miners" }).Wait();
            }
        }

        [Fact]
        public void FixPupEndsWithNoTimeoutLeft()
        {
            _plugin.Clear();
            // No anti-virus record is added here, yet the fix still ends with the redirect and
            // leaves no PupScanMessageTimerKey time-out registered.
            _plugin.Send("Security", "FixPup", new Dictionary<string, object> { { "fixParameter", "[\"Miners\"]" }, { "scanType", "Pup" } });
            Assert.NotNull(_plugin.Receive("UIHomePage", "Redirect"));
            Assert.False(Tracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.PupScanMessageTimerKey));
        }

        [Theory]
        [InlineData("SoftwareScan")]
        [InlineData("SystemOptimization")]
        public void CancelDuringAScanEndsItAtTheAgent(string cancelId)
        {
            try
            {
                _plugin.Clear();
                _plugin.Send("CleanFiles", "Start", new Dictionary<string, object> { { "Type", "Scan" } });
                Assert.NotNull(Progress("CleanFiles", "Scan"));
                // Sent after the half-way answer, while the scan is running.
                _plugin.Send(cancelId, "CancelScan");
                // The agent ended the scan: its own final answer never comes.
                Assert.Null(_plugin.Receive("CleanFiles", "Scan", m => !IsAck(m), 2500));
            }
            finally
            {
                // The flag is static and shared with later tests, so it is reset whatever the
                // outcome.
                UiPluginHelper.IsRunAllCancelled = false;
            }
        }

        [Fact]
        public void CancelEndsWithNoTimeoutLeft()
        {
            try
            {
                _plugin.Clear();
                _plugin.Send("TunePerformance", "Start", new Dictionary<string, object> { { "Type", "Scan" } });
                Assert.NotNull(Progress("TunePerformance", "Scan"));
                _plugin.Send("SoftwareScan", "CancelScan");
                // The cancel is confirmed under SoftwareScan/CancelComplete before the redirect.
                Assert.NotNull(_plugin.Receive("SoftwareScan", "CancelComplete"));
                Assert.NotNull(_plugin.Receive("UIHomePage", "Redirect"));
                Assert.False(Tracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.CancelScan));
            }
            finally
            {
                UiPluginHelper.IsRunAllCancelled = false;
            }
        }

        /// <summary>
        /// Each DIY screen answers with the summary of the scan behind it, found under its own key.
        /// </summary>
        [Theory]
        [InlineData("DIY13", "SCANNEDFILES")]
        [InlineData("DIY15", "OPTIMIZATIONSAVAILABLE")]
        [InlineData("DIY6", "VIRUSFOUND")]
        public void DiyScanAnswersTheSummaryOfTheScanItRuns(string messageId, string summaryKey)
        {
            _plugin.Clear();
            _plugin.Send(messageId, "UITroubleshoot", new Dictionary<string, object> { { "Type", "Scan" } });
            var summary = Header(Progress(messageId, "Scan")).GetProperty("Message");
            Assert.Equal(JsonValueKind.Object, summary.ValueKind);
            Assert.True(summary.TryGetProperty(summaryKey, out _));
            // Consumes the redirect that ends the scan before the next test starts.
            _plugin.Receive("UIHomePage", "Redirect");
        }

        private string[] PupNames(bool safelisted)
        {
            // bool.ToString sends the flag as the text True or False.
            _plugin.Send("Security", "GetPup", new Dictionary<string, object> { { "GetSafelistedPup", safelisted.ToString() } });
            var groups = Header(_plugin.Receive("Security", "GetPup")).GetProperty("Message").GetProperty("FixesAvailable").GetProperty("Group");
            return groups.EnumerateArray().Select(g => g.GetProperty("Name").GetString()).ToArray();
        }
    }
}
