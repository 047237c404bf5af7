/*
 * Exercises the calls the host makes on the plug-in object, the host and scheduler events it
 * subscribes to, internal requests routed through its MessageRouter, and the plug-in's local web
 * server. Tests reach agents through HostAgents or the plug-in's DependencyContainer and seed
 * state there. They then wait for redirects sent to the UI under UIInstance, or for settings and
 * scheduled jobs to change. Many effects happen in background flows, so tests poll with
 * PluginFixture.WaitUntil before asserting. Scheduled jobs are fired with RaiseWhenRegistered, so
 * the event is raised once the plug-in has subscribed to it. Tests that seed the store or agents
 * remove what they added, mostly in finally blocks.
 */
using System.Net;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using ApplicationConstants = Torritix.DordeTor.Client.Plugin.UICore.Utilities.ApplicationConstants;
using Torritix.DordeTor.Client.Utilities;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// The surface the host itself calls on the plug-in (IUIPlugin), the host events it registers for,
    /// its internal requests and the web server's other paths.
    /// </summary>
    [Collection("Plugin")]
    public class HostTests
    {
        private readonly PluginFixture _plugin;

        public HostTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Looked up on each use and cast to the concrete store so tests can reach members such as
        /// CleanFiles and IsUIConnected; the cast throws if another store is registered.
        /// </summary>
        private static StandInCentralDataStore Store => (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        /// <summary>
        /// The host's scheduler, queried directly to see which jobs the plug-in has scheduled or
        /// unscheduled.
        /// </summary>
        private static IScheduler Scheduler => (IScheduler)HostAgents.Get(typeof(IScheduler));

        /// <summary>
        /// GetAwaiter().GetResult() waits synchronously and rethrows the task's own exception
        /// rather than an AggregateException.
        /// </summary>
        private static bool IsScheduled(string job) => Scheduler.IsScheduledCriteriaAvailableAsync(job).GetAwaiter().GetResult();

        private static string Setting(EAppSetting setting) => Store.GetAppSettingsValueAsync(setting).GetAwaiter().GetResult();

        /// <summary>
        /// Waits for a Redirect under the UIInstance id whose Message.Action equals the given
        /// action, passing over other redirects; the result is null when none arrives in time.
        /// </summary>
        private JsonElement? Redirect(string action, int timeoutMs = 10000) =>
            _plugin.Receive("UIInstance", "Redirect", m => m.GetProperty("MessageHeader").GetProperty("Message").GetProperty("Action").GetString() == action, timeoutMs);

        /// <summary>
        /// Reads the redirect's Message.Source; .Value throws if the redirect is null, which fails
        /// the test at this point.
        /// </summary>
        private static string Source(JsonElement? redirect) => redirect.Value.GetProperty("MessageHeader").GetProperty("Message").GetProperty("Source").GetString();

        /// <summary>Runs the test body once the data store reports the fixture's UI connected.</summary>
        private static async Task WithUIConnected(Func<Task> body)
        {
            // Asserting the wait result fails the test at once when the UI is not connected,
            // instead of it timing out later while waiting for a redirect.
            Assert.True(PluginFixture.WaitUntil(() => Store.IsUIConnected));
            await body();
        }

        [Fact]
        public async Task LaunchArgumentsForTheHostSayTheUIIsConnectedAndOpenNoSecondWebSocket()
        {
            // The fixture's UI is already connected over its socket, so the launch arguments
            // report IsUIConnected and leave WSPort null.
            Assert.True(PluginFixture.WaitUntil(() => Store.IsUIConnected));
            var launchArgs = JsonDocument.Parse(await _plugin.Plugin.GetLaunchArgumentsAsync(new ClientRequest())).RootElement;
            Assert.True(launchArgs.GetProperty("IsUIConnected").GetBoolean());
            Assert.Equal(JsonValueKind.Null, launchArgs.GetProperty("WSPort").ValueKind);
        }

        [Fact]
        public async Task PluginNamesItselfAsTheUIService()
        {
            // The plug-in reports itself as the UI service, with a fixed plug-in GUID, and
            // enabled.
            Assert.Equal(EServiceType.UI, await _plugin.Plugin.GetServiceTypeAsync());
            var info = _plugin.Plugin.GetAgentPluginInfo();
            Assert.Equal(new Guid("73bc2b08-24b1-4c6b-b4fc-2fe2d110ae84"), info.PluginGuid);
            Assert.True(info.PluginEnabled);
        }

        [Fact]
        public async Task RestartUIIsAcknowledgedToTheUI()
        {
            _plugin.Clear();
            // A host-initiated restart is expected to reach the UI as an ACK under Terminate and
            // RestartUI.
            await _plugin.Plugin.RestartUIAsync();
            var ack = _plugin.Receive("Terminate", "RestartUI");
            Assert.NotNull(ack);
            Assert.Equal("ACK", ack.Value.GetProperty("MetaData").GetProperty("MessageType").GetString());
        }

        [Fact]
        public async Task CloseUITellsTheUIToClose()
        {
            _plugin.Clear();
            // CloseUIAsync is expected to send the UI a ForceClose message with command UI.
            await _plugin.Plugin.CloseUIAsync();
            Assert.NotNull(_plugin.Receive("ForceClose", "UI"));
        }

        [Fact]
        public async Task NotifyCompletes()
        {
            var notify = _plugin.Plugin.NotifyAsync(new BaseCommand { MessageId = "Any" });
            // WhenAny returns the notify task itself only if it finishes within the 5 s delay;
            // otherwise it returns the delay task and Assert.Same fails.
            Assert.Same(notify, await Task.WhenAny(notify, Task.Delay(5000)));
        }

        [Fact]
        public async Task SettingsChangesReachTheirSubscribers()
        {
            // The handlers record what they receive; starting from null lets the asserts tell a
            // missed event from a delivered one.
            bool? privacy = null;
            Proxy proxy = null;
            IList<ScheduleScan> scans = null;
            _plugin.Plugin.OnPrivacySettingsChanged += (_, value) => privacy = value;
            _plugin.Plugin.OnProxySettingsChanged += (_, value) => proxy = value;
            _plugin.Plugin.OnScheduleScanSettingsChanged += (_, value) => scans = value;

            var newProxy = new Proxy();
            var newScans = new List<ScheduleScan> { new ScheduleScan() };
            await _plugin.Plugin.RaisePrivacySettingsChangedEventAsync(true);
            await _plugin.Plugin.RaiseProxySettingsChangedEventAsync(newProxy);
            await _plugin.Plugin.RaiseScheduleScanSettingsChangedEventAsync(newScans);

            Assert.True(privacy);
            // Same checks that the very objects passed to the Raise methods reach the subscribers.
            Assert.Same(newProxy, proxy);
            Assert.Same(newScans, scans);
        }

        [Fact]
        public async Task IotRemoteActionOpensThePageTheNotificationNamed()
        {
            var iot = (StandInIotPlugin)HostAgents.Get(typeof(IIotPlugin));
            _plugin.Clear();
            // PendingCommand is the command the IoT agent reports for the pending action; here it
            // names the Drivers page.
            iot.PendingCommand = "Drivers";
            await WithUIConnected(async () =>
            {
                // The flow succeeds and redirects the connected UI to Drivers with source
                // StartIotAction.
                Assert.True(await _plugin.Plugin.InitiateIotRemoteActionFlowAsync());
                Assert.Equal("StartIotAction", Source(Redirect("Drivers")));
            });
            // Cleared before the second call, so the flow finds no page to open.
            iot.PendingCommand = null;

            // With no page recorded for the click, nothing is opened and the flow still succeeds.
            Assert.True(await _plugin.Plugin.InitiateIotRemoteActionFlowAsync());
        }

        [Fact]
        public async Task IotResponseToARecentNotificationClickOpensTheAcceptedCommandsPage()
        {
            var iot = (StandInIotPlugin)HostAgents.Get(typeof(IIotPlugin));
            // A click stamped five minutes ago makes IotResponseEvent store an IotRequestId, which
            // the test then answers.
            await Store.SaveAppSettingValueAsync(EAppSetting.IotNotificationClickTimeStamp, DateTime.Now.AddMinutes(-5).ToUnixTimeStamp().ToString());
            _plugin.Plugin.IotResponseEvent();
            string requestId = Setting(EAppSetting.IotRequestId);
            Assert.NotNull(requestId);

            _plugin.Clear();
            iot.PendingCommand = "HardwareScan";
            await WithUIConnected(async () =>
            {
                // Responding to that request id with the pending HardwareScan command is expected
                // to redirect the UI with source IOT.
                await iot.Respond(requestId);
                Assert.Equal("IOT", Source(Redirect("HardwareScan")));
            });
            // Removes the click timestamp so it does not register requests in later tests.
            await Store.DeleteDeploymentDetailsAsync(EAppSetting.IotNotificationClickTimeStamp);
        }

        [Fact]
        public async Task IotNotificationClickOlderThanTwoHoursRegistersNoRequest()
        {
            // Clearing any earlier request id first means a null afterwards shows this call stored
            // none.
            await Store.DeleteDeploymentDetailsAsync(EAppSetting.IotRequestId);
            // Three hours is past the two-hour window, so the click no longer counts.
            await Store.SaveAppSettingValueAsync(EAppSetting.IotNotificationClickTimeStamp, DateTime.Now.AddHours(-3).ToUnixTimeStamp().ToString());
            try
            {
                _plugin.Plugin.IotResponseEvent();
                Assert.Null(Setting(EAppSetting.IotRequestId));
            }
            finally
            {
                await Store.DeleteDeploymentDetailsAsync(EAppSetting.IotNotificationClickTimeStamp);
            }
        }

        [Fact]
        public async Task HardwareDiagnosticsFromTheHostSendTheConnectedUIToListen()
        {
            _plugin.Clear();
            await WithUIConnected(async () =>
            {
                // The host call is expected to redirect the connected UI with action None and
                // source SelfInitiated. It also keeps the toolkit request id ttk-1 in the static
                // HardwareDiagsUtility arguments.
                await _plugin.Plugin.RunHardwareDiagnosticsAsync("memory.xml", "ttk-1");
                Assert.Equal("SelfInitiated", Source(Redirect("None")));
                Assert.Equal("ttk-1", Torritix.DordeTor.Client.DiagsHelper.HardwareDiagsUtility.TechnicianToolkitArgs.RequestId);
            });
        }

        [Fact]
        public async Task UIActiveStopsTheTakeOverAndOpensThePageOfTheNotification()
        {
            var notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));
            // Processing LowDiskSpace yields the shown notification whose QueueId the UIActive
            // message carries.
            var shown = await notifications.ProcessNotificationAsync(ENotificationName.LowDiskSpace);
            _plugin.Clear();
            await _plugin.Plugin.SendMessageToUIAsync("UIActive", shown.QueueId.ToString());
            // The takeover stop is allowed up to 15 s; after it a redirect named after the
            // notification is expected.
            Assert.NotNull(Redirect("StopTakeOverNotification", 15000));
            Assert.NotNull(Redirect(nameof(ENotificationName.LowDiskSpace)));
        }

        [Fact]
        public async Task MicroSurveyWithARatingIsWrittenForUpload()
        {
            string folder = Path.Combine(Store.Install.ProgramDataDir, "logs", "Survey");
            // Files already present are remembered so the one new file written by this call can be
            // picked out.
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder).ToHashSet() : new HashSet<string>();

            string pageViews = Path.Combine(FolderPath.GetFolderPath(EFeaurePath.SADataPath, Store.Install.ProgramDataDir), ClickFeedUtility.PageViewFileName);
            // Deleting the page-view log first leaves it holding only the line this call writes.
            File.Delete(pageViews);

            // The arguments are the page-view JSON array, a value the survey does not record,
            // rating 4 and feedback good.
            await _plugin.Plugin.SaveAndUploadMicroSurveyDetailsAsync("[{\"page\":\"Survey\"}]", "ignored", "4", "good");

            Assert.Equal("true", Setting(EAppSetting.IsMicroSurveyDetailsAvailable));
            var written = Assert.Single(Directory.GetFiles(folder), f => !before.Contains(f));
            var survey = JsonDocument.Parse(File.ReadAllText(written)).RootElement;
            Assert.Equal("4", survey.GetProperty("Rating").GetString());
            Assert.Equal("good", survey.GetProperty("Feedback").GetString());
            // The written survey carries the plug-in's own SessionId, not any value passed in.
            Assert.Equal(ApplicationConstants.SessionId, survey.GetProperty("SessionId").GetString());
            // Each page-view entry is written with a lowercase sessionid field added.
            var pageView = JsonDocument.Parse(File.ReadAllLines(pageViews).Single()).RootElement;
            Assert.Equal("Survey", pageView.GetProperty("page").GetString());
            Assert.Equal(ApplicationConstants.SessionId, pageView.GetProperty("sessionid").GetString());

            // Null page views with an empty rating and feedback reset the availability flag to
            // "false".
            await _plugin.Plugin.SaveAndUploadMicroSurveyDetailsAsync(null, null, "", "");
            Assert.Equal("false", Setting(EAppSetting.IsMicroSurveyDetailsAvailable));
        }

        [Fact]
        public async Task HistorySummaryCountsTheSpaceRecoveredInNinetyDays()
        {
            // Only the clean from yesterday falls inside 90 days. Its 1500 MB is reported as "1.50
            // GB", so 1500 / 1000 = 1.50. The 7000 MB clean from 100 days ago is left out. IDs
            // 9001 and 9002 let the finally block remove exactly these entries.
            var cleanFile = new CleanFile { Id = 9001, ScanType = "Fix", Status = "Success", ScanSource = "UI", ModifiedTime = DateTime.Now.AddDays(-1).ToUnixTimeStamp(), RecoveredStorageInMB = 1500 };
            var old = new CleanFile { Id = 9002, ScanType = "Fix", Status = "Success", ScanSource = "UI", ModifiedTime = DateTime.Now.AddDays(-100).ToUnixTimeStamp(), RecoveredStorageInMB = 7000 };
            Store.CleanFiles.Add(cleanFile);
            Store.CleanFiles.Add(old);
            try
            {
                var summary = await _plugin.Plugin.Get90DayHistorySummaryAsync();
                Assert.Equal("1.50 GB", summary.SpaceRecovered.Optimized);
            }
            finally
            {
                Store.CleanFiles.Remove(cleanFile);
                Store.CleanFiles.Remove(old);
            }
        }

        [Fact]
        public async Task ServiceStartFlowArmsTheMigrationAutoLaunchOnlyForACdmSubscription()
        {
            var warranty = (StandInWarranty)HostAgents.Get(typeof(IWarranty));
            string job = nameof(EScheulerJobEventName.AutoLaunchMigrationNotification);

            // Without a CDM subscription the start flow schedules the OS recovery start job but
            // not the migration auto-launch job.
            await _plugin.Plugin.InitiateUIPluginServiceStartFlowAsync(true);
            await Task.Delay(1000);
            // The flow runs in the background: under load it may need more than the second above.
            PluginFixture.WaitUntil(() => IsScheduled(nameof(EScheulerJobEventName.OsRecoveryServiceStartJob)));
            Assert.False(IsScheduled(job));
            Assert.True(IsScheduled(nameof(EScheulerJobEventName.OsRecoveryServiceStartJob)));

            // A subscription that began yesterday and ends in 30 days is current, so the next
            // start flow schedules the auto-launch job.
            warranty.CdmSubscription = new CdmSubcription { StartDate = DateTime.Now.AddDays(-1), EndDate = DateTime.Now.AddDays(30) };
            try
            {
                await _plugin.Plugin.InitiateUIPluginServiceStartFlowAsync(true);
                PluginFixture.WaitUntil(() => IsScheduled(job));
                Assert.True(IsScheduled(job));

                // Clears old messages so the MigrationUIStart redirect found below comes from
                // raising this job.
                _plugin.Clear();
                // The flow registers for the job's event after scheduling it.
                _plugin.RaiseWhenRegistered(job);
                // Raising the job is expected to unschedule it, record that the migration prompt
                // was shown and redirect the UI to MigrationUIStart.
                Assert.False(IsScheduled(job));
                Assert.Equal("true", Setting(EAppSetting.IsMigrationCompletePromptShown));
                Assert.NotNull(Redirect(nameof(LaunchAction.MigrationUIStart)));
            }
            finally
            {
                // Removes the subscription and the prompt flag so later start flows do not arm the
                // job.
                warranty.CdmSubscription = null;
                await Store.DeleteDeploymentDetailsAsync(EAppSetting.IsMigrationCompletePromptShown);
            }
        }

        [Fact]
        public async Task WarrantyChangeToCdmPushesTheBannersToTheConnectedUI()
        {
            // Only a change whose new warranties include service level cdm is expected to push
            // banners.
            var change = new WarrantyChangeDetails { IsExclusiveEntitlementChanged = true, NewWarrantyList = new List<WarrantyDetails> { new WarrantyDetails { ServiceLevelCode = "cdm" } } };
            _plugin.Clear();
            await WithUIConnected(() =>
            {
                var other = new WarrantyChangeDetails { IsExclusiveEntitlementChanged = true, NewWarrantyList = new List<WarrantyDetails> { new WarrantyDetails { ServiceLevelCode = "PSP" } } };
                // A change to PSP alone is expected to send no banner response within 1 s.
                _plugin.Agent.RaiseEvent(nameof(ECentralDataStoreEvents.WarrantyEntitlementsChanged), other);
                Assert.Null(_plugin.Receive("UIEntitlement", "GetBannerDetailsResponse", timeoutMs: 1000));

                // The cdm change pushes a GetBannerDetailsResponse with the migration banner
                // shown.
                _plugin.Agent.RaiseEvent(nameof(ECentralDataStoreEvents.WarrantyEntitlementsChanged), change);
                var banners = _plugin.Receive("UIEntitlement", "GetBannerDetailsResponse");
                Assert.NotNull(banners);
                Assert.True(banners.Value.GetProperty("MessageHeader").GetProperty("Message").GetProperty("Migration").GetProperty("ShowMigrationBanner").GetBoolean());
                return Task.CompletedTask;
            });
        }

        [Fact]
        public async Task MigrationRemindMeLaterJobShowsTheReminderOnce()
        {
            var notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));
            // The job's name is routed as an internal request before the scheduler event is
            // raised, and raising the event below is expected to return true.
            _plugin.Plugin.MessageRouter.ProcessInternalRequest(new BaseCommand { MessageId = nameof(EScheulerJobEventName.MigrationRemindMeLater) });
            // The flag and a selection time of now make the reminder applicable.
            await Store.SaveAppSettingValueAsync(EAppSetting.IsDMRemindLaterApplicable, "true");
            await Store.SaveAppSettingValueAsync(EAppSetting.DataMigrationRemindLaterNotificationSelectionTime, DateTime.Now.ToUnixTimeStamp().ToString());

            Assert.True(_plugin.Agent.RaiseEvent(EScheulerJobEventName.DataMigrationRemindMeLaterNotification.ToString()));
            // The desktop reminder is shown and the flag set to "false", so a second run would not
            // show it again.
            Assert.NotNull(await notifications.GetWacNotificationDetailsAsync(ENotificationName.DataMigrationRemindLaterDesktopNotification));
            Assert.Equal("false", Setting(EAppSetting.IsDMRemindLaterApplicable));
        }

        [Fact]
        public async Task MigrationEraseJobShowsTheEraseReminderOnce()
        {
            var notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));
            // Same pattern as the remind-me-later job, with the erase job, flag and selection
            // time.
            _plugin.Plugin.MessageRouter.ProcessInternalRequest(new BaseCommand { MessageId = nameof(EScheulerJobEventName.MigrationEraseNotification) });
            await Store.SaveAppSettingValueAsync(EAppSetting.IsEraseLaterApplicable, "true");
            await Store.SaveAppSettingValueAsync(EAppSetting.EraseLaterNotificationSelectionTime, DateTime.Now.ToUnixTimeStamp().ToString());

            Assert.True(_plugin.Agent.RaiseEvent(EScheulerJobEventName.DataMigrationEraseNotification.ToString()));
            // The erase reminder is shown and its flag set to "false".
            Assert.NotNull(await notifications.GetWacNotificationDetailsAsync(ENotificationName.DataMigrationEraseLaterDesktopNotification));
            Assert.Equal("false", Setting(EAppSetting.IsEraseLaterApplicable));
        }

        [Fact]
        public async Task CachedEnumerationIsClearedOnlyWhileTheUIIsClosed()
        {
            // Unregistering first means the Schedule command alone has to schedule the job.
            await Scheduler.UnRegisterAsync("CachedEnumeration");
            _plugin.Plugin.MessageRouter.ProcessInternalRequest(new BaseCommand { MessageId = "CachedEnumeration", Command = "Schedule" });
            Assert.True(IsScheduled("CachedEnumeration"));

            var cached = new EnumerationData();
            Torritix.DordeTor.Client.DiagsHelper.HardwareDiagsUtility.CachedEnumerationData = cached;
            // UI_Status "true" marks the UI as open. Raising the event then leaves the cached data
            // in place and schedules the job again.
            await Store.SaveAppSettingValueAsync(EAppSetting.UI_Status, "true");
            await Scheduler.UnRegisterAsync("CachedEnumeration");
            _plugin.Agent.RaiseEvent("CachedEnumeration");
            Assert.Same(cached, Torritix.DordeTor.Client.DiagsHelper.HardwareDiagsUtility.CachedEnumerationData);
            Assert.True(IsScheduled("CachedEnumeration"));

            // With UI_Status "false" the same event clears the cached enumeration data.
            await Store.SaveAppSettingValueAsync(EAppSetting.UI_Status, "false");
            _plugin.Agent.RaiseEvent("CachedEnumeration");
            Assert.Null(Torritix.DordeTor.Client.DiagsHelper.HardwareDiagsUtility.CachedEnumerationData);
        }

        [Fact]
        public async Task IndexAndOfflinePagesRedirectToTheUI()
        {
            // Redirects are not followed, so the 302 status and its Location header can be
            // checked.
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            foreach (var path in new[] { "/index.html", "/offline" })
            {
                // Both paths are requested from the local web server on port 5700.
                var response = await client.GetAsync("http://localhost:5700" + path);
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                // Only the scheme, host and port of Location are compared with the UI's origin.
                Assert.Equal(PluginFixture.UIOrigin, response.Headers.Location.GetLeftPart(UriPartial.Authority));
            }

            // The redirect counts as an app icon click for the next launch only.
            Assert.Equal("AppIcon", LaunchSource((await PluginFixture.GetLaunchArgs(PluginFixture.UIOrigin)).Body));
            // The second read returns LaunchSource as JSON null.
            Assert.Equal(JsonValueKind.Null, JsonDocument.Parse((await PluginFixture.GetLaunchArgs(PluginFixture.UIOrigin)).Body).RootElement.GetProperty("LaunchSource").ValueKind);
        }

        private static string LaunchSource(string launchArgs) => JsonDocument.Parse(launchArgs).RootElement.GetProperty("LaunchSource").GetString();

        /// <summary>
        /// The plug-in's own data access, resolved from UIPlugin's static DependencyContainer; it
        /// holds the UI app settings the OS recovery tests read and write.
        /// </summary>
        private static IUIDataAccess DataAccess => (IUIDataAccess)UIPlugin.DependencyContainer.GetService(typeof(IUIDataAccess));

        [Fact]
        public async Task OsRecoverySetupStatusNotDeterminedAsksForThePartition()
        {
            var notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));
            // Deleting the notification and setting the status to NotDetermined lets the check
            // start from an undetermined state.
            await notifications.DeleteNotificationAsync(ENotificationName.OsRecoveryPartitionNeeded);
            DataAccess.SaveAppSettingValue(nameof(EUiAppsetting.OsRecoverySetUpStatus), nameof(EOsRecoverySetupReq.NotDetermined));

            await _plugin.Plugin.InitiateOsRecoverySetupStatusAsync();

            // The wait's result is ignored; the Assert after it reports a timeout along with the
            // value actually stored.
            PluginFixture.WaitUntil(() => DataAccess.GetAppSettingValue(nameof(EUiAppsetting.OsRecoverySetUpStatus)) == nameof(EOsRecoverySetupReq.PartitionRequired));
            Assert.Equal(nameof(EOsRecoverySetupReq.PartitionRequired), DataAccess.GetAppSettingValue(nameof(EUiAppsetting.OsRecoverySetUpStatus)));
            PluginFixture.WaitUntil(() => notifications.GetWacNotificationDetailsAsync(ENotificationName.OsRecoveryPartitionNeeded).Result != null);
            Assert.NotNull(await notifications.GetWacNotificationDetailsAsync(ENotificationName.OsRecoveryPartitionNeeded));
        }

        [Fact]
        public async Task OsRecoveryDiskSpaceJobsAlternate()
        {
            var notifications = (INotificationManager)HostAgents.Get(typeof(INotificationManager));
            string reduced = nameof(EScheulerJobEventName.OsRecoveryFreeSpaceReducedJob), increased = nameof(EScheulerJobEventName.OsRecoveryFreeSpaceIncreaseJob);
            // The start flow is left unawaited; RaiseWhenRegistered waits until it subscribes to
            // the reduced job.
            _ = _plugin.Plugin.InitiateUIPluginServiceStartFlowAsync(false);

            // A free-space drop shows LowDiskSpace and swaps the watch to the increase job.
            _plugin.RaiseWhenRegistered(reduced);
            Assert.NotNull(await notifications.GetWacNotificationDetailsAsync(ENotificationName.LowDiskSpace));
            Assert.True(IsScheduled(increased));
            Assert.False(IsScheduled(reduced));

            // A rise removes the notification and swaps the watch back to the reduced job.
            _plugin.RaiseWhenRegistered(increased);
            Assert.Null(await notifications.GetWacNotificationDetailsAsync(ENotificationName.LowDiskSpace));
            Assert.True(IsScheduled(reduced));
            Assert.False(IsScheduled(increased));
        }

        [Fact]
        public async Task OsRecoveryServiceStartJobRunsOnceAndAsksTheServiceForItsDetails()
        {
            var osRecovery = (StandInOsRecovery)HostAgents.Get(typeof(IOsRecovery));
            string job = nameof(EScheulerJobEventName.OsRecoveryServiceStartJob);
            // Emptying NeedOsRecoveryInstall lets the wait below see the value the job writes.
            DataAccess.SaveAppSettingValue(nameof(EUiAppsetting.NeedOsRecoveryInstall), "");
            // An earlier test's flow scheduled the job: unschedule it, so the wait below is for this flow's (which
            // could otherwise schedule it again after the job has run).
            await Scheduler.UnRegisterAsync(job);
            await _plugin.Plugin.InitiateUIPluginServiceStartFlowAsync(true);
            PluginFixture.WaitUntil(() => IsScheduled(job));

            _plugin.RaiseWhenRegistered(job);
            // The job is unscheduled once it has run.
            Assert.False(IsScheduled(job));
            // The job stores the negation of the service's IsValidServiceVersion; a valid version
            // gives "False".
            string expected = (!osRecovery.Details.IsValidServiceVersion).ToString();
            PluginFixture.WaitUntil(() => DataAccess.GetAppSettingValue(nameof(EUiAppsetting.NeedOsRecoveryInstall)) == expected);
            Assert.Equal(expected, DataAccess.GetAppSettingValue(nameof(EUiAppsetting.NeedOsRecoveryInstall)));
        }

        [Fact]
        public async Task OsRecoveryServiceStartJobWatchesTheFreeSpaceUnderTheJobsItsHandlersListenTo()
        {
            var osRecovery = (StandInOsRecovery)HostAgents.Get(typeof(IOsRecovery));
            string job = nameof(EScheulerJobEventName.OsRecoveryServiceStartJob);
            string reduced = nameof(EScheulerJobEventName.OsRecoveryFreeSpaceReducedJob), increased = nameof(EScheulerJobEventName.OsRecoveryFreeSpaceIncreaseJob);
            // With a valid service version and none of the three jobs scheduled, only the job's
            // handling can schedule a free-space job.
            osRecovery.Details.IsValidServiceVersion = true;
            DataAccess.SaveAppSettingValue(nameof(EUiAppsetting.NeedOsRecoveryInstall), "");
            await Scheduler.UnRegisterAsync(job);
            await Scheduler.UnRegisterAsync(reduced);
            await Scheduler.UnRegisterAsync(increased);
            await _plugin.Plugin.InitiateUIPluginServiceStartFlowAsync(true);
            PluginFixture.WaitUntil(() => IsScheduled(job));

            // A valid service's answer watches the free space: for a drop, or (short of the minimum) for a rise.
            _plugin.RaiseWhenRegistered(job);
            Assert.True(PluginFixture.WaitUntil(() => IsScheduled(reduced) || IsScheduled(increased)));
        }

        [Fact]
        public async Task SecurityTokenIsRegisteredWithTheTokenService()
        {
            // Resolved from the plug-in's container; UpdateSecurityToken returns false here while
            // nothing listens on the token service's address.
            var helper = (Torritix.DordeTor.Client.Plugin.UICore.Security.ISecurityTokenHelper)UIPlugin.DependencyContainer.GetService(typeof(Torritix.DordeTor.Client.Plugin.UICore.Security.ISecurityTokenHelper));
            // No token service listening: the token is not registered.
            Assert.False(helper.UpdateSecurityToken("token-1", "session-1"));

            // A local HttpListener on the token service's prefix receives the one registration
            // request.
            using var service = new HttpListener();
            service.Prefixes.Add("http://localhost:5702/security/");
            service.Start();
            // GetContext blocks until the request arrives, so it runs on its own task; closing the
            // response completes the request without a body.
            var received = Task.Run(() =>
            {
                var context = service.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return body;
            });

            Assert.True(helper.UpdateSecurityToken("token-1", "session-1"));
            // The session id is posted as paramName and the token as paramValue.
            var request = JsonDocument.Parse(await received).RootElement;
            Assert.Equal("session-1", request.GetProperty("paramName").GetString());
            Assert.Equal("token-1", request.GetProperty("paramValue").GetString());
        }
    }
}
