/*
 * Tests of the UI plug-in's hardware diagnostics, hardware remediation and driver scan and install
 * requests, sent through PluginFixture. Tests seed the StandInCentralDataStore,
 * StandInPolicyManager and StandInDriverManager from HostAgents, send a request, then wait for
 * progress and result messages in the order the plug-in sends them. A scan keeps the system marked
 * busy after it ends, so scan tests call CloseEarlierScans first, and FinishScan calls it again,
 * to release that state. Predicates such as AtProgress and AtPercentage let Receive skip
 * intermediate messages until the one wanted arrives. Data added for a test is removed in finally
 * blocks so the shared collection keeps a known state.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// Shares the "Plugin" collection with CoreTests, so xUnit runs these tests one after another
    /// on the same fixture and plug-in.
    /// </summary>
    [Collection("Plugin")]
    public class HardwareTests
    {
        private readonly PluginFixture _plugin;

        public HardwareTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        private static StandInCentralDataStore Store => (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        private static StandInPolicyManager Policy => (StandInPolicyManager)HostAgents.Get(typeof(IPolicyManager));

        private static StandInDriverManager Drivers => (StandInDriverManager)HostAgents.Get(typeof(IDriverManager));

        /// <summary>
        /// Takes a nullable reply so that Receive's result can be passed straight in; Value throws
        /// InvalidOperationException when no reply arrived, which fails the test.
        /// </summary>
        private static JsonElement Message(JsonElement? reply) => reply.Value.GetProperty("MessageHeader").GetProperty("Message");

        private static JsonElement Header(JsonElement? reply) => reply.Value.GetProperty("MessageHeader");

        /// <summary>
        /// Releases the busy states the UI's scans left, as the data store does when the app closes: the hardware scan's
        /// (Diagnostics, DordeTor) state from IsSystemStateFree is not removed by any path that ends the scan.
        /// </summary>
        private static void CloseEarlierScans()
        {
            // Called with true for the DordeTor source, as the app-close path does, and waited on
            // so the state is gone before the next request is sent.
            Store.RemoveCurrentStateOnAppCloseAsync(true, EScanSource.DordeTor).Wait();
        }

        /// <summary>
        /// Unlike Ask in CoreTests, this does not assert that a reply arrived; a missing reply only
        /// shows up when Header or Message reads it.
        /// </summary>
        private JsonElement? SendAndReceive(string messageId, string command, object message, string replyId, string replyCommand, Func<JsonElement, bool> condition = null)
        {
            _plugin.Clear();
            _plugin.Send(messageId, command, message);
            return _plugin.Receive(replyId, replyCommand, condition);
        }

        /// <summary>The scan's result, then its closing redirect (so the next scan starts after this one ended).</summary>
        private JsonElement FinishScan(string status = "RunDefaultStatus")
        {
            // Skips progress messages until the one at 100, which carries the scan's result.
            var result = Message(_plugin.Receive("HardwareDiags", status, AtProgress(100)));
            // Waits for the home-page redirect, which marks the scan as over, so the release below
            // cannot run while the scan still holds the system.
            _plugin.Receive("UIHomePage", "Redirect");
            // No ending path releases the busy state the scan took (see CloseEarlierScans): release it for the tests after.
            CloseEarlierScans();
            return result;
        }

        /// <summary>
        /// Matches only messages whose Progress object has an integer Progress equal to the given
        /// value; messages without it are skipped.
        /// </summary>
        private static Func<JsonElement, bool> AtProgress(int progress) =>
            m => Header(m).GetProperty("Progress").TryGetProperty("Progress", out var p) && p.GetInt32() == progress;

        /// <summary>A driver scan status at the given percentage (an agent's event may reach the scan's handler more than once).</summary>
        private static Func<JsonElement, bool> AtPercentage(string percentage) =>
            m => Header(m).GetProperty("Progress").TryGetProperty("PercentageCompleted", out var p) && p.ToString() == percentage;

        /// <summary>The driver server offers only the given drivers, none of them installed yet.</summary>
        private static void SeedDrivers(params (string Id, string Level)[] drivers)
        {
            // The catalog and the installs list are both changed under a lock on
            // Store.DriverScans.
            lock (Store.DriverScans)
            {
                Store.DriverInstalls.Clear();
                Drivers.Catalog.Clear();
                // Each driver is titled "Driver " plus its id, which InstallReports checks, and is
                // given a size of 5242880 bytes, which is 5 × 1024 × 1024.
                Drivers.Catalog.AddRange(drivers.Select(d => new DriverScanDetails { DriverId = d.Id, DriverTitle = "Driver " + d.Id, DriverImportanceLevel = d.Level, DriverSize = "5242880" }));
            }
        }

        // ---- Hardware diagnostics

        [Fact]
        public void EnumerationAnswersWithTheAgentsSystemInformation()
        {
            // Type "force" asks for a fresh enumeration; the answer must carry a ModifiedDate
            // under DiagCategories.
            var reply = SendAndReceive("HardwareDevice", "DoEnumeration", new { Type = "force" }, "HardwareDevice", "EnumerationResult");
            Assert.True(Header(reply).GetProperty("Status").GetBoolean());
            Assert.True(Message(reply).GetProperty("DiagCategories").TryGetProperty("ModifiedDate", out _));

            // A second request enumerates again: the first one's service state ended with it.
            reply = SendAndReceive("HardwareDevice", "DoEnumeration", new { Type = "force" }, "HardwareDevice", "EnumerationResult");
            Assert.True(Header(reply).GetProperty("Status").GetBoolean());
        }

        [Fact]
        public void RunDefaultReportsTheRunningScriptThenThePassedResult()
        {
            CloseEarlierScans();
            // Counts the stored results first, so that Skip(saved).Single() fails unless this scan
            // added exactly one.
            int saved = Store.HardwareDiagResults.Count;
            _plugin.Clear();
            _plugin.Send("HardwareDiags", "RunDefault");
            // At 50 percent the running test is named; the default scan reports "DefaultScan".
            var progress = _plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(50));
            Assert.Equal("DefaultScan", Message(progress).GetProperty("CurrentRunningDeviceTestStr").GetString());

            // The default scan tests this machine's devices, which it has: passed, and no hardware issue.
            var result = FinishScan();
            Assert.Equal("OK", result.GetProperty("HardWareStatus").GetString());
            Assert.Equal("ScanSuccess", Store.HardwareDiagResults.Skip(saved).Single().ScriptResult);
            Assert.Equal(EDiagnosticFlowType.DefaultScan, Store.HardwareDiagResults.Skip(saved).Single().SourceType);
        }

        [Fact]
        public void RunFullScanRunsTheFullScanScript()
        {
            CloseEarlierScans();
            _plugin.Clear();
            _plugin.Send("HardwareDiags", "RunFullScan");
            var progress = _plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(50));
            Assert.Equal("FullScan", Message(progress).GetProperty("CurrentRunningDeviceTestStr").GetString());
            FinishScan();
        }

        [Fact]
        public void RunComponentRunsThePolicysScriptForTheComponentAndAnswersItsResult()
        {
            CloseEarlierScans();
            lock (Policy.HwDiagnosticScripts)
            {
                // The policy maps the component name "Processor" to a script file, and the
                // progress message must name that file.
                Policy.HwDiagnosticScripts["Processor"] = "processor-test.xml";
            }
            _plugin.Clear();
            _plugin.Send("HardwareDiags", "RunComponent", new { Script = "Processor", DeviceID = "cpu0" });
            var progress = _plugin.Receive("HardwareDiags", "RunComponentStatus", AtProgress(50));
            Assert.Equal("processor-test.xml", Message(progress).GetProperty("CurrentRunningDeviceTestStr").GetString());
            var result = FinishScan("RunComponentStatus");
            Assert.Equal("ScanSuccess", result.GetProperty("ComponentScriptResult").GetString());
            Assert.Equal("ScanSuccess", result.GetProperty("HwResultCategory").GetString());
        }

        [Fact]
        public async Task RunComponentFromTtkRunsEachScriptTheToolkitAskedFor()
        {
            CloseEarlierScans();
            // The toolkit request names two scripts, "cpu" and "fan", and RunComponentFromTtk must
            // run both, in that order.
            await _plugin.Plugin.RunHardwareDiagnosticsAsync("cpu,fan", Guid.NewGuid().ToString());
            _plugin.Clear();
            _plugin.Send("HardwareDiags", "RunComponentFromTtk");
            var progress = _plugin.Receive("HardwareDiags", "RunComponentStatus", AtProgress(50));
            var tests = Message(progress).GetProperty("CurrentRunningDeviceTest").GetProperty("Tests");
            Assert.Equal(new[] { "cpu", "fan" }, tests.EnumerateArray().Select(t => t.GetProperty("Name").GetString()));
            FinishScan("RunComponentStatus");
        }

        [Fact]
        public void RunAllRunsTheHardwareTileThenTheDriverTileAndEnds()
        {
            CloseEarlierScans();
            _plugin.Clear();
            // A run-all of two tiles: the PCIDevice tile runs the hardware scan first, and
            // DriverPack follows.
            _plugin.Send("SystemOptimization", "ExecuteScan", new { Component = new[] { "PCIDevice", "DriverPack" }, ParentPID = 1, ParentWindowHandle = 0 });
            Assert.NotNull(_plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(50)));
            // A second run-all while this one runs is refused and leaves this one going.
            _plugin.Send("SystemOptimization", "ExecuteScan", new { Component = new[] { "PCIDevice", "DriverPack" }, ParentPID = 1, ParentWindowHandle = 0 });
            // The second ExecuteScan, sent while the first is at 50 percent, is answered with
            // Status false.
            Assert.False(Header(_plugin.Receive("SystemOptimization", "ExecuteScan")).GetProperty("Status").GetBoolean());
            // Each awaited message must arrive after the one before: the hardware tile's 100
            // percent, the DriverPack tile being enabled, a further RunDefaultStatus at 100 and
            // finally ScanResults.
            Assert.NotNull(_plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(100)));
            Assert.NotNull(_plugin.Receive("InitTile", "EnableUI", m => Message(m).GetProperty("TileName").GetString() == "DriverPack"));
            Assert.NotNull(_plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(100)));
            Assert.NotNull(_plugin.Receive("SystemOptimization", "ScanResults"));
            // The run-all does not go through FinishScan, so the busy state is released here.
            CloseEarlierScans();
        }

        [Fact]
        public void RunAllWhoseHardwareTileIsCancelledGoesOnToItsNextTileAndEnds()
        {
            CloseEarlierScans();
            _plugin.Clear();
            _plugin.Send("SystemOptimization", "ExecuteScan", new { Component = new[] { "PCIDevice", "DriverPack" }, ParentPID = 1, ParentWindowHandle = 0 });
            Assert.NotNull(_plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(50)));
            // Cancelling the component scan mid-run gives a status whose RunStatus is
            // "CanceledByUser", after which the run-all still moves on to DriverPack.
            _plugin.Send("HardwareDiags", "CancelComponentScan");
            Assert.NotNull(_plugin.Receive("HardwareDiags", "RunDefaultStatus", m => Message(m).TryGetProperty("RunStatus", out var s) && s.GetString() == "CanceledByUser"));
            Assert.NotNull(_plugin.Receive("InitTile", "EnableUI", m => Message(m).GetProperty("TileName").GetString() == "DriverPack"));
            Assert.NotNull(_plugin.Receive("HardwareDiags", "RunDefaultStatus", AtProgress(100)));
            Assert.NotNull(_plugin.Receive("SystemOptimization", "ScanResults"));
            CloseEarlierScans();
        }

        [Fact]
        public void AScanWhileAnotherUserOperationHoldsTheSystemIsRefused()
        {
            // A busy service-owned software-diagnostics state, in the user's context, must make a
            // hardware scan request fail with ErrorRunningApp.
            Store.SaveCurrentAppStateAsync(new StateInfo { Context = ELaunchContext.User, CurrentOwner = EScanSource.Service, OperationType = EOperationType.SoftwareDiagnostics, IsServiceBusy = true }).Wait();
            try
            {
                var reply = SendAndReceive("HardwareDiags", "RunDefault", null, "HardwareDiags", "RunDefaultStatus");
                Assert.False(Header(reply).GetProperty("Status").GetBoolean());
                Assert.Equal((int)ECentralDataStoreErrorCode.ErrorRunningApp, Header(reply).GetProperty("ErrorDetails").GetProperty("Code").GetInt32());
            }
            finally
            {
                Store.RemoveCurrentAppStateAsync(EOperationType.SoftwareDiagnostics, EScanSource.Service).Wait();
            }
        }

        // ---- Hardware remediation

        private static AlertDetails SeedAlert(int trapId, string eventId, string commodity)
        {
            // ModifiedTime is a fixed Unix time, and empty recommendations are attached to the
            // alert.
            var alert = new AlertDetails { TrapId = trapId, EventId = eventId, Commodity = commodity, EventSource = (EEventSource)1 /* any source but SmartAlert */, ModifiedTime = 1700000000, AlertRecommendations = new AlertRecommendations() };
            // The alerts list is changed only under its own lock, as RemoveAlert does too.
            lock (Store.Alerts)
            {
                Store.Alerts.Add(alert);
            }
            return alert;
        }

        private static void RemoveAlert(AlertDetails alert)
        {
            lock (Store.Alerts)
            {
                Store.Alerts.Remove(alert);
            }
        }

        [Fact]
        public void FixListsTheIssuesAndOffersThePurchaseWithoutWarranty()
        {
            var alert = SeedAlert(812, "5", "Battery");
            try
            {
                var message = Message(SendAndReceive("HwRemediation", "Fix", null, "HwRemediation", "Fix"));
                // An issue is titled "IssueTitle_" plus the trap id and, when there is one, "_"
                // plus the event id: trap 812 with event "5" gives "IssueTitle_812_5".
                Assert.Contains(message.GetProperty("HwIssue").EnumerateArray(), i => i.GetProperty("Issue").GetString() == "IssueTitle_812_5");
                Assert.True(message.GetProperty("RedirectToPurchase").GetBoolean());
            }
            finally
            {
                RemoveAlert(alert);
            }
        }

        [Fact]
        public void ViewDetailsListsTheIssuesAndTheCasesFiled()
        {
            // With a null event id the title has no event part, so trap 813 gives
            // "IssueTitle_813".
            var alert = SeedAlert(813, null, "Fan");
            lock (Store.Cases)
            {
                // A case whose ClosedOn is "0" is listed as SR-813 among the filed cases; it is
                // removed by id in the finally block.
                Store.Cases.Add(new CaseDetails { CaseId = "SR-813", ClosedOn = "0" });
            }
            try
            {
                var message = Message(SendAndReceive("HwRemediation", "ViewDetails", null, "HwRemediation", "ViewDetails"));
                Assert.Contains(message.GetProperty("HwIssue").EnumerateArray(), i => i.GetProperty("Issue").GetString() == "IssueTitle_813");
                Assert.Contains(message.GetProperty("IssueCaseDetails").EnumerateArray(), c => c.GetProperty("SRNumber").GetString() == "SR-813");
            }
            finally
            {
                RemoveAlert(alert);
                lock (Store.Cases)
                {
                    Store.Cases.RemoveAll(c => c.CaseId == "SR-813");
                }
            }
        }

        [Fact]
        public void CreateCaseAnswersTheCaseFiled()
        {
            var reply = SendAndReceive("HwRemediation", "CreateCase", null, "HwRemediation", "CreateCaseStatus");
            Assert.True(Header(reply).GetProperty("Status").GetBoolean());
            var caseId = Message(reply).GetProperty("IssueCaseDetails")[0].GetProperty("SRNumber").GetString();
            lock (Store.Cases)
            {
                // RemoveAll returning 1 shows that the plug-in stored exactly one case with the id
                // it reported, and also cleans that case up.
                Assert.Equal(1, Store.Cases.RemoveAll(c => c.CaseId == caseId));
            }
        }

        [Fact]
        public void NeverRemindMeTakesTheAlertOffWhilePurchaseKeepsIt()
        {
            var alert = SeedAlert(814, "7", "Memory");
            try
            {
                // A purchase leaves the alert in the store; only NeverRemindMe, sent next, takes
                // it out.
                Assert.NotNull(SendAndReceive("HwRemediation", "OnProductPurchased", new { AlertId = "IssueTitle_814_7" }, "HwRemediation", "OnProductPurchased"));
                Assert.Contains(alert, Store.Alerts);

                Assert.NotNull(SendAndReceive("HwRemediation", "NeverRemindMe", new { AlertId = "IssueTitle_814_7" }, "HwRemediation", "NeverRemindMe"));
                Assert.DoesNotContain(alert, Store.Alerts);
            }
            finally
            {
                // Safe to call even after NeverRemindMe removed the alert, because List.Remove
                // just returns false when the item is absent.
                RemoveAlert(alert);
            }
        }

        [Fact]
        public void PurchaseAnswersWithTheHomePagesState()
        {
            // The condition skips the acknowledgement so that the full answer, which carries
            // HwTileStatus, is read.
            var reply = SendAndReceive("HwRemediation", "OnProductPurchased", new { AlertId = "IssueTitle_815_1" }, "HwRemediation", "OnProductPurchased",
                m => m.GetProperty("MetaData").GetProperty("MessageType").GetString() != "ACK");
            Assert.True(Message(reply).TryGetProperty("HwTileStatus", out _));
        }

        [Fact]
        public void RemediationCancelIsAcknowledged()
        {
            var ack = SendAndReceive("HwRemediation", "Cancel", new { ScanSource = "IOTREMOTESCAN" }, "HwRemediation", "Cancel");
            Assert.Equal("ACK", ack.Value.GetProperty("MetaData").GetProperty("MessageType").GetString());
        }

        // ---- Drivers

        [Fact]
        public void DriverScanReportsProgressThenTheUpdatesFoundByImportance()
        {
            CloseEarlierScans();
            // Two Urgent drivers and one Optional driver, so the final status must count Urgent 2,
            // Optional 1 and 3 in total.
            SeedDrivers(("D1", "Urgent"), ("D2", "Optional"), ("D3", "Urgent"));
            _plugin.Clear();
            _plugin.Send("DriversDownload", "Start");
            Assert.NotNull(_plugin.Receive("DriversDownload", "ScanStatus", AtPercentage("50")));
            var final = _plugin.Receive("DriversDownload", "ScanStatus", AtPercentage("100"));
            Assert.Equal(2, Message(final).GetProperty("Urgent").GetInt32());
            Assert.Equal(1, Message(final).GetProperty("Optional").GetInt32());
            Assert.Equal(3, Message(final).GetProperty("TotalScanDrivers").GetInt32());
            // The redirect ends the scan, and waiting for it keeps the next test from starting
            // while this scan is still running.
            Assert.NotNull(_plugin.Receive("UIHomePage", "Redirect"));
        }

        [Fact]
        public void DriverScanWhileTheServiceIsBusyIsRefused()
        {
            // A busy service-owned driver install, in the system context, makes a driver scan fail
            // with the error number AgentAlreadyProcessingRequest.
            Store.SaveCurrentAppStateAsync(new StateInfo { Context = ELaunchContext.System, CurrentOwner = EScanSource.Service, OperationType = EOperationType.DriverInstall, IsServiceBusy = true }).Wait();
            try
            {
                var reply = SendAndReceive("DriversDownload", "Start", null, "DriversDownload", "ScanStatus");
                Assert.False(Header(reply).GetProperty("Status").GetBoolean());
                Assert.Equal("AgentAlreadyProcessingRequest", Header(reply).GetProperty("ErrorDetails").GetProperty("ErrorNumber").GetString());
            }
            finally
            {
                Store.RemoveCurrentAppStateAsync(EOperationType.DriverInstall, EScanSource.Service).Wait();
            }
        }

        [Fact]
        public void CheckForScanIsFalseOnceAScanHasRun()
        {
            CloseEarlierScans();
            // Seeding no drivers empties the catalog; the scan still runs to 100 percent, which is
            // enough for CheckForScan to report that no scan is required.
            SeedDrivers();
            SendAndReceive("DriversDownload", "Start", null, "DriversDownload", "ScanStatus", AtPercentage("100"));
            // The scan ends (and frees the system for the tests after) with the redirect.
            _plugin.Receive("UIHomePage", "Redirect");
            var reply = SendAndReceive("DriversDownload", "CheckForScan", null, "DriversDownload", "CheckForScan");
            Assert.False(Message(reply).GetProperty("ScanRequired").GetBoolean());
        }

        [Fact]
        public void DndDetailsListsTheLastScansDriversUnlessPolicyTurnsDriversOff()
        {
            CloseEarlierScans();
            // One Recommended driver, so the details after the scan must list D7 first.
            SeedDrivers(("D7", "Recommended"));
            SendAndReceive("DriversDownload", "Start", null, "DriversDownload", "ScanStatus", AtPercentage("100"));
            _plugin.Receive("UIHomePage", "Redirect");
            var reply = SendAndReceive("DriversDownload", "DNDDetails", null, "DriversDownload", "DNDDetails");
            Assert.True(Header(reply).GetProperty("Status").GetBoolean());
            Assert.Equal("D7", Message(reply).GetProperty("DriverDetails")[0].GetProperty("DriverId").GetString());

            lock (Policy.FeatureStates)
            {
                // With Drivers turned off in policy, DNDDetails fails with DRV_ERR_NoAdminRights;
                // the entry is removed again in the finally block.
                Policy.FeatureStates[EFeatureName.Drivers] = false;
            }
            try
            {
                reply = SendAndReceive("DriversDownload", "DNDDetails", null, "DriversDownload", "DNDDetails");
                Assert.False(Header(reply).GetProperty("Status").GetBoolean());
                Assert.Equal("DRV_ERR_NoAdminRights", Header(reply).GetProperty("ErrorDetails").GetProperty("ErrorNumber").GetString());
            }
            finally
            {
                lock (Policy.FeatureStates)
                {
                    Policy.FeatureStates.Remove(EFeatureName.Drivers);
                }
            }
        }

        [Fact]
        public void InstallReportsDownloadingThenTheInstallOfEachSelectedDriver()
        {
            CloseEarlierScans();
            SeedDrivers(("D1", "Urgent"), ("D2", "Optional"));
            _plugin.Clear();
            // driverFiles is a JSON array inside a string, and only the DriverID of each entry is
            // given.
            _plugin.Send("DriversDownload", "Install", new { driverFiles = "[{\"DriverID\":\"D1\"},{\"DriverID\":\"D2\"}]" });
            var progress = Message(_plugin.Receive("DriversDownload", "DriverInstallStatus"));
            Assert.Equal("DownloadingUpdates", progress.GetProperty("HeaderDetails").GetProperty("CurrentStage").GetString());
            Assert.Equal("Driver D1", progress.GetProperty("AllFilesProgress")[0].GetProperty("DriverTitle").GetString());

            // Waits past the progress messages for the one with IsDownloadCompleted true, which
            // lists every selected driver in the order sent.
            var final = Message(_plugin.Receive("DriversDownload", "DriverInstallStatus", m => Message(m).GetProperty("IsDownloadCompleted").GetBoolean()));
            Assert.Equal("InstallationCompletedSuccessfully", final.GetProperty("HeaderDetails").GetProperty("CurrentStage").GetString());
            Assert.Equal(new[] { "D1", "D2" }, final.GetProperty("AllFilesProgress").EnumerateArray().Select(d => d.GetProperty("DriverId").GetString()));
        }

        [Fact]
        public void SogSummaryCountsDriverUpdatesInstalledInTheLast90Days()
        {
            CloseEarlierScans();
            SeedDrivers(("D1", "Urgent"), ("D2", "Optional"));
            // This earlier install is 120 days old, outside the 90-day window, so the count only
            // includes D1 and D2 and Optimized reads "2" rather than "3".
            Store.DriverInstalls.Add(new DriverInstallDetails { InstallationStatus = EDriverInstallationStatus.InstallationCompletedSuccessfully, ModifiedTime = DateTime.Now.AddDays(-120) });
            _plugin.Clear();
            _plugin.Send("DriversDownload", "Install", new { driverFiles = "[{\"DriverID\":\"D1\"},{\"DriverID\":\"D2\"}]" });
            Assert.NotNull(_plugin.Receive("DriversDownload", "DriverInstallStatus", m => Message(m).GetProperty("IsDownloadCompleted").GetBoolean()));
            // Skips the acknowledgement to read the full summary.
            var summary = SendAndReceive("UIHomePage", "SogSummary", null, "UIHomePage", "SogSummary", m => m.GetProperty("MetaData").GetProperty("MessageType").GetString() != "ACK");
            Assert.Equal("2", Message(summary).GetProperty("HistorySummary").GetProperty("UpdatesInstalledCount").GetProperty("Optimized").GetString());
        }

        [Fact]
        public void InstallWhileTheServiceIsBusyIsRefusedAndKeepsTheRunningInstallsList()
        {
            // The driver processor is taken from the plug-in's container so that its install list
            // can be compared by reference.
            var processor = UIPlugin.DependencyContainer.GetService<IDriverProcessor>();
            var running = processor.DriverInstallList;
            Store.SaveCurrentAppStateAsync(new StateInfo { Context = ELaunchContext.System, CurrentOwner = EScanSource.Service, OperationType = EOperationType.DriverInstall, IsServiceBusy = true }).Wait();
            try
            {
                var reply = SendAndReceive("DriversDownload", "Install", new { driverFiles = "[{\"DriverID\":\"D9\"}]" }, "DriversDownload", "DriverInstallStatus");
                Assert.Equal("AgentAlreadyProcessingRequest", Header(reply).GetProperty("ErrorDetails").GetProperty("ErrorNumber").GetString());
                // Assert.Same checks that the refused install left the running list's reference
                // unchanged, not just its contents.
                Assert.Same(running, processor.DriverInstallList);
            }
            finally
            {
                Store.RemoveCurrentAppStateAsync(EOperationType.DriverInstall, EScanSource.Service).Wait();
            }
        }

        [Fact]
        public void InstallWithoutTheDriverListAnswersRequestFailed()
        {
            // A request without driverFiles fails with the error number RequestFailed.
            var reply = SendAndReceive("DriversDownload", "Install", new { }, "DriversDownload", "DriverInstallStatus");
            Assert.Equal("RequestFailed", Header(reply).GetProperty("ErrorDetails").GetProperty("ErrorNumber").GetString());
        }

        [Fact]
        public void CancelAnswersTheCancelStatusWithInstallAndBackEnabled()
        {
            // Cancel needs no running install; its reply must carry the branding header "H1_1011"
            // with the primary button enabled.
            var reply = SendAndReceive("DriversDownload", "Cancel", null, "DriversDownload", "CancelDriversInstallationStatus");
            var branding = Message(reply).GetProperty("BrandingDetails");
            Assert.Equal("H1_1011", branding.GetProperty("DriverHeader1").GetString());
            Assert.True(branding.GetProperty("DriverPrimaryButtonState").GetBoolean());
        }
    }
}
