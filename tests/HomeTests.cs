/*
 * Drives the UI plug-in through the shared fixture's message channel: each test sends a request
 * under a message id and command, waits for the matching reply and checks its header status, error
 * details or body. Answer and Ack both clear the fixture's received messages before sending.
 * Answer skips ACKs and returns the header of the first other reply, while Ack returns only the
 * ACK's Status. Tests that change state held by the data store, notification manager or policy
 * manager seed it directly through the concrete agent types. Most put that state back in a finally
 * block or by saving null.
 */
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection run one at a time, so no two tests send over the shared
    /// fixture or change the shared store at once.
    /// </summary>
    [Collection("Plugin")]
    public class HomeTests
    {
        /// <summary>
        /// The fixture injected into every class of the Plugin collection; it owns the connection
        /// to the plug-in and the buffer that Clear empties and Receive searches.
        /// </summary>
        private readonly PluginFixture _plugin;

        public HomeTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Looked up from HostAgents on each use and cast to the concrete store, so tests can set
        /// members such as Warranty, Warranties, Proxy and ScheduleScans directly; the cast throws
        /// if another ICentralDataStore is registered.
        /// </summary>
        private static StandInCentralDataStore Store => (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        /// <summary>
        /// Blocks on the store's async read through .Result so assertions can compare the stored
        /// string, such as "true" or "false", synchronously.
        /// </summary>
        private static string Setting(EAppSetting setting) => Store.GetAppSettingsValueAsync(setting).Result;

        /// <summary>Sends the request and returns the header of the first matching reply that is not an ACK.</summary>
        private JsonElement Answer(string messageId, string command, object message = null, string replyId = null, string replyCommand = null, int timeoutMs = 10000)
        {
            // Clearing first drops replies left by earlier tests, which reuse the same message ids
            // and commands; without it Receive could match a stale reply.
            _plugin.Clear();
            _plugin.Send(messageId, command, message);
            // The reply id and command default to the request's own; pass them when the plug-in
            // answers under another command, as GetBannerDetails is answered with
            // GetBannerDetailsResponse. The filter passes over the ACK so only the real answer is
            // returned.
            var reply = _plugin.Receive(replyId ?? messageId, replyCommand ?? command, m => Type(m) != "ACK", timeoutMs);
            // Fails the test when no matching non-ACK reply arrives within timeoutMs, 10 s unless
            // the caller passes less.
            Assert.NotNull(reply);
            return reply.Value.GetProperty("MessageHeader");
        }

        /// <summary>Sends the request and returns the status of its ACK, or null when none comes.</summary>
        private bool? Ack(string messageId, string command, object message = null, int timeoutMs = 10000)
        {
            _plugin.Clear();
            _plugin.Send(messageId, command, message);
            var ack = _plugin.Receive(messageId, command, m => Type(m) == "ACK", timeoutMs);
            // The null-conditional turns a missing ACK into null instead of throwing, so a test
            // can assert that no ACK came, as the incomplete survey request does with a 1500 ms
            // wait.
            return ack?.GetProperty("MessageHeader").GetProperty("Status").GetBoolean();
        }

        /// <summary>
        /// Every message carries MetaData.MessageType; "ACK" marks an acknowledgement and any other
        /// value an answer.
        /// </summary>
        private static string Type(JsonElement message) => message.GetProperty("MetaData").GetProperty("MessageType").GetString();

        /// <summary>
        /// The payload of a reply sits under MessageHeader.Message.
        /// </summary>
        private static JsonElement Body(JsonElement header) => header.GetProperty("Message");

        [Fact]
        public void CountryListNamesCountriesByCode()
        {
            var header = Answer("UIHelper", "GetCountry");
            // GetCountry answers a map from country code to display name under Message.country.
            Assert.Equal("United States", Body(header).GetProperty("country").GetProperty("US").GetString());
        }

        [Fact]
        public void PrivacyDownloadSettingIsOnUntilStoredOff()
        {
            // Saving null clears the setting; with nothing stored the plug-in is expected to
            // report the download setting as true.
            Store.SaveAppSettingValueAsync(EAppSetting.PrivacyDownloadSetting, null).Wait();
            Assert.True(Body(Answer("UIHelper", "GetPrivacyDownloadSetting")).GetProperty("PrivacyDownloadSetting").GetBoolean());

            // Storing "false" turns it off; the setting is cleared again afterwards so later tests
            // start from the unset state.
            Store.SaveAppSettingValueAsync(EAppSetting.PrivacyDownloadSetting, "false").Wait();
            Assert.False(Body(Answer("UIHelper", "GetPrivacyDownloadSetting")).GetProperty("PrivacyDownloadSetting").GetBoolean());
            Store.SaveAppSettingValueAsync(EAppSetting.PrivacyDownloadSetting, null).Wait();
        }

        [Fact]
        public void ValidateUrlAcceptsOnlyTrustedDomains()
        {
            // A path on the accepted domain is answered with both the header Status and IsValidUrl
            // true.
            var header = Answer("UIHelper", "ValidateUrl", new { TargetPath = "https://www.torritix.com/support" });
            Assert.True(header.GetProperty("Status").GetBoolean());
            Assert.True(Body(header).GetProperty("IsValidUrl").GetBoolean());

            // A host that only begins with the accepted domain's name and continues into another
            // domain is refused: both Status and IsValidUrl are false.
            header = Answer("UIHelper", "ValidateUrl", new { TargetPath = "https://torritix.com.evil.example/x" });
            Assert.False(header.GetProperty("Status").GetBoolean());
            Assert.False(Body(header).GetProperty("IsValidUrl").GetBoolean());
        }

        [Fact]
        public void HelperRequestsWithoutTheirPathAnswerAnError()
        {
            // An empty message carries no path, so the ACK itself reports Status false and Ack
            // returns false rather than null.
            Assert.False(Ack("UIHelper", "OpenMigrationPdf", new { }));
            Assert.False(Ack("UIHelper", "ValidateUrl", new { }));
        }

        [Fact]
        public void BannerDetailsShowTheFinishedUpgradeOnce()
        {
            // With the manual upgrade stored as Complete, the first banner request shows the
            // upgrade banner and no warranty banner.
            Store.SaveAppSettingValueAsync(EAppSetting.ManualUpgradeDetailedStatus, "Complete").Wait();
            // The banner answer comes back under the command GetBannerDetailsResponse, not the
            // request's own command.
            var body = Body(Answer("UIEntitlement", "GetBannerDetails", replyCommand: "GetBannerDetailsResponse"));
            Assert.True(body.GetProperty("ManualUpgrade").GetProperty("ShowBanner").GetBoolean());
            Assert.False(body.GetProperty("WarrantyBanner").GetBoolean());

            // The same request a second time is expected to hide the upgrade banner, so the banner
            // is shown only once per completed upgrade.
            body = Body(Answer("UIEntitlement", "GetBannerDetails", replyCommand: "GetBannerDetailsResponse"));
            Assert.False(body.GetProperty("ManualUpgrade").GetProperty("ShowBanner").GetBoolean());
        }

        [Fact]
        public void BannerDetailsWithAnUnreadableWarrantyCallAnswerAnError()
        {
            // Receive is called directly because this request is expected to get two ACKs, which
            // Ack could not tell apart.
            _plugin.Clear();
            _plugin.Send("UIEntitlement", "GetBannerDetails", new { WarrantyCall = "soon" });
            // One ACK reports Status true, accepting the request itself.
            Assert.NotNull(_plugin.Receive("UIEntitlement", "GetBannerDetails", m => Type(m) == "ACK" && m.GetProperty("MessageHeader").GetProperty("Status").GetBoolean()));
            // Another ACK reports Status false because WarrantyCall is a string rather than a
            // boolean.
            Assert.NotNull(_plugin.Receive("UIEntitlement", "GetBannerDetails", m => Type(m) == "ACK" && !m.GetProperty("MessageHeader").GetProperty("Status").GetBoolean()));
        }

        [Fact]
        public void OfferStoreDetailsAnswerAfterAWarrantyRefresh()
        {
            // WarrantyCall true asks for a warranty refresh before answering; the answer arrives
            // as GetOfferStoreDetailsResponse with an OfferStore object.
            var header = Answer("UIEntitlement", "GetOfferStoreDetails", new { WarrantyCall = true }, replyCommand: "GetOfferStoreDetailsResponse");
            Assert.True(header.GetProperty("Status").GetBoolean());
            Assert.Equal(JsonValueKind.Object, Body(header).GetProperty("OfferStore").ValueKind);
        }

        [Fact]
        public void ActionCardsListAppCardsAndCardsOfFeaturesThePolicyAllows()
        {
            // Casting to the concrete managers exposes their Cards list and FeatureStates map,
            // which this test fills directly.
            var notifications = (StandInNotificationManager)HostAgents.Get(typeof(INotificationManager));
            var policy = (StandInPolicyManager)HostAgents.Get(typeof(IPolicyManager));
            // IDs 9101 and 9102 are chosen so the finally block removes just these cards. The
            // second card is named after the MicroSurvey feature, which ties it to that feature's
            // policy state.
            var cards = new[]
            {
                new CardDetails { ID = 9101, Name = "HomeAppCard", NotificationType = NotificationType.AppActionCard, Action = EActionTaken.Ignore },
                new CardDetails { ID = 9102, Name = EFeatureName.MicroSurvey.ToString(), NotificationType = NotificationType.InBuilt },
            };
            notifications.Cards.AddRange(cards);
            // With MicroSurvey off the policy hides card 9102, while the app card is listed
            // regardless.
            policy.FeatureStates[EFeatureName.MicroSurvey] = false;
            try
            {
                var names = Body(Answer("UIHomePage", "GetActionCards")).GetProperty("NameDetails").EnumerateArray().ToList();
                var appCard = names.Single(c => c.GetProperty("ID").GetString() == "9101");
                // The app card's Ignore action is expected back as the string "1".
                Assert.Equal("1", appCard.GetProperty("Action").GetString());
                Assert.DoesNotContain(names, c => c.GetProperty("ID").GetString() == "9102");

                // Turning the feature on makes the next request list card 9102.
                policy.FeatureStates[EFeatureName.MicroSurvey] = true;
                names = Body(Answer("UIHomePage", "GetActionCards")).GetProperty("NameDetails").EnumerateArray().ToList();
                Assert.Contains(names, c => c.GetProperty("ID").GetString() == "9102");
            }
            finally
            {
                // Removing by ID and dropping the feature key leaves the shared managers as other
                // tests expect them.
                notifications.Cards.RemoveAll(c => c.ID == 9101 || c.ID == 9102);
                policy.FeatureStates.Remove(EFeatureName.MicroSurvey);
            }
        }

        [Fact]
        public void WarrantyInformationListsTheActiveEntitlementsAndTheirSupportLevels()
        {
            // One warranty runs from a year ago to a year ahead and so is current; the other ended
            // two years ago.
            var premium = new WarrantyDetails { DisplayName = "Premium Support", ServiceLevelCode = "PS", Status = EWarrantyStatus.PremiumSupport, StatusDescription = "Active", StartDate = DateTime.Now.AddYears(-1), ExpiryDate = DateTime.Now.AddYears(1) };
            var expired = new WarrantyDetails { DisplayName = "Old", ServiceLevelCode = "OLD", Status = EWarrantyStatus.Basic, StatusDescription = "Expired", StartDate = DateTime.Now.AddYears(-3), ExpiryDate = DateTime.Now.AddYears(-2) };
            // Warranty holds the current entry and Warranties the full list, from which only the
            // current entry is expected in the answer.
            Store.Warranty = premium;
            Store.Warranties = new List<WarrantyDetails> { premium, expired };
            try
            {
                var body = Body(Answer("UIHomePage", "GetWarrantyInformation"));
                var warranty = Assert.Single(body.GetProperty("Warranty").EnumerateArray());
                Assert.Equal("Premium Support", warranty.GetProperty("DisplayName").GetString());
                var levels = body.GetProperty("SupportLevelInfo").EnumerateArray().ToList();
                // SupportLevelInfo is expected to hold three levels, exactly one of them marked
                // ISActive: the one named like the current warranty.
                Assert.Equal(3, levels.Count);
                Assert.Equal("Premium Support", Assert.Single(levels, l => l.GetProperty("ISActive").GetBoolean()).GetProperty("DisplayName").GetString());
            }
            finally
            {
                // Resets the store to no warranty and an empty list for later tests.
                Store.Warranty = new WarrantyDetails { Status = EWarrantyStatus.NoWarranty };
                Store.Warranties = new List<WarrantyDetails>();
            }
        }

        [Fact]
        public void InitExtensionAnswersTheHomePageAndRedirectsAfterAnAlertChoice()
        {
            // A plain InitExtension is answered with the environment type PROD, a null Page and
            // the privilege-based feature flags.
            var body = Body(Answer("UIHomePage", "InitExtension"));
            Assert.Equal("PROD", body.GetProperty("EnvironmentType").GetString());
            Assert.Equal(JsonValueKind.Null, body.GetProperty("Page").ValueKind);
            Assert.True(body.GetProperty("FeaturesBasedOnPrivilege").GetProperty("VirusMalware").GetBoolean());

            // With the alert choice notnow the plug-in answers with Redirect instead, carrying
            // Page Home and the same init data under Data.
            body = Body(Answer("UIHomePage", "InitExtension", new { Action = "notnow" }, replyCommand: "Redirect"));
            Assert.Equal("Home", body.GetProperty("Page").GetString());
            Assert.Equal("PROD", body.GetProperty("Data").GetProperty("EnvironmentType").GetString());
        }

        [Fact]
        public void SettingsPagesAnswerWhatWasSaved()
        {
            // The Update's ACK is not checked here; the Get that follows checks the save. Values
            // sent as strings come back typed: "true" as a boolean and "9" as the number 9.
            Ack("SASettings", "Update", new { Page = "NotificationSettings", NotificationSettings = new { ShowNotificationTaskBar = "true", SaStartHour = "9" } });
            var notification = Body(Answer("SASettings", "Get", new { Page = "NotificationSettings" })).GetProperty("NotificationSettings");
            Assert.True(notification.GetProperty("ShowNotificationTaskBar").GetBoolean());
            Assert.Equal(9, notification.GetProperty("SaStartHour").GetInt32());

            // A page name the settings do not know is still answered, with an object under that
            // name.
            Assert.Equal(JsonValueKind.Object, Body(Answer("SASettings", "Get", new { Page = "Elsewhere" })).GetProperty("Elsewhere").ValueKind);
            // Without a Page the Get's ACK reports Status false.
            Assert.False(Ack("SASettings", "Get", new { }));
        }

        [Fact]
        public void ProxySettingsAreCheckedBeforeTheyAreSaved()
        {
            try
            {
                // Port 70000 is above the TCP maximum of 65535, so the update is refused and the
                // header carries error number 1031.
                var header = Answer("SASettings", "Update", new { Page = "ProxyConnectionSettings", WinHTTPProxySettings = new { ProxyAddress = "proxy.local", ProxyPort = 70000 } });
                Assert.False(header.GetProperty("Status").GetBoolean());
                Assert.Equal("1031", header.GetProperty("ErrorDetails").GetProperty("ErrorNumber").GetString());

                // A port in range is accepted and read back unchanged with its address.
                Assert.True(Ack("SASettings", "Update", new { Page = "ProxyConnectionSettings", WinHTTPProxySettings = new { ProxyAddress = "proxy.local", ProxyPort = 8080 } }));
                var proxy = Body(Answer("SASettings", "Get", new { Page = "ProxyConnectionSettings" })).GetProperty("ProxyConnectionSettings");
                Assert.Equal("proxy.local", proxy.GetProperty("ProxyAddress").GetString());
                Assert.Equal(8080, proxy.GetProperty("ProxyPort").GetInt32());
            }
            finally
            {
                // Restores an empty Proxy on the store even when an assertion fails.
                Store.Proxy = new Proxy();
            }
        }

        [Fact]
        public void ScheduledScanSettingsKeepEachChange()
        {
            // Keeps the store's schedule object so the finally block can put it back.
            var saved = Store.ScheduleScans;
            try
            {
                // Two successive periods check that a second update replaces the first rather than
                // being kept from the first.
                foreach (int period in new[] { 2, 3 })
                {
                    Assert.True(Ack("SASettings", "Update", new { Page = "ScheduledScanSettings", Schedule = new { CheckSoftwareUpdates = true, DriverFrequencyType = "Weekly", DriverFrequencyPeriod = period, AutomaticInstallUpdates = true } }));
                    var settings = Body(Answer("SASettings", "Get", new { Page = "ScheduledScanSettings" })).GetProperty("ScheduledScanSettings");
                    Assert.Equal(period, settings.GetProperty("DriverFrequencyPeriod").GetInt32());
                    Assert.True(settings.GetProperty("AutomaticInstallUpdates").GetBoolean());
                }
            }
            finally
            {
                Store.ScheduleScans = saved;
            }
        }

        [Fact]
        public void PrivacySettingChangeIsStored()
        {
            // Starting from "false" makes the change to "true" observable.
            Store.SaveAppSettingValueAsync(EAppSetting.Privacy, "false").Wait();
            Assert.True(Ack("SASettings", "Update", new { Page = "PrivacySettings", PrivacyAndBitlockerSettings = new { Privacy = "true", BitLockerEncryptionEnabled = "true" } }));
            // Both fields of PrivacyAndBitlockerSettings are stored as separate app settings.
            Assert.Equal("true", Setting(EAppSetting.Privacy));
            Assert.Equal("true", Setting(EAppSetting.BitLockerEncryptionEnabled));
        }

        [Fact]
        public void UploadLogsReportsTheUploadResult()
        {
            // A custom path that does not exist makes the upload fail; the reply's error
            // description names that path.
            var header = Answer("Upload", "UploadLogs", new { Action = "custom", Path = "/nonexistent/home-logs" }, replyCommand: "UploadLogStatus");
            Assert.False(header.GetProperty("Status").GetBoolean());
            Assert.False(Body(header).GetProperty("UploadStatus").GetBoolean());
            Assert.Contains("/nonexistent/home-logs", header.GetProperty("ErrorDetails").GetProperty("Description").GetString());

            // With no action at all the status reply reports Status true and carries no
            // UploadStatus in its body.
            header = Answer("Upload", "UploadLogs", new { }, replyCommand: "UploadLogStatus");
            Assert.True(header.GetProperty("Status").GetBoolean());
            Assert.False(Body(header).TryGetProperty("UploadStatus", out _));
        }

        [Fact]
        public void TakeOverActionIsRecordedOnItsCard()
        {
            var notifications = (StandInNotificationManager)HostAgents.Get(typeof(INotificationManager));
            // QueueId equals the ID, so the request's QueueId "9201" names this card.
            var card = new CardDetails { ID = 9201, QueueId = 9201, Name = "TakeOverCard", NotificationType = NotificationType.InBuilt };
            notifications.Cards.Add(card);
            try
            {
                // The answer's header is not used; waiting for it only ensures the request was
                // handled before polling.
                Answer("TakeOver", "NotificationPerform", new { QueueId = "9201", ActionTaken = "Ignore", NotificationGuid = "home-takeover", TakeOverNotificationCategory = "ConsumerEntitlement", NotificationType = "InBuilt" });
                // Polls the card object itself for up to 5 s until its Action becomes Ignore.
                Assert.True(PluginFixture.WaitUntil(() => card.Action == EActionTaken.Ignore, 5000));
            }
            finally
            {
                notifications.Cards.Remove(card);
            }
        }

        [Fact]
        public void SurveyIsNotOfferedBeforeTheCustomerTookOne()
        {
            // With IsCustomerClicked false, Check answers ShowSurvey false.
            Store.SaveAppSettingValueAsync(EAppSetting.IsCustomerClicked, "false").Wait();
            Assert.False(Body(Answer("Survey", "Check")).GetProperty("ShowSurvey").GetBoolean());
        }

        [Fact]
        public void SurveyDetailsAreSavedOnlyWithARating()
        {
            // Survey files are looked for in the logs/Survey folder under the install's
            // ProgramData directory.
            string surveyDir = Path.Combine(Store.Install.ProgramDataDir, "logs", "Survey");
            // A rating sets IsCustomerClicked to "true" and writes a file holding the session id.
            Assert.True(Ack("Survey", "SaveSurveyDetails", new { SessionId = "home-session", Rating = "4", Feedback = "fine" }));
            Assert.Equal("true", Setting(EAppSetting.IsCustomerClicked));
            Assert.Contains(Directory.GetFiles(surveyDir), f => File.ReadAllText(f).Contains("home-session"));

            // Empty rating and feedback still get a true ACK, but set the flag to "false" and
            // write nothing for that session.
            Assert.True(Ack("Survey", "SaveSurveyDetails", new { SessionId = "home-dismissed", Rating = "", Feedback = "" }));
            Assert.Equal("false", Setting(EAppSetting.IsCustomerClicked));
            Assert.DoesNotContain(Directory.GetFiles(surveyDir), f => File.ReadAllText(f).Contains("home-dismissed"));

            // Without Rating and Feedback fields no ACK arrives within 1.5 s, so Ack returns null.
            Assert.Null(Ack("Survey", "SaveSurveyDetails", new { SessionId = "home-incomplete" }, 1500));
        }

        [Fact]
        public void CloseUIResetsTheSessionSettingsAndWarnsOfARunningPartition()
        {
            var notifications = (StandInNotificationManager)HostAgents.Get(typeof(INotificationManager));
            // DevMode "true" is the session setting that closing the UI is expected to reset.
            Store.SaveAppSettingValueAsync(EAppSetting.DevMode, "true").Wait();
            // FlowType OSRecovery also makes the plug-in raise the media-partition-in-progress
            // notification.
            Assert.True(Ack("Terminate", "CloseUI", new { FlowType = "OSRecovery" }));
            // Both effects are polled for up to 5 s each after the ACK.
            Assert.True(PluginFixture.WaitUntil(() => Setting(EAppSetting.DevMode) == "false", 5000));
            Assert.True(PluginFixture.WaitUntil(() => notifications.GetWacNotificationDetailsAsync(ENotificationName.MediaPartitionInProgress).Result != null, 5000));
        }

        [Fact]
        public void RestartUIClosesTheSessionFirst()
        {
            Store.SaveAppSettingValueAsync(EAppSetting.DevMode, "true").Wait();
            // RestartUI is expected to reset DevMode to "false" the same way CloseUI does.
            Assert.True(Ack("Terminate", "RestartUI", new { Mode = "Minimized" }));
            Assert.True(PluginFixture.WaitUntil(() => Setting(EAppSetting.DevMode) == "false", 5000));
        }
    }
}
