/*
 * Drives the plug-in's migration, compatibility, pairing, report, survey, reminder and pre-check
 * message handlers end to end. Each test sends a request through the shared PluginFixture and
 * asserts on the fields of the reply's MessageHeader. The constructor launches the data-migration
 * UI before every test and then clears the queue, so each test sees only its own traffic. Agents
 * fetched from HostAgents are cast to concrete types so that tests can set source profile, locale,
 * warranty, app settings and scheduler time directly. The compatibility and warranty tests put
 * back what they change in finally blocks.
 */
using System.Diagnostics;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// Tests in the "Plugin" collection share one fixture and xUnit runs them one after another.
    /// That matters here because they all read one message queue and change the same static agents.
    /// </summary>
    [Collection("Plugin")]
    public class MigrationTests
    {
        /// <summary>
        /// Send, Receive and Clear all act on this one fixture, so a reply left unread by one step
        /// can still be seen by a later Receive unless Clear is called.
        /// </summary>
        private readonly PluginFixture _plugin;

        /// <summary>
        /// These are resolved once for the class. The cast needs the registered agent to be exactly
        /// this type, or the type initializer throws. The concrete type exposes writable members
        /// such as Warranty, Device and Install.
        /// </summary>
        private static readonly StandInCentralDataStore DataStore = (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        /// <summary>
        /// SourceProfile and SourceLocale decide the compatibility replies. Tests reset them to the
        /// current user name and culture, which the first request of the compatibility test shows
        /// to be compatible.
        /// </summary>
        private static readonly StandInDataMigration DataMigration = (StandInDataMigration)HostAgents.Get(typeof(IDataMigration));

        private static readonly INotificationManager Notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));

        /// <summary>
        /// xUnit builds a new instance for every test, so this launch-and-clear sequence runs
        /// before each one.
        /// </summary>
        public MigrationTests(PluginFixture plugin)
        {
            _plugin = plugin;
            // The UI opens data migration first: that subscribes the plug-in to the agent's answers.
            _plugin.Clear();
            // Launching the UI is what subscribes the plug-in to the agent's answers, so it must
            // come before any test request.
            _plugin.Send("LaunchCDMUI", "Start");
            // The result is not asserted. If no PreCheckStatus arrives within 3 seconds, the test
            // simply goes on.
            _plugin.Receive("PreCheckUI", "PreCheckStatus", timeoutMs: 3000);
            // Clearing again drops the launch and pre-check messages so they cannot match a test's
            // later Receive.
            _plugin.Clear();
        }

        /// <summary>The next reply (not an acknowledgement) with the MessageID and Command.</summary>
        private JsonElement Reply(string messageId, string command, Func<JsonElement, bool> condition = null, int timeoutMs = 10000)
        {
            // Messages whose MetaData.MessageType is "ACK" are skipped, so the caller gets the
            // real answer. The optional condition narrows the match further, and the default wait
            // is 10 seconds.
            var reply = _plugin.Receive(messageId, command, m => m.GetProperty("MetaData").GetProperty("MessageType").GetString() != "ACK" && (condition == null || condition(m)), timeoutMs);
            // On timeout the failure names the channel, for example "no Migration/Status reply".
            Assert.True(reply.HasValue, $"no {messageId}/{command} reply");
            // Only MessageHeader is returned, so callers read Status, Progress and Message from it
            // directly.
            return reply.Value.GetProperty("MessageHeader");
        }

        /// <summary>
        /// GetProperty throws if the key is absent, so tests that expect a key to be missing use
        /// TryGetProperty instead.
        /// </summary>
        private static JsonElement Msg(JsonElement header, string key) => header.GetProperty("Message").GetProperty(key);

        /// <summary>
        /// Blocks on the scheduler agent's async check of whether the named job has scheduling
        /// criteria.
        /// </summary>
        private static bool IsScheduled(string job) => ((IScheduler)HostAgents.Get(typeof(IScheduler))).IsScheduledCriteriaAvailableAsync(job).Result;

        private void AssertGenericError()
        {
            // A malformed request, such as a missing payload or a bad flag, is answered on the
            // MigrationEventUI/Status channel rather than on the request's own channel.
            var error = Reply("MigrationEventUI", "Status");
            Assert.False(error.GetProperty("Status").GetBoolean());
            // The error code arrives as the string "2100", not as a number.
            Assert.Equal("2100", Msg(error, "ErrorCode").GetString());
        }

        private void AssertAckOnly(string messageId, string command)
        {
            // A command that is only acknowledged must produce some message on its own channel.
            _plugin.Send(messageId, command);
            // Receive has no ACK filter here, so the acknowledgement itself satisfies this check.
            Assert.NotNull(_plugin.Receive(messageId, command));
            // No generic error may follow within one second.
            Assert.Null(_plugin.Receive("MigrationEventUI", "Status", timeoutMs: 1000));
        }

        /// <summary>Starts a migration of the given number of settings and returns its id.</summary>
        private string StartMigration(int settings, bool reporting)
        {
            // Each user setting reports 10 bytes, so two settings sum to 20, as the summary test
            // expects. IsReportingEnabled is sent as the string "True" or "False".
            _plugin.Send("MigrationUI", "Start", new
            {
                UserSettings = Enumerable.Range(0, settings).Select(_ => new { DataTransferredInBytes = 10 }),
                CommonFileSelectionInfo = new { },
                DriveMappings = new object[0],
                DestinationDriveSpaceInfo = new { },
                IsReportingEnabled = reporting ? "True" : "False"
            });
            // The id is taken from the Migration/Status reply. Matching on channel and command
            // keeps the MigrationUI/Start reply from being taken instead.
            return Msg(Reply("Migration", "Status"), "MigrationId").GetString();
        }

        /// <summary>
        /// One agent state is checked at each step: compatible, profile mismatch only, then profile
        /// and locale both mismatched.
        /// </summary>
        [Fact]
        public void CompatibilityCheckMarksALocaleMismatchFailedAndNamesBothProfiles()
        {
            _plugin.Send("CompatibilityUI", "CompatibilityStatusDetails");
            var compatible = Reply("CompatibilityUI", "CompatibilityStatusDetails");
            Assert.True(compatible.GetProperty("Status").GetBoolean());
            // With matching profile and locale the message carries no errcategory key at all.
            Assert.False(compatible.GetProperty("Message").TryGetProperty("errcategory", out _));

            try
            {
                // A profile mismatch alone still leaves Status true. It only adds the category and
                // the names of the old and new profiles.
                DataMigration.SourceProfile = "olduser";
                _plugin.Send("CompatibilityUI", "CompatibilityStatusDetails");
                var profile = Reply("CompatibilityUI", "CompatibilityStatusDetails");
                Assert.True(profile.GetProperty("Status").GetBoolean());
                Assert.Equal("Profile", Msg(profile, "errcategory").GetString());
                Assert.Equal("olduser", Msg(profile, "oldPCProfile").GetString());
                Assert.Equal(Environment.UserName, Msg(profile, "newPCProfile").GetString());

                // The profile is still "olduser" here. Status turns false and the category reads
                // Locale, so the locale mismatch is the one reported.
                DataMigration.SourceLocale = "xx-XX";
                _plugin.Send("CompatibilityUI", "CompatibilityStatusDetails");
                var locale = Reply("CompatibilityUI", "CompatibilityStatusDetails");
                Assert.False(locale.GetProperty("Status").GetBoolean());
                Assert.Equal("Locale", Msg(locale, "errcategory").GetString());
                Assert.Equal("LocaleMismatch", Msg(locale, "key").GetString());
            }
            finally
            {
                // Runs even when an assertion fails, so later tests start from a compatible
                // source.
                DataMigration.SourceProfile = Environment.UserName;
                DataMigration.SourceLocale = System.Globalization.CultureInfo.CurrentCulture.Name;
            }
        }

        [Fact]
        public void ContinueCompatibilitySendsTheErrorsWhileOneIsUnprocessed()
        {
            try
            {
                // Both mismatches are set so the error list holds two entries.
                DataMigration.SourceProfile = "olduser";
                DataMigration.SourceLocale = "xx-XX";
                _plugin.Send("CompatibilityUI", "CompatibilityStatusDetails");
                // This reply is discarded; the request only makes the agent build its error list.
                Reply("CompatibilityUI", "CompatibilityStatusDetails");

                // The category is sent as "locale" yet reported back as "Locale" processed, so the
                // match ignores case.
                _plugin.Send("CompatibilityUI", "ContinueCompatibility", new { ErrorCategory = "locale" });
                // ToDictionary throws on a repeated category, so this also requires each category
                // to appear once.
                var errors = Msg(Reply("CompatibilityUI", "CompatibilityStatusDetails"), "CompatibilityErrorList").EnumerateArray()
                    .ToDictionary(e => e.GetProperty("ErrorCategory").GetString(), e => e.GetProperty("DisplayStatus").GetString());
                Assert.Equal("Processed", errors["Locale"]);
                Assert.Equal("Failure", errors["Profile"]);

                // With the last error processed nothing is left to send.
                _plugin.Send("CompatibilityUI", "ContinueCompatibility", new { ErrorCategory = "Profile" });
                // Null means no status-details reply besides the acknowledgement came within 1.5
                // seconds.
                Assert.Null(_plugin.Receive("CompatibilityUI", "CompatibilityStatusDetails", m => m.GetProperty("MetaData").GetProperty("MessageType").GetString() != "ACK", 1500));

                // A ContinueCompatibility with no payload is a malformed request.
                _plugin.Send("CompatibilityUI", "ContinueCompatibility");
                AssertGenericError();
            }
            finally
            {
                DataMigration.SourceProfile = Environment.UserName;
                DataMigration.SourceLocale = System.Globalization.CultureInfo.CurrentCulture.Name;
            }
        }

        [Fact]
        public void CancelCompatibilityIsAcknowledged() => AssertAckOnly("CompatibilityUI", "CancelCompatibility");

        [Fact]
        public void ContinueEventStatusIsAcknowledged() => AssertAckOnly("MigrationEventUI", "ContinueEventStatus");

        [Fact]
        public void VerificationCodeRequestGivesTheCodeForm()
        {
            _plugin.Send("PairingUI", "CDMVerificationCodeRequest");
            var form = Reply("PairingUI", "CDMVerificationCodeRequest");
            // The form tells the UI the code must be exactly six digits.
            Assert.Equal("^[0-9]{6}$", Msg(form, "ValidationRegEx").GetString());
            Assert.Equal(6, Msg(form, "VerificationCodeLength").GetInt32());
        }

        [Fact]
        public void AVerificationCodeOfTheFormPairsAndAnotherIsRefused()
        {
            // "123456" matches ^[0-9]{6}$, so pairing succeeds and names this machine as the
            // paired PC.
            _plugin.Send("PairingUI", "VerificationCodeResponse", new { VerificationCode = "123456" });
            var paired = Reply("PairingUI", "PairingConfirmation");
            Assert.Equal("Paired", Msg(paired, "PairingStatus").GetString());
            Assert.Equal(Environment.MachineName, Msg(paired, "HostnameOfPairedPC").GetString());

            _plugin.Send("PairingUI", "VerificationCodeResponse", new { VerificationCode = "12ab" });
            // A code that fails the pattern is answered on the request-form command again,
            // carrying FailureCode 1 and category General.
            var refused = Reply("PairingUI", "CDMVerificationCodeRequest");
            Assert.False(refused.GetProperty("Status").GetBoolean());
            Assert.Equal(1, Msg(refused, "FailureCode").GetInt32());
            Assert.Equal("General", Msg(refused, "ErrorCategory").GetString());

            // No payload at all gives the generic error instead.
            _plugin.Send("PairingUI", "VerificationCodeResponse");
            AssertGenericError();
        }

        [Fact]
        public void MigrationInfoInitReportsProgressThenTheUserAccounts()
        {
            _plugin.Send("MigrationInfoUI", "Init");
            // Init answers twice: an InitStatus at 50 of 100, then Details.
            var progress = Reply("MigrationInfoUI", "InitStatus").GetProperty("Progress");
            Assert.Equal(50, progress.GetProperty("CurrValue").GetInt32());
            Assert.Equal(100, progress.GetProperty("MaxValue").GetInt32());
            var details = Reply("MigrationInfoUI", "Details");
            // Contains is used rather than Equal because other accounts may be listed too.
            Assert.Contains(Environment.UserName, Msg(details, "UserAccounts").EnumerateArray().Select(a => a.GetString()));
        }

        [Fact]
        public void FolderTreeDetailsListsSubfoldersOrTheFailure()
        {
            // A fresh temporary folder with exactly two subfolders, "a" and "b".
            string root = Directory.CreateTempSubdirectory("migration").FullName;
            Directory.CreateDirectory(Path.Combine(root, "a"));
            Directory.CreateDirectory(Path.Combine(root, "b"));

            _plugin.Send("MigrationInfoUI", "FolderTreeDetails", new { FolderTreeDetailsMessage = new[] { root } });
            // The reply order is not checked, so the names are sorted before comparing.
            var tree = Msg(Reply("MigrationInfoUI", "FolderTreeDetailsResponse"), "FolderTreeDetails").EnumerateArray().Select(f => f.GetString()).OrderBy(f => f);
            Assert.Equal(new[] { Path.Combine(root, "a"), Path.Combine(root, "b") }, tree);

            // A path that does not exist gives FailureCode "3" and omits the FolderTreeDetails
            // key.
            _plugin.Send("MigrationInfoUI", "FolderTreeDetails", new { FolderTreeDetailsMessage = new[] { Path.Combine(root, "gone") } });
            var failure = Reply("MigrationInfoUI", "FolderTreeDetailsResponse");
            Assert.Equal("3", Msg(failure, "FailureCode").GetString());
            Assert.False(failure.GetProperty("Message").TryGetProperty("FolderTreeDetails", out _));

            _plugin.Send("MigrationInfoUI", "FolderTreeDetails");
            AssertGenericError();
            // Removes the temporary tree and its subfolders.
            Directory.Delete(root, true);
        }

        [Fact]
        public void EstimatedTimeGivesATransferSpeed()
        {
            _plugin.Send("MigrationInfoUI", "GetEstimatedTime");
            // The answer comes on the Migration channel, not on MigrationInfoUI, as a positive
            // number.
            Assert.True(Msg(Reply("Migration", "EstimatedTimeResponse"), "EstimatedDetails").GetDouble() > 0);
        }

        [Fact]
        public void SetDriveMappingIsConfirmedAndNeedsTheMappings()
        {
            // A single empty mapping object is enough for the request to be accepted.
            _plugin.Send("MigrationInfoUI", "SetDriveMapping", new { DriveMappings = new object[] { new { } } });
            // This has no ACK filter, so the first message on the channel must itself be the
            // ApplicationMessage. Value throws if nothing arrived.
            var reply = _plugin.Receive("MigrationInfoUI", "SetUpdatedDriveMapping");
            Assert.Equal("ApplicationMessage", reply.Value.GetProperty("MetaData").GetProperty("MessageType").GetString());

            _plugin.Send("MigrationInfoUI", "SetDriveMapping");
            AssertGenericError();
        }

        [Fact]
        public void RecalculateSpaceAnswersTheMappingsAndRejectsABadFlag()
        {
            // The keys go out exactly as written. DriveMappings holds two entries so the echoed
            // count can be checked.
            var request = new Dictionary<string, object>
            {
                ["SelectedCommonFiles"] = new object[0], ["UnCheckedFolders"] = new object[0], ["DriveMappings"] = new object[] { new { }, new { } },
                ["DestinationDriveSpaceInfo"] = new { }, ["IsDestinationDriveSpaceInfoRequest"] = "TRUE"
            };
            _plugin.Send("MigrationInfoUI", "RecalculateSpaceInformation", request);
            var reply = Reply("MigrationInfo", "RecalculateSpaceInformationResponse");
            Assert.Equal(2, Msg(reply, "DriveMappings").GetArrayLength());
            // Progress reaches its end value of 100 in the single reply.
            Assert.Equal(100, reply.GetProperty("Progress").GetProperty("CurrValue").GetInt32());

            // The flag is accepted as "TRUE", but "yes" makes the whole request malformed.
            request["IsDestinationDriveSpaceInfoRequest"] = "yes";
            _plugin.Send("MigrationInfoUI", "RecalculateSpaceInformation", request);
            AssertGenericError();
        }

        [Fact]
        public void MigrationStartResetsTheRemindersAndReportsToCompletion()
        {
            // The reminder flag is preset so the test can see Start reset it.
            DataStore.SaveAppSettingValueAsync(EAppSetting.IsMigrationRemindMeLaterClicked, "TRUE").Wait();
            _plugin.Send("MigrationUI", "Start", new
            {
                UserSettings = new[] { new { DataTransferredInBytes = 10 } }, CommonFileSelectionInfo = new { }, DriveMappings = new object[0],
                DestinationDriveSpaceInfo = new { }, IsReportingEnabled = "false"
            });
            // Start answers in order: MigrationUI/Start naming the category, then
            // Migration/Status, then CompleteOnTarget.
            Assert.Equal("UserSettings", Msg(Reply("MigrationUI", "Start"), "MigrationCategory").GetString());
            var status = Reply("Migration", "Status");
            Assert.Equal(100, status.GetProperty("Progress").GetProperty("MaxValue").GetInt32());
            Assert.True(Msg(Reply("Migration", "CompleteOnTarget"), "IsSuccess").GetBoolean());
            // The reset value is the lower-case string "false".
            Assert.Equal("false", DataStore.GetAppSettingsValueAsync(EAppSetting.IsMigrationRemindMeLaterClicked).Result);

            // UserSettings alone, without the other fields, is treated as malformed.
            _plugin.Send("MigrationUI", "Start", new { UserSettings = new object[0] });
            AssertGenericError();
        }

        [Fact]
        public void MigrationStopAndCancelAreAnswered()
        {
            _plugin.Send("MigrationUI", "Stop");
            // Stop is answered on its own channel with MessageType "Event". Value throws if no
            // message came.
            Assert.Equal("Event", _plugin.Receive("MigrationUI", "Stop").Value.GetProperty("MetaData").GetProperty("MessageType").GetString());
            _plugin.Send("MigrationUI", "Cancel");
            Assert.True(Reply("MigrationUI", "Cancel").GetProperty("Status").GetBoolean());
        }

        [Fact]
        public void ViewDashboardShowsARecordedMigration()
        {
            // Three settings with reporting on, so the dashboard counts 3 successes and a report
            // file is written.
            string id = StartMigration(3, reporting: true);
            _plugin.Send("MigrationUI", "ViewDashboard", new { migrationId = id });
            var dashboard = Reply("MigrationUI", "ViewDashboard");
            Assert.Equal(Environment.MachineName, Msg(dashboard, "sourcePC").GetString());
            Assert.Equal(3, Msg(dashboard, "userSettings").GetProperty("SuccessSettingsCount").GetInt32());
            Assert.True(File.Exists(Msg(dashboard, "migrationReport").GetProperty("Path").GetString()));

            // An id with no recorded migration gives the generic error.
            _plugin.Send("MigrationUI", "ViewDashboard", new { migrationId = "unknown" });
            AssertGenericError();
        }

        [Fact]
        public void ViewSummaryReportsAMigrationAndNeedsItsId()
        {
            // Two settings of 10 bytes each, so the summary's DataTransferredInBytes is 2 × 10 =
            // 20.
            string id = StartMigration(2, reporting: false);
            _plugin.Send("MigrationUI", "ViewSummary", new { migrationId = id });
            var summary = Reply("Migration", "ReportResponse");
            Assert.Equal(Environment.MachineName, Msg(summary, "MigrationFrom").GetString());
            Assert.Equal(20, Msg(summary, "UserSettings").GetProperty("DataTransferredInBytes").GetInt32());

            _plugin.Send("MigrationUI", "ViewSummary");
            AssertGenericError();
        }

        [Fact]
        public void ViewDetailReportAsksForSettingsAndCommonFolders()
        {
            // One setting, so SummaryData.userSettings is 1.
            string id = StartMigration(1, reporting: false);
            _plugin.Send("MigrationUI", "ViewDetailReport", new { migrationId = id });
            var report = Reply("Migration", "DetailedReport");
            Assert.Equal(id, Msg(report, "migrationId").GetString());
            Assert.Equal(1, Msg(report, "SummaryData").GetProperty("userSettings").GetInt32());
            Assert.True(Msg(report, "SummaryData").TryGetProperty("commonFolder", out _));
            // The top level of the tree is the three fixed categories, in this order.
            Assert.Equal(new[] { "UserSettings", "Common", "Skipped" }, Msg(report, "FolderTreeDetails").EnumerateArray().Select(c => c.GetString()));
        }

        [Fact]
        public void ExpandDetailReportTreeListsTheRootsSubfolders()
        {
            string root = Directory.CreateTempSubdirectory("migration").FullName;
            Directory.CreateDirectory(Path.Combine(root, "docs"));
            // The category is sent under both spellings, together with the root folder to expand.
            _plugin.Send("MigrationUI", "ExpandDetailReportTree", new Dictionary<string, object> { ["category"] = "Common", ["RootDirectory"] = root, ["Category"] = "Common" });
            var report = Reply("Migration", "DetailedReport");
            Assert.Equal("Common", Msg(report, "SummaryData").GetProperty("category").GetString());
            // "docs" is the root's only subfolder, so it is the first entry.
            Assert.Equal(Path.Combine(root, "docs"), Msg(report, "FolderTreeDetails")[0].GetString());

            // Without RootDirectory the request is malformed.
            _plugin.Send("MigrationUI", "ExpandDetailReportTree", new { category = "Common" });
            AssertGenericError();
            Directory.Delete(root, true);
        }

        [Fact]
        public void FeedbackIsWrittenOnOneLineIntoTheLatestSurvey()
        {
            // Saving a survey first creates a file with session "migration", rating 1 and empty
            // feedback for FeedbackSubmit to update.
            _plugin.Send("Survey", "SaveSurveyDetails", new { SessionId = "migration", Rating = "1", Feedback = "" });
            Assert.NotNull(_plugin.Receive("Survey", "SaveSurveyDetails"));
            // The description holds CR, LF and a tab, which the written feedback must not keep.
            _plugin.Send("Migration", "FeedbackSubmit", new { StarRating = "4", Description = "fast\r\nand\tgood" });
            Assert.NotNull(_plugin.Receive("Migration", "FeedbackSubmit"));

            // Reads the newest file by CreationTime under ProgramDataDir\logs\Survey. First throws
            // if the folder is empty.
            string Latest() => File.ReadAllText(new DirectoryInfo(Path.Combine(DataStore.Install.ProgramDataDir, "logs", "Survey")).GetFiles().OrderByDescending(f => f.CreationTime).First().FullName);
            // The feedback is written after the acknowledgement.
            PluginFixture.WaitUntil(() => Latest().Contains("fastandgood"), 10000);
            // The file is read again once it holds the feedback, so the parse sees the updated
            // content.
            var survey = JsonDocument.Parse(Latest()).RootElement;
            Assert.Equal("4", survey.GetProperty("Rating").GetString());
            // "fast\r\nand\tgood" loses its control characters and becomes "fastandgood". The
            // rating changes from 1 to 4 while the session id is kept.
            Assert.Equal("fastandgood", survey.GetProperty("Feedback").GetString());
            Assert.Equal("migration", survey.GetProperty("SessionId").GetString());
        }

        /// <summary>Fires the scheduler as its clock would at the job's due time, and returns whether the notification was then shown.</summary>
        private static bool ShownWhenDue(string job, ENotificationName reminder)
        {
            var scheduler = (StandInScheduler)HostAgents.Get(typeof(IScheduler));
            // DueTime returns a nullable value, so Value throws if the job has no due time. The
            // jobs are then raised at exactly that time.
            scheduler.RaiseDueJobs(scheduler.DueTime(job).Value);
            // Polls with the fixture's default wait until the agent holds details for that
            // notification.
            return PluginFixture.WaitUntil(() => Notifications.GetWacNotificationDetailsAsync(reminder).Result != null);
        }

        [Fact]
        public void RemindMeLaterSchedulesTheReminderThatIsShownOnce()
        {
            string job = EScheulerJobEventName.MigrationEventNotification.ToString();
            // Deleting any earlier notification keeps a leftover one from satisfying ShownWhenDue.
            Notifications.DeleteNotificationAsync(ENotificationName.DataMigrationRemindLaterDesktopNotification).Wait();
            _plugin.Send("MigrationEntitlementUI", "RemindMeLater");
            Assert.NotNull(_plugin.Receive("MigrationEntitlementUI", "RemindMeLater"));
            // The wait's result is ignored; the next line asserts the schedule itself.
            PluginFixture.WaitUntil(() => DataStore.GetAppSettingsValueAsync(EAppSetting.IsMigrationRemindMeLaterClicked).Result == "TRUE" && IsScheduled(job), 10000);
            Assert.True(IsScheduled(job));

            // At the job's time the reminder is shown, and its mark cleared so that it is shown once.
            Assert.True(ShownWhenDue(job, ENotificationName.DataMigrationRemindLaterDesktopNotification));
            // Showing the reminder resets its flag to "false", so it is not shown again.
            Assert.True(PluginFixture.WaitUntil(() => DataStore.GetAppSettingsValueAsync(EAppSetting.IsMigrationRemindMeLaterClicked).Result == "false"));
        }

        [Fact]
        public void EraseRemindMeLaterSchedulesTheEraseReminder()
        {
            string job = EScheulerJobEventName.EraseEventNotification.ToString();
            // Same sequence as the migration reminder, using the erase job, notification and flag.
            Notifications.DeleteNotificationAsync(ENotificationName.DataMigrationEraseLaterDesktopNotification).Wait();
            _plugin.Send("MigrationEntitlementUI", "EraseRemindMeLater");
            Assert.NotNull(_plugin.Receive("MigrationEntitlementUI", "EraseRemindMeLater"));
            PluginFixture.WaitUntil(() => DataStore.GetAppSettingsValueAsync(EAppSetting.EraseRemindMeLaterClicked).Result == "TRUE" && IsScheduled(job), 10000);
            Assert.True(IsScheduled(job));

            Assert.True(ShownWhenDue(job, ENotificationName.DataMigrationEraseLaterDesktopNotification));
            // The erase flag is also reset to "false" once its reminder has been shown.
            Assert.True(PluginFixture.WaitUntil(() => DataStore.GetAppSettingsValueAsync(EAppSetting.EraseRemindMeLaterClicked).Result == "false"));
        }

        [Fact]
        public void CloseApplicationsReportsTheOnesStillRunning()
        {
            // The test's own process is certainly running, so it must be reported back.
            string running = Process.GetCurrentProcess().ProcessName;
            _plugin.Send("PreCheckExtendedUI", "CloseApplications", new { required = new[] { running, "no-such-application" }, userSettings = new object[0] });
            var reply = Reply("PreCheckExtendedUI", "CloseApplicationsResponse");
            Assert.False(Msg(reply, "IsSuccess").GetBoolean());
            // Only the running name is listed; the unknown name is dropped.
            Assert.Equal(new[] { running }, Msg(reply, "ApplicationsList").EnumerateArray().Select(a => a.GetString()));
            Assert.Equal("Application", Msg(reply, "Error").GetString());

            // A null userSettings is accepted. With nothing running, the reply succeeds and has no
            // Error key.
            _plugin.Send("PreCheckExtendedUI", "CloseApplications", new { required = new[] { "no-such-application" }, userSettings = (object)null });
            reply = Reply("PreCheckExtendedUI", "CloseApplicationsResponse");
            Assert.True(Msg(reply, "IsSuccess").GetBoolean());
            Assert.False(reply.GetProperty("Message").TryGetProperty("Error", out _));

            // Leaving out required makes the request malformed.
            _plugin.Send("PreCheckExtendedUI", "CloseApplications", new { userSettings = new object[0] });
            AssertGenericError();
        }

        [Fact]
        public void WarrantyBannerShowsOnlyForAWarrantyEndingWithinSixtyDays()
        {
            // Saves the original values so the finally block can put them back.
            var (warranty, endOfLife) = (DataStore.Warranty, DataStore.Device.SystemEndOfLife);
            bool Banner(int expiresInDays)
            {
                // Keeps the saved warranty status and moves only the expiry date relative to now.
                DataStore.Warranty = new WarrantyDetails { Status = warranty.Status, ExpiryDate = DateTime.Now.AddDays(expiresInDays) };
                _plugin.Send("UIEntitlement", "GetBannerDetails");
                return Msg(Reply("UIEntitlement", "GetBannerDetailsResponse"), "WarrantyBanner").GetBoolean();
            }
            try
            {
                // Puts end of life 400 days out, so that only the warranty expiry changes between
                // the two calls.
                DataStore.Device.SystemEndOfLife = DateTimeOffset.UtcNow.AddDays(400).ToUnixTimeSeconds();
                // Within the sixty-day window, 45 days shows the banner and 90 days does not.
                Assert.True(Banner(45));
                Assert.False(Banner(90));
            }
            finally
            {
                (DataStore.Warranty, DataStore.Device.SystemEndOfLife) = (warranty, endOfLife);
            }
        }

        [Fact]
        public void InstallApplicationsAnswersWithTheOutcomeInTheMessage()
        {
            // The command name is used exactly as the handler expects it.
            _plugin.Send("PreCheckExtendedUI", "InstallApllications", new { userSettings = new object[0] });
            var reply = Reply("PreCheckExtendedUI", "InstallApllicationsResponse");
            // The header Status is false while the Message's IsSuccess is true, so the outcome has
            // to be read from the message.
            Assert.False(reply.GetProperty("Status").GetBoolean());
            Assert.True(Msg(reply, "IsSuccess").GetBoolean());

            // Without userSettings the request is malformed.
            _plugin.Send("PreCheckExtendedUI", "InstallApllications");
            AssertGenericError();
        }
    }
}
