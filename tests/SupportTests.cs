/*
 * Drives the plugin end to end through the shared PluginFixture for the history, notification,
 * support, IoT, run-all and registration message handlers. Each test seeds objects into the agents
 * that HostAgents holds, sends one or more messages, and waits for a reply header matched by
 * message id and command. It then asserts on that header or on the agents' changed state. The
 * agents are reached through static HostAgents lookups and shared by every test, so each test
 * removes what it seeded in a finally block; otherwise leftovers would change other tests'
 * answers. Takeover tests send InitExtension before acting on a notification queue.
 */
using System.Globalization;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Host;
using Xunit;

namespace UICore.Tests
{
    /// <summary>History, notifications, get-support, IoT, run-all and registration jobs.</summary>
    [Collection("Plugin")]
    public class SupportTests
    {
        private readonly PluginFixture _plugin;

        public SupportTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Each accessor casts the instance HostAgents holds for the interface to its concrete
        /// type, so tests can reach lists and dictionaries the interface does not expose; the cast
        /// throws if a different implementation is registered.
        /// </summary>
        private static StandInCentralDataStore Store => (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        private static StandInNotificationManager Notifications => (StandInNotificationManager)HostAgents.Get(typeof(INotificationManager));

        private static StandInPolicyManager Policy => (StandInPolicyManager)HostAgents.Get(typeof(IPolicyManager));

        private static StandInIotPlugin Iot => (StandInIotPlugin)HostAgents.Get(typeof(IIotPlugin));

        private static StandInMyAccount MyAccount => (StandInMyAccount)HostAgents.Get(typeof(IMyAccount));

        /// <summary>
        /// Seconds since the Unix epoch, the unit used for the seeded ModifiedTime and
        /// LastModifiedTime fields.
        /// </summary>
        private static long UnixNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Month/day/year with 12-hour time and an AM/PM marker under the invariant culture; an
        /// ISO-style date sent in its place gets Status false.
        /// </summary>
        private static string HistoryDate(DateTime time) => time.ToString("MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>Sends the request and returns the header of the first message with the given id and command.</summary>
        private JsonElement Ask(string messageId, string command, object message, string replyId, string replyCommand, Func<JsonElement, bool> condition = null)
        {
            // Clearing before sending drops replies left by earlier tests, so Next can only match
            // traffic that follows this request.
            _plugin.Clear();
            _plugin.Send(messageId, command, message);
            return Next(replyId, replyCommand, condition);
        }

        /// <summary>Takeover redirects wait (up to 10 s) for the init extension to have been answered, hence the longer wait.</summary>
        private JsonElement Next(string messageId, string command, Func<JsonElement, bool> condition = null)
        {
            // A message that fails the condition is passed over, which lets IsReply skip an ACK
            // sharing the reply's id and command; if nothing matches in 15 s the test fails with
            // the id and command in its message.
            var reply = _plugin.Receive(messageId, command, condition, 15000);
            Assert.True(reply.HasValue, $"no {messageId}/{command}");
            return reply.Value.GetProperty("MessageHeader");
        }

        private static bool IsAck(JsonElement message) => message.GetProperty("MetaData").GetProperty("MessageType").GetString() == "ACK";

        /// <summary>
        /// Used as a Receive condition wherever the ACK and the real reply share message id and
        /// command.
        /// </summary>
        private static bool IsReply(JsonElement message) => !IsAck(message);

        /// <summary>
        /// GetString throws if the field holds something other than a string or null, so the helper
        /// suits only text fields of Message.
        /// </summary>
        private static string Text(JsonElement header, string key) => header.GetProperty("Message").GetProperty(key).GetString();

        /// <summary>
        /// GetBoolean likewise throws unless the field is a JSON true or false; text such as "true"
        /// must go through Text instead.
        /// </summary>
        private static bool Flag(JsonElement header, string key) => header.GetProperty("Message").GetProperty(key).GetBoolean();

        /// <summary>What the UI sends first: later takeover redirects are held until it has been answered.</summary>
        private void InitExtension()
        {
            _plugin.Clear();
            _plugin.Send("UIHomePage", "InitExtension");
            // No reply is awaited here; the 1.5 s pause gives the plugin time to handle the
            // message before the test sends anything else.
            Thread.Sleep(1500);
        }

        // ---- History ----

        [Fact]
        public void HistoryGetDetailsListsTheScansAndMigrationsOfTheWindow()
        {
            // The query below spans two days back to five minutes ahead. This record, an hour old,
            // falls inside the window, while the next one, ten days old, falls outside, which is
            // why exactly one CLEANFILES entry is expected.
            var cleanFile = new CleanFile { Id = 9101, ScanSource = "SCHEDULER", ScanType = "Fix", Status = "CompleteWithSuccess", ModifiedTime = UnixNow - 3600, ScannedFiles = 40, DeletedFiles = 12 };
            var oldCleanFile = new CleanFile { Id = 9102, ScanSource = "USER_INITIATED", ScanType = "Scan", Status = "Cancelled", ModifiedTime = UnixNow - 10 * 86400 };
            var migrationId = Guid.NewGuid();
            // 3723 seconds is 1 h 2 min 3 s, checked below as 01:02:03.
            var migration = new CdmDataMigration { Id = migrationId.ToString(), MigrationStatus = ECdmReqMsg.completed_with_error, StartDate = DateTime.Now.AddHours(-2), EndDate = DateTime.Now.AddHours(-1), TimeElapsedInSeconds = 3723 };
            var settings = new DataMigrationSettings { DataMigrationId = migrationId, SuccessSettingsCount = 4, SkippedSettingsCount = 3 };
            var files = new DataMigrationCommonFiles { DataMigrationId = migrationId, SuccessFileCount = 20, SkippedFileCount = 5, DataTransferredInBytes = 1536000 };
            Store.CleanFiles.AddRange(new[] { cleanFile, oldCleanFile });
            // Keyed by the clean file's Id 9101, the same key the finally block removes.
            Store.CleanFileFixes[9101] = new List<CleanFileDetails> { new CleanFileDetails { ID = 3, SuccessCount = 12, ReclaimedInMB = 30 } };
            Store.DataMigrations.Add(migration);
            Store.DataMigrationSettings.Add(settings);
            Store.DataMigrationCommonFiles.Add(files);
            try
            {
                var reply = Ask("History", "GetDetails", new { StartDate = HistoryDate(DateTime.Now.AddDays(-2)), EndDate = HistoryDate(DateTime.Now.AddMinutes(5)) }, "History", "GetDetails");
                var details = reply.GetProperty("Message").GetProperty("Details").EnumerateArray().ToList();

                var clean = Assert.Single(details, d => d.GetProperty("ScanName").GetString() == "CLEANFILES");
                // The SCHEDULER scan source is expected as SCHEDULED, and the CompleteWithSuccess
                // status as COMPLETE.
                Assert.Equal("SCHEDULED", clean.GetProperty("Triggered").GetString());
                Assert.Equal("COMPLETE", clean.GetProperty("FinalResult").GetString());
                Assert.Equal(12, clean.GetProperty("DeletedFilesList")[0].GetProperty("Count").GetInt64());

                var moved = Assert.Single(details, d => d.GetProperty("ScanName").GetString() == "MIGRATIONASSISTANT");
                Assert.Equal("COMPLETED_WITH_ERROR", moved.GetProperty("FinalResult").GetString());
                // 1536000 bytes is 1500 KiB, about 1.4648 MiB, expected with two decimals as
                // 1.46MB.
                Assert.Equal("1.46MB", moved.GetProperty("DataTransferred").GetString());
                Assert.Equal("0", moved.GetProperty("AlreadyExistingDataInBytes").GetString());
                // 8 is the 3 skipped settings plus the 5 skipped files seeded for this migration.
                Assert.Equal(8, moved.GetProperty("FilesNotCopied").GetInt64());
                Assert.Equal("01:02:03", moved.GetProperty("TimeElapsed").GetString());
            }
            finally
            {
                // Removal by reference leaves any similar records other tests added untouched.
                Store.CleanFiles.RemoveAll(c => c == cleanFile || c == oldCleanFile);
                Store.CleanFileFixes.Remove(9101);
                Store.DataMigrations.Remove(migration);
                Store.DataMigrationSettings.Remove(settings);
                Store.DataMigrationCommonFiles.Remove(files);
            }
        }

        [Fact]
        public void HistoryGetDetailsRefusesDatesInAnotherFormat()
        {
            var ack = Ask("History", "GetDetails", new { StartDate = "2024-03-15", EndDate = HistoryDate(DateTime.Now) }, "History", "GetDetails");
            Assert.False(ack.GetProperty("Status").GetBoolean());

            // A request with no EndDate at all is refused in the same way.
            ack = Ask("History", "GetDetails", new { StartDate = HistoryDate(DateTime.Now) }, "History", "GetDetails");
            Assert.False(ack.GetProperty("Status").GetBoolean());
        }

        /// <summary>Without a restore point nothing is restored.</summary>
        [Fact]
        public void HistoryReStoreWithoutARestorePointAnswersStatusFalse()
        {
            // RestoreID 0 names no restore point, and the answer comes back under GetDetails
            // rather than ReStore.
            var reply = Ask("History", "ReStore", new { RestoreID = 0 }, "History", "GetDetails");
            Assert.False(reply.GetProperty("Status").GetBoolean());
        }

        // ---- Notifications ----

        [Fact]
        public void NotificationsActionReopensAPendingTakeoverAndOtherwiseRedirectsToTheNotificationPage()
        {
            var takeOver = new TakeOverNotificationDetails { NotificationId = "n7201", QueueId = 7201, NotificationType = NotificationType.InBuilt, Category = ETakeOverNotification.NotRegistered };
            Notifications.TakeOvers.Add(takeOver);
            // Processing IdleCardAction yields the queue id of a shown notification; .Result
            // blocks until the task completes.
            long shownQueueId = Notifications.ProcessNotificationAsync(ENotificationName.IdleCardAction).Result.QueueId;
            try
            {
                InitExtension();
                // Queue 7201 holds the seeded takeover, so acting on it reopens that takeover.
                var redirect = Ask("Notifications", "Action", new { QueueID = "7201" }, "UIInstance", "Redirect");
                Assert.Equal("ShowTakeOverNotification", Text(redirect, "Action"));

                // For a queue with no held takeover, the plugin first sends a redirect that stops
                // any takeover. It then sends a second redirect to the notification's own page,
                // which Next reads without clearing in between.
                redirect = Ask("Notifications", "Action", new { QueueID = shownQueueId.ToString() }, "UIInstance", "Redirect");
                Assert.Equal("StopTakeOverNotification", Text(redirect, "Action"));
                redirect = Next("UIInstance", "Redirect");
                Assert.Equal("IdleCardAction", Text(redirect, "Action"));
                Assert.Equal("UI", Text(redirect, "Source"));
            }
            finally
            {
                Notifications.TakeOvers.Remove(takeOver);
                // Deleting by name removes the notification processed above; Wait blocks until it
                // is gone, so later tests start without it.
                Notifications.DeleteNotificationAsync(ENotificationName.IdleCardAction).Wait();
            }
        }

        [Fact]
        public void TakeOverNotificationGetShowsTheHeldTakeoverOfLowestPriority()
        {
            var first = new TakeOverNotificationDetails { NotificationId = "n7301", QueueId = 7301, Priority = 2, LastModifiedTime = UnixNow, Parameters = new Dictionary<string, object> { ["Page"] = "Second" } };
            // Both entries share queue 7301, and the one with Priority 1 is expected to be shown
            // even though it is a minute older. Page names the entry expected on screen, not the
            // variable holding it.
            var second = new TakeOverNotificationDetails { NotificationId = "n7302", QueueId = 7301, Priority = 1, LastModifiedTime = UnixNow - 60, Parameters = new Dictionary<string, object> { ["Page"] = "First" } };
            Notifications.TakeOvers.AddRange(new[] { first, second });
            try
            {
                InitExtension();
                // Acting on queue 7301 puts both takeovers in front of the UI; the redirect is
                // read only to consume it.
                Ask("Notifications", "Action", new { QueueID = "7301" }, "UIInstance", "Redirect");

                // Get carries no message body and is answered on TakeOverNotification/Show.
                var show = Ask("TakeOverNotification", "Get", null, "TakeOverNotification", "Show");
                Assert.Equal("First", Text(show, "Page"));
            }
            finally
            {
                Notifications.TakeOvers.RemoveAll(t => t == first || t == second);
            }
        }

        [Fact]
        public void TakeOverNotificationSetAllAsRemindMeLaterStoresItForEveryHeldTakeover()
        {
            var inBuilt = new TakeOverNotificationDetails { NotificationId = "n7401", QueueId = 7401, NotificationType = NotificationType.InBuilt };
            // Both entries share queue 7401 and differ only in notification type, so the check
            // covers in-built and add-on takeovers together.
            var addOn = new TakeOverNotificationDetails { NotificationId = "n7402", QueueId = 7401, NotificationType = NotificationType.AddOn };
            Notifications.TakeOvers.AddRange(new[] { inBuilt, addOn });
            try
            {
                InitExtension();
                Ask("Notifications", "Action", new { QueueID = "7401" }, "UIInstance", "Redirect");

                _plugin.Send("TakeOverNotification", "SetAllAsRemindMeLater");
                // SetAllAsRemindMeLater has no awaited reply, so the test polls the add-on entry
                // for up to 5 s and then expects the in-built one to be set already.
                Assert.True(PluginFixture.WaitUntil(() => addOn.ActionTaken == EActionTaken.RemindMeLater, 5000));
                Assert.Equal(EActionTaken.RemindMeLater, inBuilt.ActionTaken);
            }
            finally
            {
                Notifications.TakeOvers.RemoveAll(t => t == inBuilt || t == addOn);
            }
        }

        [Fact]
        public void NotificationProcessToastCompletesTheNotificationLastActedOn()
        {
            long queueId = Notifications.ProcessNotificationAsync(ENotificationName.DownloadFailed).Result.QueueId;
            try
            {
                InitExtension();
                // Acting on the queue makes DownloadFailed the notification last acted on, which
                // ProcessToast then completes.
                Ask("Notifications", "Action", new { QueueID = queueId.ToString() }, "UIInstance", "Redirect");

                _plugin.Send("Notification", "ProcessToast");
                // ProcessToast draws no reply; the 500 ms pause gives the plugin time to handle it
                // before history is queried.
                Thread.Sleep(500);
                // A window of five minutes either side of now is enough to include the
                // notification just completed.
                var reply = Ask("History", "GetDetails", new { StartDate = HistoryDate(DateTime.Now.AddMinutes(-5)), EndDate = HistoryDate(DateTime.Now.AddMinutes(5)) }, "History", "GetDetails");
                Assert.Contains(reply.GetProperty("Message").GetProperty("Details").EnumerateArray(),
                    d => d.GetProperty("ScanName").GetString() == "NOTIFICATION" && d.GetProperty("Title").GetString() == "DownloadFailed" && d.GetProperty("FinalResult").GetString() == "Completed");
            }
            finally
            {
                Notifications.DeleteNotificationAsync(ENotificationName.DownloadFailed).Wait();
            }
        }

        [Fact]
        public void ActionCardPerformStoresTheActionAndClosesAnInBuiltRegistrationTakeover()
        {
            var card = new CardDetails { ID = 8001, QueueId = 8001, Name = "RegisterCard" };
            var takeOver = new TakeOverNotificationDetails { NotificationId = "n8001", QueueId = 8001, NotificationType = NotificationType.InBuilt, Category = ETakeOverNotification.NotRegistered };
            Notifications.Cards.Add(card);
            Notifications.TakeOvers.Add(takeOver);
            try
            {
                // Card and takeover share id and queue 8001. A RightTouched action on the card is
                // expected to end with a Stop for the in-built NotRegistered takeover, sourced
                // from the UI.
                var stop = Ask("ActionCard", "Perform", new { Id = "8001", Action = "RightTouched" }, "TakeOverNotification", "Stop");
                Assert.Equal("UI", Text(stop, "Source"));
                Assert.Equal(EActionTaken.RightTouched, card.Action);
                // The takeover's action is stored after the stop is sent.
                PluginFixture.WaitUntil(() => takeOver.ActionTaken == EActionTaken.RightTouched, 5000);
                Assert.Equal(EActionTaken.RightTouched, takeOver.ActionTaken);

                // An action the UI names wrongly changes nothing.
                Ask("ActionCard", "Perform", new { Id = "8001", Action = "Pressed" }, "ActionCard", "Perform");
                // Pressed is not an action the card takes, so only the ACK arrives, and after a
                // 300 ms pause the card must still hold RightTouched.
                Thread.Sleep(300);
                Assert.Equal(EActionTaken.RightTouched, card.Action);
            }
            finally
            {
                Notifications.Cards.Remove(card);
                Notifications.TakeOvers.Remove(takeOver);
            }
        }

        // ---- Get support ----

        [Fact]
        public void SupportGetConfigsReportsTheSupportFeatures()
        {
            // Setting the feature to false overrides the policy's state for Migration; removing
            // the key in finally undoes the override for other tests.
            Policy.FeatureStates[EFeatureName.Migration] = false;
            try
            {
                var reply = Ask("Support", "GetConfigs", null, "Support", "GetConfigs");
                Assert.False(Flag(reply, "Migration"));
                Assert.True(Flag(reply, "GetSupport"));
                Assert.True(Flag(reply, "SupportRequest"));
                Assert.False(Flag(reply, "Warranty"));
            }
            finally
            {
                Policy.FeatureStates.Remove(EFeatureName.Migration);
            }
        }

        [Fact]
        public void TorritixConnectGetPasscodeReportsTheEulaAndNoOpenSession()
        {
            // Privacy is stored as the string True, and the reply is expected to report it as the
            // lower-case text true rather than a JSON boolean.
            Store.SaveAppSettingValueAsync(EAppSetting.Privacy, "True").Wait();
            try
            {
                // IsReply skips the ACK that shares this id and command.
                var reply = Ask("TorritixConnect", "GetPasscode", null, "TorritixConnect", "GetPasscode", IsReply);
                Assert.Equal("true", Text(reply, "PcDrEula"));
                Assert.False(Flag(reply, "IsOpenCase"));
            }
            finally
            {
                Store.DeleteDeploymentDetailsAsync(EAppSetting.Privacy).Wait();
            }
        }

        [Fact]
        public void ManualCaseSendAsksForARunAllUnlessEveryScanRanInTheLastThreeDays()
        {
            // Before any recent scan records are seeded, a run-all is expected to be required.
            var reply = Ask("ManualCase", "Send", null, "ManualCase", "Show");
            Assert.True(Flag(reply, "Status"));
            Assert.True(Flag(reply, "RunAllRequired"));

            // Turning off EvgIpThreatCheckAndPrompt on its own also clears RunAllRequired, before
            // any scan record is added.
            Policy.FeatureStates[EFeatureName.EvgIpThreatCheckAndPrompt] = false;
            try
            {
                Assert.False(Flag(Ask("ManualCase", "Send", null, "ManualCase", "Show"), "RunAllRequired"));
            }
            finally
            {
                Policy.FeatureStates.Remove(EFeatureName.EvgIpThreatCheckAndPrompt);
            }

            // One record of each of the six scan kinds, all modified an hour ago; together they
            // clear RunAllRequired.
            long recent = UnixNow - 3600;
            var hardware = new HardwareDiagResults { ModifiedTime = recent };
            var clean = new CleanFile { Id = 9201, ModifiedTime = recent };
            var tune = new TunePerformance { Id = 9201, ModifiedTime = recent };
            var network = new OptimizeNetwork { Id = 9201, ModifiedTime = recent };
            var virus = new AntiVirus { Id = 9201, ModifiedTime = recent };
            var drivers = new DriverScan { ID = 9201, ModifiedTime = recent };
            Store.HardwareDiagResults.Add(hardware);
            Store.CleanFiles.Add(clean);
            Store.TunePerformances.Add(tune);
            Store.OptimizeNetworks.Add(network);
            Store.AntiViruses.Add(virus);
            Store.DriverScans.Add(drivers);
            try
            {
                reply = Ask("ManualCase", "Send", null, "ManualCase", "Show");
                Assert.False(Flag(reply, "RunAllRequired"));
            }
            finally
            {
                Store.HardwareDiagResults.Remove(hardware);
                Store.CleanFiles.Remove(clean);
                Store.TunePerformances.Remove(tune);
                Store.OptimizeNetworks.Remove(network);
                Store.AntiViruses.Remove(virus);
                Store.DriverScans.Remove(drivers);
            }
        }

        [Fact]
        public void ManualCaseCreateCaseAnswersTheCreateCaseStatus()
        {
            var reply = Ask("ManualCase", "CreateCase", new { Category = "Battery", Description = "Does not charge" }, "ManualCase", "CreateCaseStatus");
            // The created case is removed before the asserts run, so a failing assert cannot leave
            // it in the shared store.
            Store.Cases.RemoveAll(c => c.CaseId == Text(reply, "SRNumber"));
            Assert.Equal("Title_Battery", Text(reply, "Issue"));
            Assert.Equal("SummaryDescription", Text(reply, "Description"));
        }

        // ---- IoT ----

        [Fact]
        public void IotTermsAndConditionAcceptedSchedulesTheScanAndOpensThePendingCommand()
        {
            // PendingCommand names the page that the accept redirect is expected to open.
            Iot.PendingCommand = "HardwareScan";
            try
            {
                var redirect = Ask("Iot", "TermsAndCondition", new { IsAccepted = "true" }, "UIInstance", "Redirect");
                Assert.Equal("HardwareScan", Text(redirect, "Action"));
                Assert.Equal("IOT", Text(redirect, "Source"));
                // Acceptance must also store an on-demand request id and schedule the
                // DCHClientIOTScan job.
                Assert.False(string.IsNullOrEmpty(Store.GetAppSettingsValueAsync(EAppSetting.OnDemandRequestId).Result));
                var scheduler = (IScheduler)HostAgents.Get(typeof(IScheduler));
                Assert.True(scheduler.IsScheduledCriteriaAvailableAsync(nameof(EScheulerJobEventName.DCHClientIOTScan)).Result);

                // Declining answers with a redirect that carries no Action, and it clears the
                // pending command.
                redirect = Ask("Iot", "TermsAndCondition", new { IsAccepted = "false" }, "UIInstance", "Redirect");
                Assert.False(redirect.GetProperty("Message").TryGetProperty("Action", out _));
                Assert.Null(Iot.PendingCommand);
            }
            finally
            {
                Iot.PendingCommand = null;
            }
        }

        [Fact]
        public void IotRemoteActionRedirectsTheConnectedUIToTheCommandPage()
        {
            Iot.PendingCommand = "DriverScan";
            try
            {
                Ask("Iot", "TermsAndCondition", new { IsAccepted = "true" }, "UIInstance", "Redirect");
                // Respond needs the request id stored by the accept to trigger the remote action.
                string requestId = Store.GetAppSettingsValueAsync(EAppSetting.OnDemandRequestId).Result;

                // Clearing here drops the accept's redirect, so Next reads only the one caused by
                // Respond.
                _plugin.Clear();
                Iot.Respond(requestId);
                var redirect = Next("UIInstance", "Redirect");
                Assert.Equal("DriverScan", Text(redirect, "Action"));
                Assert.Equal("IOT", Text(redirect, "Source"));
            }
            finally
            {
                Iot.PendingCommand = null;
            }
        }

        [Fact]
        public void IotRemoteActionWhileTheUIIsBusyTellsTheIotAgent()
        {
            Iot.PendingCommand = "DriverScan";
            var busy = new StateInfo { Context = ELaunchContext.User, OperationType = EOperationType.SoftwareScan, CurrentOwner = EScanSource.DordeTor, IsServiceBusy = true, IsUIBusy = true };
            try
            {
                Ask("Iot", "TermsAndCondition", new { IsAccepted = "true" }, "UIInstance", "Redirect");
                string requestId = Store.GetAppSettingsValueAsync(EAppSetting.OnDemandRequestId).Result;
                // The busy state is saved only after the accept has been answered, so it affects
                // just the remote action.
                Store.SaveCurrentAppStateAsync(busy).Wait();

                _plugin.Clear();
                Iot.Respond(requestId);
                Assert.Equal("UIBusy", Text(Next("UIInstance", "Redirect"), "Action"));
                // The refusal reaches the IoT agent separately from the UIBusy redirect, so it is
                // polled for rather than read.
                Assert.True(PluginFixture.WaitUntil(() => Iot.RefusedCommands.Contains("DriverScan")));
            }
            finally
            {
                // Removal uses the same operation type and source as the saved state.
                Store.RemoveCurrentAppStateAsync(EOperationType.SoftwareScan, EScanSource.DordeTor).Wait();
                Iot.PendingCommand = null;
            }
        }

        // ---- Run all ----

        [Fact]
        public void SystemOptimizationExecuteScanRunsTheRequestedTilesAndEndsWithTheResults()
        {
            // Unknown names no tile. The EnableUI message read next names DriverPack as both
            // TileName and EndTile, so DriverPack is the only tile run.
            var ack = Ask("SystemOptimization", "ExecuteScan", new { Component = new[] { "DriverPack", "Unknown" }, ParentPID = "4242", ParentWindowHandle = "0" }, "SystemOptimization", "ExecuteScan");
            Assert.True(ack.GetProperty("Status").GetBoolean());
            var tile = Next("InitTile", "EnableUI");
            Assert.Equal("DriverPack", Text(tile, "TileName"));
            Assert.Equal("DriverPack", Text(tile, "EndTile"));
            // The run-all itself holds no job state, so its tile's scan is not refused as busy.
            Assert.Equal(JsonValueKind.Null, Next("HardwareDiags", "RunDefaultStatus").GetProperty("ErrorDetails").ValueKind);
            // The run is expected to end with ScanResults; only the message's arrival is checked.
            Next("SystemOptimization", "ScanResults");
        }

        [Fact]
        public void SystemOptimizationExecuteScanIsRefusedWhileAUserJobRuns()
        {
            // A user-context job marked service-busy makes the plugin refuse the run-all with
            // Status false.
            var busy = new StateInfo { Context = ELaunchContext.User, OperationType = EOperationType.SoftwareScan, CurrentOwner = EScanSource.Iot, IsServiceBusy = true };
            Store.SaveCurrentAppStateAsync(busy).Wait();
            try
            {
                var ack = Ask("SystemOptimization", "ExecuteScan", new { Component = new[] { "DriverPack" } }, "SystemOptimization", "ExecuteScan");
                Assert.False(ack.GetProperty("Status").GetBoolean());
                // No tile may be enabled within 1 s of the refusal.
                Assert.Null(_plugin.Receive("InitTile", "EnableUI", timeoutMs: 1000));
            }
            finally
            {
                Store.RemoveCurrentAppStateAsync(EOperationType.SoftwareScan, EScanSource.Iot).Wait();
            }
        }

        // ---- Registration and My Account ----

        private static void SignIn(string token = "token-1")
        {
            // Only the account tokens are set; registration and contacts keep whatever they held.
            Store.MyAccount = new MyAccountDetails { AccessToken = token, IdToken = "id-" + token, RefereshToken = "refresh-" + token };
        }

        private static void SignOut()
        {
            // Account, registration and contacts are reset to empty objects rather than null,
            // which the tests treat as signed out and unregistered.
            Store.MyAccount = new MyAccountDetails();
            Store.Registration = new RegisterResponse();
            Store.Contacts = new List<CustomerContact>();
        }

        /// <summary>
        /// Email is built from the lower-cased first name, so the secondary contact gives the email
        /// that the GetContact test checks for.
        /// </summary>
        private static CustomerContact Contact(EContactType type, string firstName) => new CustomerContact
        {
            ContactType = type,
            FirstName = firstName,
            LastName = "Lane",
            Email = firstName.ToLowerInvariant() + "@example.com",
            ShippingAddress = new Address { Country = "840", City = "Austin", StateCode = "TX" },
        };

        [Fact]
        public void MyAccountLoginSignsInWithAnIssuedCodeAndFillsTheContactsRegistered()
        {
            // The code is added under the dictionary's lock, so the write cannot overlap code that
            // locks the same dictionary.
            lock (MyAccount.IssuedCodes)
            {
                MyAccount.IssuedCodes["code-1"] = new MyAccountDetails { AccessToken = "token-1", IdToken = "id-1", RefereshToken = "refresh-1" };
            }
            SignIn();
            try
            {
                var register = new { Country = "US", PrimaryFirstName = "Lois", PrimaryLasName = "Lane", City = "Austin", SecondaryFirstName = "Sam", SecondaryLastName = "Lane" };
                // Registering first gives Login the contacts it fills into its reply, and
                // asserting Status makes a failed registration stop the test here.
                Assert.True(Ask("Registration", "Register", register, "Registration", "Status").GetProperty("Status").GetBoolean());
                var reply = Ask("MyAccount", "Login", new { Code = "code-1", CodeVerifier = "verifier" }, "MyAccount", "Status");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                Assert.Equal("token-1", Text(reply, "AccessToken"));
                Assert.Equal("Lois", Text(reply, "PrimaryFirstName"));
                Assert.Equal("US", Text(reply, "Country"));
                Assert.Equal("Sam", Text(reply, "SecondaryFirstName"));
                Assert.Equal("true", Store.GetAppSettingsValueAsync(EAppSetting.IsMyAccountLoggedIn).Result);

                // The code is used up.
                reply = Ask("MyAccount", "Login", new { Code = "code-1", CodeVerifier = "verifier" }, "MyAccount", "Status");
                Assert.False(reply.GetProperty("Status").GetBoolean());
            }
            finally
            {
                SignOut();
                Store.DeleteDeploymentDetailsAsync(EAppSetting.IsMyAccountLoggedIn).Wait();
            }
        }

        [Fact]
        public void RegistrationRegisterRegistersASignedInUserAndStoresTheContacts()
        {
            var request = new { Country = "US", PrimaryFirstName = "Lois", PrimaryLasName = "Lane", PrimaryEmail1 = "lois@example.com", City = "Austin", SecondaryFirstName = "Sam" };
            var card = new CardDetails { ID = 8101, NotificationTypeId = 22 };
            Notifications.Cards.Add(card);
            try
            {
                // Before SignIn the same request is refused.
                var reply = Ask("Registration", "Register", request, "Registration", "Status");
                Assert.False(reply.GetProperty("Status").GetBoolean());

                SignIn();
                reply = Ask("Registration", "Register", request, "Registration", "Status");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                Assert.Equal(Store.Registration.RegistrationId, Text(reply, "RegistrationID"));
                // Only one contact is stored, although a secondary first name is sent.
                var contact = Assert.Single(Store.Contacts);
                Assert.Equal(("Lois", "Lane", "US"), (contact.FirstName, contact.LastName, contact.ShippingAddress.Country));
                // A successful registration marks the seeded card with NotificationTypeId 22 as
                // AlreadyCompleted.
                Assert.Equal(EActionTaken.AlreadyCompleted, card.Action);

                // A request missing most fields is refused on the Register ACK itself, and no
                // Status reply is awaited.
                var ack = Ask("Registration", "Register", new { PrimaryFirstName = "Lois" }, "Registration", "Register");
                Assert.False(ack.GetProperty("Status").GetBoolean());
            }
            finally
            {
                Notifications.Cards.Remove(card);
                SignOut();
            }
        }

        [Fact]
        public void SettingsGetContactAnswersTheStoredContacts()
        {
            // While signed out, GetContact answers Status false.
            var reply = Ask("Settings", "GetContact", null, "Settings", "GetContact");
            Assert.False(reply.GetProperty("Status").GetBoolean());

            SignIn();
            Store.Contacts = new List<CustomerContact> { Contact(EContactType.Primary, "Lois"), Contact(EContactType.Secondary, "Sam") };
            try
            {
                reply = Ask("Settings", "GetContact", null, "Settings", "GetContact");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                Assert.Equal("Lane", Text(reply, "PrimaryLasName"));
                Assert.Equal("US", Text(reply, "Country"));
                Assert.Equal("sam@example.com", Text(reply, "SecondaryEmail1"));
                Assert.Equal("token-1", Text(reply, "AccessToken"));
            }
            finally
            {
                SignOut();
            }
        }

        [Fact]
        public void SettingsUpdateContactUpdatesARegisteredUsersContacts()
        {
            SignIn();
            Store.Registration = new RegisterResponse { RegistrationId = "reg-1" };
            Store.Contacts = new List<CustomerContact> { Contact(EContactType.Primary, "Lois") };
            try
            {
                // PrimaryEmail2 and Address2 are sent as explicit JSON nulls, and the update still
                // succeeds.
                var reply = Ask("Settings", "UpdateContact", new { PrimaryFirstName = "Lana", PrimaryLasName = "Lang", PrimaryEmail2 = (string)null, Address2 = (string)null, Country = "US", SecondaryFirstName = "Sam" }, "Settings", "UpdateContactStatus");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                var contact = Assert.Single(Store.Contacts);
                Assert.Equal(("Lana", "Lang"), (contact.FirstName, contact.LastName));

                // A fresh sign-in with no registration id makes the update fail and leaves the
                // stored contact unchanged.
                SignIn("token-2");
                Store.Registration = new RegisterResponse();
                reply = Ask("Settings", "UpdateContact", new { PrimaryFirstName = "Kara" }, "Settings", "UpdateContactStatus");
                Assert.False(reply.GetProperty("Status").GetBoolean());
                Assert.Equal("Lana", Store.Contacts[0].FirstName);
            }
            finally
            {
                SignOut();
            }
        }

        [Fact]
        public void RegistrationDeRegisterClearsTheRegistration()
        {
            SignIn();
            Store.Registration = new RegisterResponse { RegistrationId = "reg-2" };
            Store.Contacts = new List<CustomerContact> { Contact(EContactType.Primary, "Lois") };
            try
            {
                var reply = Ask("Registration", "DeRegister", null, "Registration", "DeRegisterStatus");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                // Deregistration clears the registration id and every contact; a second request
                // then fails because nothing is registered.
                Assert.Null(Store.Registration.RegistrationId);
                Assert.Empty(Store.Contacts);

                reply = Ask("Registration", "DeRegister", null, "Registration", "DeRegisterStatus");
                Assert.False(reply.GetProperty("Status").GetBoolean());
            }
            finally
            {
                SignOut();
            }
        }

        [Fact]
        public void RegistrationValidateAddressAnswersTheCheckedAddressOnlyToASignedInUser()
        {
            var address = new { Address1 = "1 Main St", City = "Austin", Country = "US", Zipcode = "78701" };
            var reply = Ask("Registration", "ValidateAddress", address, "Registration", "ValidateAddressResponse");
            Assert.False(reply.GetProperty("Status").GetBoolean());

            SignIn();
            try
            {
                reply = Ask("Registration", "ValidateAddress", address, "Registration", "ValidateAddressResponse");
                Assert.True(reply.GetProperty("Status").GetBoolean());
                // Data is itself a JSON string, so it is parsed a second time.
                var checkedAddress = JsonDocument.Parse(Text(reply, "Data")).RootElement;
                Assert.Equal("1 Main St", checkedAddress.GetProperty("AddressLine1").GetString());
                // No state was sent, and the checked address is expected to carry NA as its
                // StateCode.
                Assert.Equal("NA", checkedAddress.GetProperty("StateCode").GetString());
            }
            finally
            {
                SignOut();
            }
        }
    }
}
