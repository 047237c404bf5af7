/*
 * Tests that drive the UI plug-in through PluginFixture. Each test sends a request with a message
 * id and command, then reads the plug-in's replies from the fixture and checks them. State is set
 * up through the StandInCentralDataStore and StandInPolicyManager found in HostAgents, the
 * registry, or static flags on UiPluginHelper and UIConstants, and is set back in finally blocks
 * so later tests in the shared collection see defaults again. Ask is the usual path: it clears
 * buffered replies, sends, and fails the test unless a matching reply arrives. Tests that expect
 * several replies, or none, call Send and Receive directly, in the order the replies are expected.
 */
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Utilities;
using Xunit;

namespace UICore.Tests
{
    /// <summary>
    /// The plug-in's core jobs: init, client requests, settings saves, upgrade checks, passcodes, feature
    /// pages, scan cancels and the data migration pre-checks.
    /// </summary>
    [Collection("Plugin")]
    public class CoreTests
    {
        /// <summary>
        /// One fixture instance, injected by xUnit for the "Plugin" collection, carries every send
        /// and receive in this class.
        /// </summary>
        private readonly PluginFixture _plugin;

        public CoreTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Looks the data store up by its interface and casts it to the concrete class so tests can
        /// set its properties directly; the cast throws InvalidCastException if another
        /// implementation is registered.
        /// </summary>
        private static StandInCentralDataStore Store => (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));

        private static StandInPolicyManager Policy => (StandInPolicyManager)HostAgents.Get(typeof(IPolicyManager));

        /// <summary>
        /// Clears buffered replies first so that a reply left over from an earlier exchange cannot
        /// match this one. The reply id and command default to the request's own. Receive may
        /// return null, and the NotNull assertion turns that into a test failure here.
        /// </summary>
        private JsonElement Ask(string messageId, string command, object message = null, string replyId = null, string replyCommand = null, Func<JsonElement, bool> condition = null)
        {
            _plugin.Clear();
            _plugin.Send(messageId, command, message);
            var reply = _plugin.Receive(replyId ?? messageId, replyCommand ?? command, condition);
            Assert.NotNull(reply);
            return reply.Value;
        }

        /// <summary>
        /// Replies carry their status and payload under MessageHeader; the payload itself is
        /// MessageHeader.Message, which Body reads.
        /// </summary>
        private static JsonElement Header(JsonElement reply) => reply.GetProperty("MessageHeader");

        private static JsonElement Body(JsonElement reply) => Header(reply).GetProperty("Message");

        /// <summary>
        /// MetaData.MessageType tells an acknowledgement ("ACK") apart from a full answer.
        /// </summary>
        private static string Type(JsonElement reply) => reply.GetProperty("MetaData").GetProperty("MessageType").GetString();

        private static bool IsAck(JsonElement reply) => Type(reply) == "ACK";

        /// <summary>
        /// Blocks on the async read so assertions can compare the stored string directly, for
        /// example "true" against HTTPInitRequestReceived.
        /// </summary>
        private static string AppSetting(EAppSetting setting) => Store.GetAppSettingsValueAsync(setting).GetAwaiter().GetResult();

        [Fact]
        public void ChatBotStateFollowsPolicy()
        {
            // With no ChatBot entry in the policy's FeatureStates, the plug-in reports the chat
            // bot as enabled.
            Assert.True(Body(Ask("ChatBot", "ValidateLanguageChange")).GetProperty("IsEnabled").GetBoolean());

            // Turning the feature off in policy must flip IsEnabled to false; the finally block
            // removes the entry again rather than setting it to true, which restores the default
            // seen on the first check.
            Policy.FeatureStates[EFeatureName.ChatBot] = false;
            try
            {
                Assert.False(Body(Ask("ChatBot", "ValidateLanguageChange")).GetProperty("IsEnabled").GetBoolean());
            }
            finally
            {
                Policy.FeatureStates.Remove(EFeatureName.ChatBot);
            }
        }

        [Fact]
        public void ClickFeedLogIsWrittenAndABadFlagIsAnError()
        {
            // A fresh Guid makes the logged text unique, so finding it in the page-view file
            // proves this write happened and not an earlier one.
            string text = "click " + Guid.NewGuid();
            string pageViews = Path.Combine(FolderPath.GetFolderPath(EFeaurePath.SADataPath, Store.Install.ProgramDataDir), ClickFeedUtility.PageViewFileName);
            // Sent without Ask because the write is confirmed by polling the file, which may be
            // created or filled only some time after the request.
            _plugin.Send("ClickFeedLog", "WriteLog", new { Log = text, IsApplicationClose = "True" });
            // Polls for up to 10000 ms until the file exists and contains the text; the assertion
            // that follows gives a clear failure if the wait ran out.
            PluginFixture.WaitUntil(() => File.Exists(pageViews) && File.ReadAllText(pageViews).Contains(text), 10000);
            Assert.Contains(text, File.ReadAllText(pageViews));

            // "maybe" is neither "True" nor "False", so the flag cannot be read as a boolean and
            // the plug-in answers with an acknowledgement whose Status is false.
            var reply = Ask("ClickFeedLog", "WriteLog", new { Log = "x", IsApplicationClose = "maybe" });
            Assert.True(IsAck(reply));
            Assert.False(Header(reply).GetProperty("Status").GetBoolean());
        }

        [Fact]
        public void TorritixConnectStatusIsSavedAndExpires()
        {
            // Builds a ClientRequest with a single Status argument; Value is null when no status
            // is given, as for the check request.
            object Request(string type, string status = null) => new { ClientRequest = new { RequestType = type, RequestArguments = new[] { new { Key = "Status", Value = status } } } };
            // The check answer holds its result as the Value of the first Response entry, as the
            // text "True" or "False".
            string Status() => Body(Ask("ClientRequest", "GetApiResponse", Request("CheckTorritixConnectStatus"))).GetProperty("ClientRequest").GetProperty("Response")[0].GetProperty("Value").GetString();

            // A connect status of true stamped three hours ago counts as expired: the check
            // answers "False" and also resets the stored status to false.
            Store.TorritixConnect = new TorritixConnectDetails { TorritixConnectStatus = true, TorritixConnectTimeStamp = DateTime.Now.AddHours(-3) };
            Assert.Equal("False", Status());
            Assert.False(Store.TorritixConnect.TorritixConnectStatus);

            // Saving "TRUE" in upper case still stores true, and a check made right after reads it
            // back as "True" because the timestamp is fresh.
            Ask("ClientRequest", "GetApiResponse", Request("SaveTorritixConnectStatus", "TRUE"));
            Assert.True(Store.TorritixConnect.TorritixConnectStatus);
            Assert.Equal("True", Status());
        }

        [Fact]
        public void ClientRequestWithoutOrWithAnUnknownTypeAnswersAnError()
        {
            // A message with no ClientRequest property gets a reply whose RequestType is "ERROR".
            var reply = Ask("ClientRequest", "GetApiResponse", new { Other = 1 });
            Assert.Equal("ERROR", Body(reply).GetProperty("ClientRequest").GetProperty("RequestType").GetString());

            // An unknown type yields two replies, read here in order: first one that echoes
            // "Bogus" as its RequestType, then one with an empty Response array.
            _plugin.Clear();
            _plugin.Send("ClientRequest", "GetApiResponse", new { ClientRequest = new { RequestType = "Bogus" } });
            var error = _plugin.Receive("ClientRequest", "GetApiResponse");
            Assert.Equal("Bogus", Body(error.Value).GetProperty("ClientRequest").GetProperty("RequestType").GetString());
            var empty = _plugin.Receive("ClientRequest", "GetApiResponse");
            Assert.Equal(0, Body(empty.Value).GetProperty("ClientRequest").GetProperty("Response").GetArrayLength());
        }

        [Fact]
        public void DataAccessSavesOnlyTheAppSettingsPort()
        {
            // Next(20000, 30000) yields 20000 to 29999, a value unlikely to equal a port already
            // stored, so the later equality check shows this save took effect.
            string port = new Random().Next(20000, 30000).ToString();
            var reply = Ask("DataAccess", "Save", new { TableName = "appsettings", Value = port, isEncrypt = "false" });
            Assert.True(Header(reply).GetProperty("Status").GetBoolean());
            Assert.Equal(port, AppSetting(EAppSetting.WebSocketPort));

            // A table name other than appsettings is ignored and the stored port keeps its value.
            Ask("DataAccess", "Save", new { TableName = "Other", Value = "1", isEncrypt = "false" });
            Assert.Equal(port, AppSetting(EAppSetting.WebSocketPort));

            // This request differs both in the case of its table name and in lacking isEncrypt; it
            // gets an acknowledgement with Status false and the port stays unchanged.
            reply = Ask("DataAccess", "Save", new { TableName = "AppSettings", Value = "2" });
            Assert.True(IsAck(reply));
            Assert.False(Header(reply).GetProperty("Status").GetBoolean());
            Assert.Equal(port, AppSetting(EAppSetting.WebSocketPort));
        }

        [Fact]
        public void InitUIAnswersDeviceWarrantyRegistrationAndEndPoints()
        {
            // The current registration, contacts and warranty are kept so that the finally block
            // can put them back after the test replaces them.
            var registration = Store.Registration;
            var contacts = Store.Contacts;
            var warranty = Store.Warranty;
            Store.Registration = new RegisterResponse { RegistrationId = "R-1" };
            Store.Warranty = new WarrantyDetails { Status = EWarrantyStatus.NoWarranty, DisplayName = "None" };
            Store.Contacts = new List<CustomerContact> { new CustomerContact { FirstName = "Ada", LastName = "Lovelace" } };
            try
            {
                // Init/UI builds its answer from the store: a registration id gives IsRegistered
                // "True", the first contact gives Firstname, and the warranty's status and display
                // name give Entitlement and WarrantyDisplayName.
                var body = Body(Ask("Init", "UI"));
                Assert.Equal("True", body.GetProperty("IsRegistered").GetString());
                Assert.Equal("Ada", body.GetProperty("Firstname").GetString());
                Assert.Equal(Store.Install.Version, body.GetProperty("Version").GetString());
                Assert.Equal(Store.Device.Model, body.GetProperty("ModelNumber").GetString());
                Assert.Equal("NoWarranty", body.GetProperty("Entitlement").GetString());
                Assert.Equal("None", body.GetProperty("WarrantyDisplayName").GetString());
                Assert.StartsWith("http://localhost", body.GetProperty("EndPoint").GetProperty("ESupportUrl").GetString());
                // The flag is saved after the answer is sent.
                PluginFixture.WaitUntil(() => AppSetting(EAppSetting.HTTPInitRequestReceived) == "true");
                Assert.Equal("true", AppSetting(EAppSetting.HTTPInitRequestReceived));
            }
            finally
            {
                Store.Registration = registration;
                Store.Contacts = contacts;
                Store.Warranty = warranty;
            }
        }

        [Fact]
        public void OfflineInitUIAnswersLocaleAndMyTorritixInstall()
        {
            // Offline init reads its Language from the stored Locale setting; the finally block
            // deletes that setting again.
            Store.SaveAppSettingValueAsync(EAppSetting.Locale, "fr-FR").GetAwaiter().GetResult();
            // An InstallVersion value under the MyTorritix components key is what makes
            // MyTorritixAppInstalled true; setting it to null in the finally block clears it.
            new RegistryUtility().SetPropertyValue("InstallVersion", "4.1", "SOFTWARE\\Torritix\\MyTorritix\\Components");
            try
            {
                var body = Body(Ask("OFFLINEINIT", "UI"));
                Assert.Equal("fr-FR", body.GetProperty("Language").GetString());
                Assert.True(body.GetProperty("MyTorritixAppInstalled").GetBoolean());
                Assert.Equal(Store.Install.Version, body.GetProperty("Version").GetString());
                // No warranty has been stored for this test, so Entitlement is expected to read
                // "NoWarranty".
                Assert.Equal("NoWarranty", body.GetProperty("Entitlement").GetString());
            }
            finally
            {
                new RegistryUtility().SetPropertyValue("InstallVersion", null, "SOFTWARE\\Torritix\\MyTorritix\\Components");
                Store.DeleteDeploymentDetailsAsync(EAppSetting.Locale).GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void UpdateCheckCountsAKnownUpdateAsTheNextRevision()
        {
            // The update server answers the next revision of the installed version.
            var installed = Version.Parse(Store.Install.Version);
            var next = new Version(installed.Major, installed.Minor, installed.Build, installed.Revision + 1);
            // Binding a listener to port 0 makes the OS pick a free port; the listener is then
            // stopped so the HttpListener below can use that port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/updates/");
            server.Start();
            _ = Task.Run(() =>
            {
                while (server.IsListening)
                {
                    try
                    {
                        var context = server.GetContext();
                        var bytes = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("/" + Store.Install.ProjectType) ? next.ToString() : "0.0.0.0");
                        context.Response.OutputStream.Write(bytes);
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                }
            });
            // Points the update check at the local listener; the original path is kept and put
            // back in the finally block so that later tests are unaffected.
            string serverPath = AutoUpdateConstants.FtpServerPath;
            AutoUpdateConstants.FtpServerPath = $"http://127.0.0.1:{port}/updates/";
            try
            {
                Store.SaveAppSettingValueAsync(EAppSetting.UpdateAvailable, "false").GetAwaiter().GetResult();
                // With the stored UpdateAvailable flag at "false", the server's higher revision is
                // reported as an available update.
                Assert.True(Body(Ask("ManualUpgrade", "CheckForUpdate")).GetProperty("IsUpdateAvailable").GetBoolean());

                Store.SaveAppSettingValueAsync(EAppSetting.UpdateAvailable, "true").GetAwaiter().GetResult();
                // With the flag at "true", the same server answer yields IsUpdateAvailable false,
                // so the reply depends on the stored flag as well as on the server.
                Assert.False(Body(Ask("ManualUpgrade", "CheckForUpdate")).GetProperty("IsUpdateAvailable").GetBoolean());
            }
            finally
            {
                AutoUpdateConstants.FtpServerPath = serverPath;
                Store.DeleteDeploymentDetailsAsync(EAppSetting.UpdateAvailable).GetAwaiter().GetResult();
            }
        }

        /// <summary>The six-digit SHA-512 time code (RFC 6238, 60-second steps) of the secret now.</summary>
        private static string TimeCode(string secret)
        {
            // The counter is the number of whole minutes since the Unix epoch; BitConverter turns
            // that long into eight bytes.
            byte[] counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60);
            if (BitConverter.IsLittleEndian)
            {
                // The HMAC input must be big-endian, so on little-endian machines the byte order
                // is reversed.
                Array.Reverse(counter);
            }
            byte[] hash = HMACSHA512.HashData(Encoding.ASCII.GetBytes(secret), counter);
            // The low four bits of the last hash byte pick an offset from 0 to 15, so at most
            // bytes 15 to 18 of the 64-byte hash are read.
            int offset = hash[^1] & 0x0F;
            // Joins four bytes into one int, with the top bit cleared by 0x7F so the value is
            // never negative.
            int binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            // Keeps the last six decimal digits with leading zeros, for example 1234567890 gives
            // "567890" and 42 gives "000042".
            return (binary % 1000000).ToString("000000", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void RunAsAdminPasscodeIsCheckedAgainstTheStoredSecret()
        {
            const string keyPath = "SOFTWARE\\TORRITIX\\DordeTorAgent\\Profile";
            var registry = new RegistryUtility();
            // The passcode secret is read from RegKey under this profile key; the finally block
            // clears it by setting null.
            registry.SetPropertyValue("RegKey", "core-secret", keyPath);
            // The policy's ValidityInHours comes back as the reply's Timeout, so the check below
            // expects 4.
            Policy.FeatureSettings[EFeatureSettingKeys.ValidityInHours] = 4;
            try
            {
                string code = TimeCode("core-secret");
                var body = Body(Ask("RunAsAdmin", "PasscodeValidation", new { PassCode = code }));
                Assert.Equal("CODE200", body.GetProperty("Status").GetString());
                Assert.Equal(4, body.GetProperty("Timeout").GetInt32());

                // Adds one modulo 1000000, so the result always differs from the right code; for
                // example "999999" becomes "000000".
                string wrong = ((int.Parse(code) + 1) % 1000000).ToString("000000");
                Assert.Equal("CODE201", Body(Ask("RunAsAdmin", "PasscodeValidation", new { PassCode = wrong })).GetProperty("Status").GetString());
                // A request with no PassCode at all is refused with the same CODE201 as a wrong
                // code.
                Assert.Equal("CODE201", Body(Ask("RunAsAdmin", "PasscodeValidation", new { })).GetProperty("Status").GetString());
            }
            finally
            {
                registry.SetPropertyValue("RegKey", null, keyPath);
                Policy.FeatureSettings.Remove(EFeatureSettingKeys.ValidityInHours);
            }
        }

        [Fact]
        public void SoftwareScanCancelIsAcknowledgedAndCancelsRunAll()
        {
            // The cancelled flag is cleared first, so that finding it true afterwards shows that
            // this cancel set it.
            UiPluginHelper.IsRunAllCancelled = false;
            // A software scan owned by the UI must be the current app state for CancelScan to
            // cancel the run-all.
            var state = new StateInfo { OperationType = EOperationType.SoftwareScan, CurrentOwner = EScanSource.UI };
            Store.SaveCurrentAppStateAsync(state).GetAwaiter().GetResult();
            try
            {
                Assert.True(IsAck(Ask("SoftwareScan", "CancelScan")));
                Assert.True(UiPluginHelper.IsRunAllCancelled);
            }
            finally
            {
                Store.RemoveCurrentAppStateAsync(state.OperationType, state.CurrentOwner).GetAwaiter().GetResult();
                UiPluginHelper.IsRunAllCancelled = false;
            }
        }

        [Fact]
        public void SystemOptimizationCancelIsAcknowledgedAndCancelsRunAllOnlyWhenTriggered()
        {
            // Both flags start false, so the first cancel checks the case where no run-all was
            // triggered.
            UiPluginHelper.IsRunAllCancelled = false;
            UiPluginHelper.IsRunAllTriggered = false;
            // Cancel is acknowledged even when no run-all is running, but it leaves
            // IsRunAllCancelled false.
            Assert.True(IsAck(Ask("SystemOptimization", "CancelScan")));
            Assert.False(UiPluginHelper.IsRunAllCancelled);

            UiPluginHelper.IsRunAllTriggered = true;
            try
            {
                Assert.True(IsAck(Ask("SystemOptimization", "CancelScan")));
                Assert.True(UiPluginHelper.IsRunAllCancelled);
            }
            finally
            {
                UiPluginHelper.IsRunAllTriggered = false;
                UiPluginHelper.IsRunAllCancelled = false;
            }
        }

        [Fact]
        public void CancelDuringARunAllHardwareScanIsNotAcknowledged()
        {
            // A UI hardware scan as the current state, together with a RunAllDiags flow type, is
            // the case in which a software-scan cancel is not acknowledged.
            var state = new StateInfo { OperationType = EOperationType.HardwareScan, CurrentOwner = EScanSource.UI };
            Store.SaveCurrentAppStateAsync(state).GetAwaiter().GetResult();
            var scan = UIConstants.DiagnosticScanInformation;
            UIConstants.DiagnosticScanInformation = new DiagnosticScanInformation { DiagnosticFlowType = EDiagnosticFlowType.RunAllDiags };
            try
            {
                _plugin.Clear();
                _plugin.Send("SoftwareScan", "CancelScan");
                // Waits only 1500 ms for an acknowledgement; Receive returns null when none
                // arrives within that time, and that null is what the test expects.
                Assert.Null(_plugin.Receive("SoftwareScan", "CancelScan", IsAck, 1500));
            }
            finally
            {
                UIConstants.DiagnosticScanInformation = scan;
                Store.RemoveCurrentAppStateAsync(state.OperationType, state.CurrentOwner).GetAwaiter().GetResult();
                UiPluginHelper.IsRunAllCancelled = false;
            }
        }

        [Fact]
        public void SystemRestartIsAcknowledgedAndRemembered()
        {
            // Restarting itself runs Windows' ShutDown, which is not on this machine.
            Assert.True(IsAck(Ask("System", "ReStart")));
            // The flag is saved after the acknowledgement is sent.
            PluginFixture.WaitUntil(() => AppSetting(EAppSetting.IsSystemRestarted) == "true");
            // Confirms the stored value once the wait has ended, giving a clear failure if it
            // timed out.
            Assert.Equal("true", AppSetting(EAppSetting.IsSystemRestarted));
        }

        [Fact]
        public void FeaturePagesFollowPolicy()
        {
            // Turning ViewHistoryDetails off in policy must clear that one History entry while
            // leaving HistoryList on.
            Policy.FeatureStates[EFeatureName.ViewHistoryDetails] = false;
            try
            {
                // Pages are requested as a comma-separated list. The Unknown entry must not break
                // the answer, and Settings, which was not asked for, comes back as JSON null.
                var info = Body(Ask("FeaturePage", "Get", new { Page = "Init,History,About,Unknown" })).GetProperty("FeatureMappingInfo");
                Assert.True(info.GetProperty("TabSettings").GetProperty("SreOptimization").GetBoolean());
                Assert.True(info.GetProperty("History").GetProperty("HistoryList").GetBoolean());
                Assert.False(info.GetProperty("History").GetProperty("ViewHistoryDetails").GetBoolean());
                Assert.True(info.GetProperty("About").GetProperty("AboutCurrentVersion").GetBoolean());
                Assert.Equal(JsonValueKind.Null, info.GetProperty("Settings").ValueKind);
            }
            finally
            {
                Policy.FeatureStates.Remove(EFeatureName.ViewHistoryDetails);
            }
        }

        [Fact]
        public void FeaturePageForGetSupportAddsTheTemporaryAdminRulesAndAMissingPageIsAnError()
        {
            var support = Body(Ask("FeaturePage", "Get", new { Page = "GetSupport" })).GetProperty("FeatureMappingInfo").GetProperty("GetSupport");
            // The GetSupport page always includes a TorritixConnect entry, whatever its value.
            Assert.True(support.TryGetProperty("TorritixConnect", out _));
            // Offered only to a user without administrator rights.
            Assert.Equal(!Environment.IsPrivilegedProcess, support.GetProperty("EnableTemporaryAdminSession").GetBoolean());

            // A request with no Page property gets an acknowledgement whose Status is false.
            var reply = Ask("FeaturePage", "Get", new { });
            Assert.True(IsAck(reply));
            Assert.False(Header(reply).GetProperty("Status").GetBoolean());
        }

        [Fact]
        public void SystemOptimizationConfigsNameEveryScanArea()
        {
            var body = Body(Ask("SystemOptimization", "GetConfigs"));
            Assert.Equal("Success", body.GetProperty("Header").GetProperty("StatusCode").GetString());
            // Every scan area must have a LastScanDate and an ITAdminEnabled entry under
            // FeaturesAvailable; the area's name is passed as the assertion message so a failure
            // names the area.
            foreach (var area in new[] { "DriversUpdate", "Hardware", "BoostPerformance", "OptimizeNetwork", "VirusMalware" })
            {
                Assert.True(body.GetProperty(area).TryGetProperty("LastScanDate", out _), area);
                Assert.True(body.GetProperty("FeaturesAvailable").GetProperty(area).TryGetProperty("ITAdminEnabled", out _), area);
            }
            // Not entitled by default: no virus and malware scan.
            Assert.False(body.GetProperty("FeaturesAvailable").GetProperty("VirusMalware").GetProperty("EntitlementEnabled").GetBoolean());
        }

        /// <summary>
        /// A pre-check counts as successful only when it is a full answer rather than an
        /// acknowledgement and its Status is true.
        /// </summary>
        private static bool IsPreCheckSuccess(JsonElement reply) => !IsAck(reply) && Header(reply).GetProperty("Status").GetBoolean();

        [Fact]
        public void MigrationStartIsAcknowledgedAndAnswersThePreCheck()
        {
            // The pre-checks reach the other PC once paired (here this PC with itself); the first start subscribes to the pairing's answer.
            Ask("LaunchCDMUI", "Start", null, "PreCheckUI", "PreCheckStatus");
            // Sends a verification code and waits for PairingConfirmation, which pairs this PC
            // with itself.
            Ask("PairingUI", "VerificationCodeResponse", new { VerificationCode = "123456" }, "PairingUI", "PairingConfirmation");
            _plugin.Clear();
            // After pairing, a second start is expected to produce, in order, an acknowledgement,
            // a NetworkNameGet message and a successful PreCheckStatus.
            _plugin.Send("LaunchCDMUI", "Start");
            Assert.NotNull(_plugin.Receive("LaunchCDMUI", "Start", IsAck));
            Assert.NotNull(_plugin.Receive("NetworkUI", "NetworkNameGet"));
            Assert.NotNull(_plugin.Receive("PreCheckUI", "PreCheckStatus", IsPreCheckSuccess));
        }

        [Theory]
        [InlineData("TrustNetwork")]
        [InlineData("CloseApplications")]
        [InlineData("ContinuePreCheck")]
        [InlineData("SetFirewallRuleRequest")]
        [InlineData("CancelPreCheck")]
        public void PreCheckRequestsAreAcknowledgedAndAnswered(string command)
        {
            // Runs the whole start and pairing sequence first, so that each case begins from a
            // paired migration; Clear then drops the replies that sequence left behind.
            MigrationStartIsAcknowledgedAndAnswersThePreCheck();
            _plugin.Clear();
            // Every command gets the same body, with CertificateValidationFailure set to
            // "Timeout".
            _plugin.Send("PreCheckUI", command, new { CertificateValidationFailure = "Timeout" });
            Assert.NotNull(_plugin.Receive("PreCheckUI", command, IsAck));
            // The close-applications pre-check answers with the close status of the applications named for the migration.
            Assert.NotNull(command == "CloseApplications" ? _plugin.Receive("PreCheckUI", "CloseApplicationsResponse", m => !IsAck(m)) : _plugin.Receive("PreCheckUI", "PreCheckStatus", IsPreCheckSuccess));
        }

        [Theory]
        [InlineData("TrustNetwork", "PreCheckStatus")]
        [InlineData("CloseApplications", "CloseApplicationsResponse")]
        public void PreCheckRequestsWithoutAnAckAreStillAnswered(string command, string answer)
        {
            MigrationStartIsAcknowledgedAndAnswersThePreCheck();
            _plugin.Clear();
            // With ackRequired false no acknowledgement is asked for, so only the answer itself is
            // awaited.
            _plugin.Send("PreCheckUI", command, ackRequired: false);
            Assert.NotNull(_plugin.Receive("PreCheckUI", answer));
        }

        [Fact]
        public void CloseApplicationsResponseIsOnlyAcknowledged()
        {
            // A CloseApplicationsResponse sent by the UI only gets an acknowledgement back.
            Assert.True(IsAck(Ask("PreCheckUI", "CloseApplicationsResponse")));
        }

        [Fact]
        public void ContinuePreCheckWithoutTheUsersChoiceAnswersTheGenericMigrationError()
        {
            // Without the user's choice in the body, the answer arrives on MigrationEventUI/Status
            // rather than on PreCheckUI.
            var error = Ask("PreCheckUI", "ContinuePreCheck", new { }, "MigrationEventUI", "Status");
            Assert.False(Header(error).GetProperty("Status").GetBoolean());
            // "2100" is the migration error code this reply must carry.
            Assert.Equal("2100", Body(error).GetProperty("ErrorCode").GetString());
        }
    }
}
