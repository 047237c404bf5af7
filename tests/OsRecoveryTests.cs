/*
 * Drives the plug-in's OsRecovery messages over the shared WebSocket fixture and checks both the
 * replies and what the plug-in keeps through IUIDataAccess. Tests set the recovery agent, data
 * store and driver catalog through HostAgents and run inside WithRecovery. The package tests also
 * run inside WithPackage. Both helpers put those objects back in finally blocks, because every
 * test in the Plugin collection shares one plug-in instance. Replies are read with Reply, which
 * skips other messages until the wanted MessageID and Command arrive. Status that is saved after
 * the UI is told is read through SetUpStatus, which polls.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// Joins the Plugin collection, so this class shares one PluginFixture with the other classes
    /// there and xUnit does not run them in parallel.
    /// </summary>
    [Collection("Plugin")]
    public class OsRecoveryTests
    {
        /// <summary>
        /// Kept lower-case here; WithPackage puts it upper-cased into the catalog, so the package
        /// tests pass only if the plug-in matches the id whatever its case.
        /// </summary>
        private const string OsRecoveryPluginId = "4d0c52dc-a509-4597-a975-12363acb0e29";

        private readonly PluginFixture _plugin;

        public OsRecoveryTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Cast to the concrete type so tests can set the Details the agent reports; the cast
        /// throws if HostAgents holds another implementation.
        /// </summary>
        private static StandInOsRecovery Agent => (StandInOsRecovery)HostAgents.Get(typeof(IOsRecovery));

        /// <summary>
        /// Resolved on each read, so it always returns whatever HostAgents holds at that moment.
        /// </summary>
        private static StandInCentralDataStore Store => (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        private static StandInDriverManager Drivers => (StandInDriverManager)HostAgents.Get(typeof(IDriverManager));

        /// <summary>
        /// Looked up from the plug-in's static container on every read, the same container the
        /// tracker and helper lookups use.
        /// </summary>
        private static IUIDataAccess Data => UIPlugin.DependencyContainer.GetService<IUIDataAccess>();

        /// <summary>
        /// Runs the body with no recovery details kept by the plug-in, no install pending, the agent's service valid or
        /// not, and the UI reported connected; the agent and data store are put back afterwards.
        /// </summary>
        private void WithRecovery(bool validService, Action body)
        {
            // Removing the kept details first makes the plug-in ask the agent instead of reusing
            // details saved by an earlier test.
            Data.SaveOsRecoverySettings(null);
            Data.SaveAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString(), "false");
            Agent.Details.IsValidServiceVersion = validService;
            // Drops messages sent before this point, so Reply can't pick up an answer meant for an
            // earlier test.
            _plugin.Clear();
            try
            {
                body();
            }
            finally
            {
                // Resets the agent to the values the other tests assume; MinimumSpace is not
                // touched here, so a test that changes it restores it itself.
                Agent.Details.IsValidServiceVersion = true;
                Agent.Details.BackUpExists = false;
                Agent.Details.IsInstantRestoreEnabled = false;
                Agent.Details.SnapshotDetails.Clear();
                Data.SaveOsRecoverySettings(null);
                Data.SaveAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString(), "false");
            }
        }

        /// <summary>
        /// Runs the body with the driver server offering the recovery package (or nothing), not installed; the catalog and
        /// the installs are put back afterwards.
        /// </summary>
        private static void WithPackage(bool offered, Action body)
        {
            List<DriverScanDetails> catalog;
            List<Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverInstallDetails> installs;
            // Taking the snapshot, swapping the catalog and, below, restoring both lists all run
            // under the lock on Store.DriverScans.
            lock (Store.DriverScans)
            {
                // ToList copies, so the Clear calls that follow don't empty the snapshot.
                catalog = Drivers.Catalog.ToList();
                installs = Store.DriverInstalls.ToList();
                Drivers.Catalog.Clear();
                if (offered)
                {
                    // CatalogVersion 2.1 is what the retry test later reads back as the driver
                    // version.
                    Drivers.Catalog.Add(new DriverScanDetails { DriverId = "OSR1", PluginId = OsRecoveryPluginId.ToUpperInvariant(), DriverSize = "1024", CatalogVersion = "2.1" });
                }
            }
            try
            {
                body();
            }
            finally
            {
                lock (Store.DriverScans)
                {
                    Drivers.Catalog.Clear();
                    Drivers.Catalog.AddRange(catalog);
                    // Any installs made during the body are dropped by refilling the list from the
                    // snapshot.
                    Store.DriverInstalls.Clear();
                    Store.DriverInstalls.AddRange(installs);
                }
            }
        }

        /// <summary>
        /// Matches the final InstallStatus message, Completed or Failed; passed to Reply, it skips
        /// the progress messages before it, which Receive drops.
        /// </summary>
        private static Func<JsonElement, bool> Ended => m => m.GetProperty("MessageHeader").GetProperty("Message").GetProperty("OperationStatus").GetString() is "Completed" or "Failed";

        /// <summary>The set-up status the plug-in keeps, once it is the expected one (it is saved after the UI is told).</summary>
        private static string SetUpStatus(string expected)
        {
            var key = EUiAppsetting.OsRecoverySetUpStatus.ToString();
            // The result of WaitUntil is ignored: after five seconds the current value is returned
            // anyway, so the caller's Assert.Equal fails showing the status actually kept.
            PluginFixture.WaitUntil(() => Data.GetAppSettingValue(key) == expected);
            return Data.GetAppSettingValue(key);
        }

        private JsonElement Reply(string command, Func<JsonElement, bool> condition = null)
        {
            // Receive returns null after its ten-second time-out; asserting HasValue names the
            // command in the failure instead of throwing on Value.
            var reply = _plugin.Receive("OsRecovery", command, condition);
            Assert.True(reply.HasValue, $"no OsRecovery/{command} reply");
            return reply.Value.GetProperty("MessageHeader");
        }

        private static string ErrorNumber(JsonElement header)
        {
            // An error reply must carry Status false before its ErrorNumber is read.
            Assert.False(header.GetProperty("Status").GetBoolean());
            return header.GetProperty("ErrorDetails").GetProperty("ErrorNumber").GetString();
        }

        private static string Text(JsonElement header, params string[] path)
        {
            // JsonElement.ToString returns a string's value unquoted, True or False for JSON
            // booleans and raw text for numbers, so booleans compare as True/False while strings
            // keep their own case, as OperationCompleted's true does.
            var value = header.GetProperty("Message");
            foreach (var name in path)
            {
                value = value.GetProperty(name);
            }
            return value.ToString();
        }

        [Fact]
        public void InitializationWithoutAValidServiceAsksForInstallUntilItIsDone()
        {
            WithRecovery(false, () =>
            {
                // With the service invalid, the plug-in answers error 5002, records that an
                // install is needed and keeps no details.
                _plugin.Send("OsRecovery", "Initialization");
                Assert.Equal("5002", ErrorNumber(Reply("Initialization")));
                Assert.Equal("True", Data.GetAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString()));
                Assert.Null(Data.GetOsRecoverySettings());

                // The pending install is answered at once, whatever the service would now say.
                Agent.Details.IsValidServiceVersion = true;
                _plugin.Send("OsRecovery", "Initialization");
                Assert.Equal("5002", ErrorNumber(Reply("Initialization")));
                Assert.Null(Data.GetOsRecoverySettings());
            });
        }

        [Fact]
        public void SpaceCheckWithoutAValidServiceAsksForInstall()
        {
            WithRecovery(false, () =>
            {
                // SpaceCheck takes the same path as Initialization when the service is invalid.
                _plugin.Send("OsRecovery", "SpaceCheck");
                Assert.Equal("5002", ErrorNumber(Reply("SpaceCheck")));
                Assert.Equal("True", Data.GetAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString()));
            });
        }

        [Fact]
        public void TroubleshootingAnswersFromTheServiceAndKeepsItsDetails()
        {
            WithRecovery(true, () =>
            {
                // MinimumSpace goes into the kept details, yet the test expects the reply's
                // RequiredSpace to be 0 and SpaceNotAvailable False.
                Agent.Details.BackUpExists = true;
                Agent.Details.MinimumSpace = 12000;
                _plugin.Send("OsRecovery", "Troubleshooting");
                var reply = Reply("Troubleshooting");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                Assert.Equal("True", Text(reply, "HasBackupExists"));
                Assert.Equal("False", Text(reply, "SystemRepairOption"));
                Assert.Equal("False", Text(reply, "HardwareFailureStatus"));
                Assert.Equal("0", Text(reply, "RequiredSpace"));
                Assert.Equal("False", Text(reply, "SpaceNotAvailable"));

                // The details are saved as well as answered, and the install-needed flag stays
                // false because the service is valid.
                var kept = Data.GetOsRecoverySettings();
                Assert.Equal(12000, kept.MinimumSpace);
                Assert.True(kept.BackUpExists);
                Assert.Equal("False", Data.GetAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString()));
            });
        }

        [Fact]
        public void DetailsKeptWithinTwoDaysAreReusedOlderOnesAreAskedAgain()
        {
            WithRecovery(true, () =>
            {
                Agent.Details.BackUpExists = true;
                _plugin.Send("OsRecovery", "Troubleshooting");
                Assert.Equal("True", Text(Reply("Troubleshooting"), "HasBackupExists"));

                Agent.Details.BackUpExists = false;
                // The second call finds details kept moments ago and answers from them, so the
                // changed BackUpExists is not seen.
                _plugin.Send("OsRecovery", "Troubleshooting");
                Assert.Equal("True", Text(Reply("Troubleshooting"), "HasBackupExists"));

                var kept = Data.GetOsRecoverySettings();
                // Setting the time 49 hours back passes the two-day limit of 48 hours, so the next
                // request asks the agent again and reports BackUpExists as False.
                kept.ModifiedTime = DateTimeOffset.UtcNow.AddHours(-49).ToUnixTimeSeconds();
                Data.SaveOsRecoverySettings(kept);
                _plugin.Send("OsRecovery", "Troubleshooting");
                Assert.Equal("False", Text(Reply("Troubleshooting"), "HasBackupExists"));
            });
        }

        [Fact]
        public void GetRestorePointsListsTheSnapshotsOrTheOneAskedFor()
        {
            WithRecovery(true, () =>
            {
                // Snapshots come back in the order the agent lists them.
                Agent.Details.SnapshotDetails.Add(new Dictionary<string, object> { ["SnapshotId"] = 1, ["Name"] = "Before update" });
                Agent.Details.SnapshotDetails.Add(new Dictionary<string, object> { ["SnapshotId"] = 2, ["Name"] = "Weekly" });

                _plugin.Send("OsRecovery", "GetRestorePoints");
                var snapshots = Reply("GetRestorePoints").GetProperty("Message").GetProperty("Snapshots");
                Assert.Equal(new[] { "Before update", "Weekly" }, snapshots.EnumerateArray().Select(s => s.GetProperty("Name").GetString()));

                // SnapshotId is sent as text; 2 selects the single snapshot with that id.
                _plugin.Send("OsRecovery", "GetRestorePoints", new { SnapshotId = "2" });
                snapshots = Reply("GetRestorePoints").GetProperty("Message").GetProperty("Snapshots");
                Assert.Equal("Weekly", Assert.Single(snapshots.EnumerateArray()).GetProperty("Name").GetString());

                // The answer stops the request's time-out.
                var tracker = UIPlugin.DependencyContainer.GetService<IMessageTracker>();
                Assert.False(tracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryGetRestorePoints));
            });
        }

        [Fact]
        public void GetRestorePointsWithASnapshotIdThatIsNoNumberIsAnError()
        {
            WithRecovery(true, () =>
            {
                // A SnapshotId that doesn't parse as a number gets error 5001 instead of a list.
                _plugin.Send("OsRecovery", "GetRestorePoints", new { SnapshotId = "latest" });
                Assert.Equal("5001", ErrorNumber(Reply("GetRestorePoints")));
            });
        }

        [Fact]
        public void ApplySnapShotReportsThatRecoveryDidNotHappen()
        {
            WithRecovery(true, () =>
            {
                // With the agent's defaults, the message succeeds but reports RecoveryStatus
                // False.
                _plugin.Send("OsRecovery", "ApplySnapShot", new { Action = "repair", SnapshotId = "1" });
                var reply = Reply("ApplySnapShot");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                Assert.Equal("False", Text(reply, "RecoveryStatus"));
            });
        }

        [Fact]
        public void ApplySnapShotWithAnUnknownActionIsAnError()
        {
            WithRecovery(true, () =>
            {
                // Rollback is not an accepted action, so the request is answered with error 5001.
                _plugin.Send("OsRecovery", "ApplySnapShot", new { Action = "Rollback" });
                Assert.Equal("5001", ErrorNumber(Reply("ApplySnapShot")));
            });
        }

        [Fact]
        public void UIInitWithoutViewProgressShowsTheStartPage()
        {
            WithRecovery(false, () =>
            {
                // Not viewing progress, with the service invalid, gives the start page, whose
                // primary button offers Install.
                _plugin.Send("OsRecovery", "UIInit", new { OSRecoveryViewProgress = "FALSE" });
                var reply = Reply("UIInitResponse");
                Assert.Equal("Start", Text(reply, "OperationStage"));
                Assert.Equal("NotInitiated", Text(reply, "OperationStatus"));
                Assert.Equal("Eligible", Text(reply, "Driver", "Status"));
                Assert.Equal("Install", Text(reply, "HeaderDetails", "PrimaryButtonLabel"));
            });
        }

        [Fact]
        public void UIInitViewingProgressWithNothingRunningShowsTheLastOutcome()
        {
            // WithRecovery does not reset the set-up status, so this test sets it for each case
            // and sets it back to NotDetermined at the end.
            var setUpStatus = EUiAppsetting.OsRecoverySetUpStatus.ToString();
            WithRecovery(false, () =>
            {
                // A kept success, with nothing running, is answered as a completed UIInitResponse.
                Data.SaveAppSettingValue(setUpStatus, "InstallationSuccess");
                _plugin.Send("OsRecovery", "UIInit", new { OSRecoveryViewProgress = "true" });
                var reply = Reply("UIInitResponse");
                Assert.Equal("Completed", Text(reply, "OperationStage"));
                Assert.Equal("true", Text(reply, "OperationCompleted"));

                // A kept failure is answered with an InstallStatus message instead, carrying the
                // failed header.
                Data.SaveAppSettingValue(setUpStatus, "PartitionFailure");
                _plugin.Send("OsRecovery", "UIInit", new { OSRecoveryViewProgress = "true" });
                reply = Reply("InstallStatus");
                Assert.Equal("Failed", Text(reply, "OperationStatus"));
                Assert.Equal("H1_1004", Text(reply, "HeaderDetails", "Title"));
            });
            Data.SaveAppSettingValue(setUpStatus, "NotDetermined");
        }

        [Fact]
        public void InstallOnAMachineThatCannotBePartitionedFails()
        {
            // Saved here and put back in the finally block, because WithRecovery leaves
            // MinimumSpace alone.
            int minimumSpace = Agent.Details.MinimumSpace;
            WithRecovery(false, () =>
            {
                try
                {
                    // More space than the drive has free: the partition can't be made.
                    Agent.Details.MinimumSpace = int.MaxValue;
                    _plugin.Send("OsRecovery", "Install");
                    var reply = Reply("InstallStatus");
                    Assert.False(reply.GetProperty("Status").GetBoolean());
                    Assert.Equal("Failed", Text(reply, "OperationStatus"));
                    Assert.Equal("H2_1005", Text(reply, "HeaderDetails", "SubTitle1"));
                    // The failure is saved after the UI is told, so SetUpStatus polls for it.
                    Assert.Equal("UnSupportedSystemFailure", SetUpStatus("UnSupportedSystemFailure"));
                }
                finally
                {
                    Agent.Details.MinimumSpace = minimumSpace;
                }
            });
        }

        [Fact]
        public void DriverScanRunsAfterAnInstall()
        {
            // WithPackage wraps WithRecovery, so the recovery state is reset before the catalog is
            // restored.
            WithPackage(true, () => WithRecovery(true, () =>
            {
                _plugin.Send("OsRecovery", "Install");
                // Ended skips the progress messages until the install finishes.
                Assert.Equal("Completed", Text(Reply("InstallStatus", Ended), "OperationStatus"));

                // The install's busy state ends with it (after the UI is told).
                PluginFixture.WaitUntil(() => !Store.IsServiceBusyAsync().Result);
                // Sent only after the busy state clears, so the driver scan doesn't overlap the
                // install.
                _plugin.Send("DriversDownload", "Start");
                // The condition stops on a failed status or on 100 percent; a failure ends the
                // wait early and is caught by the next assert instead of by the time-out.
                var scan = _plugin.Receive("DriversDownload", "ScanStatus", m => !m.GetProperty("MessageHeader").GetProperty("Status").GetBoolean()
                    || m.GetProperty("MessageHeader").GetProperty("Progress").GetProperty("PercentageCompleted").ToString() == "100");
                Assert.True(scan.Value.GetProperty("MessageHeader").GetProperty("Status").GetBoolean());
                // Consumes the redirect that ends the scan, so it can't be taken for a later
                // test's message.
                _plugin.Receive("UIHomePage", "Redirect");
            }));
        }

        [Fact]
        public void RetryScansAgainAndFailsWhenTheRecoveryPackageIsNotOffered()
        {
            // With the service invalid and no package offered, Retry first reports the Scanning
            // stage, then fails when no recovery package is found.
            WithPackage(false, () => WithRecovery(false, () =>
            {
                _plugin.Send("OsRecovery", "Retry");
                Assert.Equal("Scanning", Text(Reply("InstallStatus"), "OperationStage"));
                var reply = Reply("InstallStatus", m => m.GetProperty("MessageHeader").GetProperty("Message").GetProperty("OperationStatus").GetString() == "Failed");
                Assert.Equal("H2_1007", Text(reply, "HeaderDetails", "SubTitle1"));
                Assert.Equal("DriverNotAvailableFailure", SetUpStatus("DriverNotAvailableFailure"));
            }));
        }

        [Fact]
        public void RetryDownloadsAndInstallsTheRecoveryPackageWhenOffered()
        {
            WithPackage(true, () => WithRecovery(false, () =>
            {
                _plugin.Send("OsRecovery", "Retry");
                // Waits for the Downloading stage, which carries the catalog's version and step 3
                // of the install progress.
                var reply = Reply("InstallStatus", m => m.GetProperty("MessageHeader").GetProperty("Message").GetProperty("OperationStage").GetString() == "Downloading");
                Assert.Equal("2.1", Text(reply, "Driver", "Version"));
                Assert.Equal("3", Text(reply, "InstallProgress", "CurrentStep"));
                // The same run then reaches the Completed stage and saves InstallationSuccess.
                Assert.Equal("Completed", Text(Reply("InstallStatus", Ended), "OperationStage"));
                Assert.Equal("InstallationSuccess", SetUpStatus("InstallationSuccess"));
            }));
        }

        [Fact]
        public void CancelIsAcknowledged()
        {
            // Run outside WithRecovery: the plug-in acknowledges Cancel with an ACK under the same
            // command.
            _plugin.Clear();
            _plugin.Send("OsRecovery", "Cancel");
            var ack = _plugin.Receive("OsRecovery", "Cancel");
            Assert.NotNull(ack);
            Assert.Equal("ACK", ack.Value.GetProperty("MetaData").GetProperty("MessageType").GetString());
        }

        [Fact]
        public void UIMinimizedDuringPartitionKeepsTheInProgressNotificationShown()
        {
            var notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));
            // Deleting first makes the later wait depend on a notification created by this test.
            notifications.DeleteNotificationAsync(ENotificationName.OSRecoveryInProgress).Wait();

            // Both minimize types are sent; after the Partition one, the in-progress notification
            // must exist.
            _plugin.Send("UIHelper", "UIMinimized", new { type = "Download" });
            _plugin.Send("UIHelper", "UIMinimized", new { type = "Partition" });
            // The notification appears in the background, so the test polls; the assert that
            // follows reports a failure, since WaitUntil's result is not checked.
            PluginFixture.WaitUntil(() => notifications.GetWacNotificationDetailsAsync(ENotificationName.OSRecoveryInProgress).Result != null);
            Assert.NotNull(notifications.GetWacNotificationDetailsAsync(ENotificationName.OSRecoveryInProgress).Result);
            notifications.DeleteNotificationAsync(ENotificationName.OSRecoveryInProgress).Wait();
        }

        [Fact]
        public void SavingRecoverySettingsKeepsWhatTheServiceThenReports()
        {
            WithRecovery(true, () =>
            {
                // UserOptedSpace is sent as the text 1073741824, which is 2^30.
                _plugin.Send("SASettings", "Update", new { Page = "OsRecoverySettings", OsRecovery = new { SystemRepairOption = true, UserOptedSpace = (1L << 30).ToString() } });
                OsRecoveryDetails kept = null;
                // The settings are saved in the background, so the test polls until details
                // appear.
                PluginFixture.WaitUntil(() => (kept = Data.GetOsRecoverySettings()) != null);
                Assert.NotNull(kept);
                // SystemRepairOption true comes back as IsInstantRestoreEnabled.
                Assert.True(kept.IsInstantRestoreEnabled);
                // 1073741824 is kept as 1024, i.e. divided by 2^20.
                Assert.Equal(1024, kept.UserOptedSpace);
            });
        }
    }
}
