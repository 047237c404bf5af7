// Stand-in for the host's data migration agent: answers through ResponseEvent from the request, this machine playing both PCs (the pre-checks pass once it is paired with itself).
using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.RegularExpressions;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInDataMigration : IDataMigration
    {
        /// <summary>The form of the verification code that pairs the PCs.</summary>
        private const string CodePattern = "^[0-9]{6}$";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(StandInDataMigration));

        private readonly StandInCentralDataStore _dataStore;

        private CompatibilityStatusDetails _compatibility;

        /// <summary>Whether a verification code has paired this PC with itself: until then no pre-check can reach the other PC.</summary>
        private bool _paired;

        /// <summary>The applications the UI last named to be closed before a migration (none until it names some).</summary>
        private string[] _applications = Array.Empty<string>();

        public StandInDataMigration(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> ResponseEvent;

        /// <summary>The old PC's locale and user profile, which the compatibility check compares with this PC's: this PC's own unless a test sets them.</summary>
        public string SourceLocale { get; set; } = CultureInfo.CurrentCulture.Name;

        public string SourceProfile { get; set; } = Environment.UserName;

        /// <summary>Raises, on a worker thread, one response per answer in turn (a null answer is a bare progress report), the last at progress 100.</summary>
        private Task Answer(RequestDetails requestDetails, params IResponseData[] answers)
        {
            var details = new List<RequestDetails> { requestDetails };
            return Task.Run(() =>
            {
                for (int i = 0; i < answers.Length; i++)
                {
                    ResponseEvent?.Invoke(this, new MessageResponse { RequestDetails = details, Progress = 100 * (i + 1) / answers.Length, ResponseData = answers[i] });
                }
            });
        }

        /// <summary>
        /// A pre-check's answers: until paired the connection to the other PC fails; once paired, the given answers, else success.
        /// They come after the probe's moment, as the real agent's do (its callers subscribe to the answer after they call).
        /// </summary>
        private Task PreCheck(RequestDetails requestDetails, params IResponseData[] answers) => Task.Delay(200).ContinueWith(_ => _paired
            ? Answer(requestDetails, answers.Length > 0 ? answers : new IResponseData[] { new PrecheckMigrationResponseData { Success = true, Status = true, ErrorType = EErrorType.None } })
            : AgentResponder.Respond(this, () => ResponseEvent, requestDetails, null,
                new PrecheckMigrationResponseData { Success = false, Status = false, ErrorType = EErrorType.Error, ErrorCategory = ECdmErrorCategory.PreCheckConnectionFailed })).Unwrap();

        /// <summary>The network the PCs are connected over, then success: both PCs being this one, it is this machine's first network that is up.</summary>
        public Task InitializeMigrationAsync(RequestDetails requestDetails)
        {
            string network = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback).Select(n => n.Name).FirstOrDefault();
            return PreCheck(requestDetails, new PrecheckMigrationResponseData { Network = network, ErrorType = EErrorType.None },
                new PrecheckMigrationResponseData { Success = true, Status = true, ErrorType = EErrorType.None });
        }

        /// <summary>Compares the old PC's profile and locale with this PC's; a locale mismatch is reported before a profile one.</summary>
        public Task InitializeCompatibilityMigrationAsync(RequestDetails requestDetails)
        {
            var errors = new List<CompatibilityErrorList>();
            var result = new CompatibilityMigrationResponseData();
            if (SourceProfile != Environment.UserName)
            {
                errors.Add(new CompatibilityErrorList { ErrorCategory = "Profile", DisplayStatus = ECdmDisplayStatus.Failure });
                result = new CompatibilityMigrationResponseData { ErrorCategory = "Profile", ErrorType = "ProfileMismatch", OldPCProfile = SourceProfile, NewPCProfile = Environment.UserName };
            }
            if (SourceLocale != CultureInfo.CurrentCulture.Name)
            {
                errors.Add(new CompatibilityErrorList { ErrorCategory = "Locale", DisplayStatus = ECdmDisplayStatus.Failure });
                result = new CompatibilityMigrationResponseData { ErrorCategory = "Locale", ErrorType = "LocaleMismatch" };
            }
            _compatibility = new CompatibilityStatusDetails { CompatibilityErrorList = errors };
            return Answer(requestDetails, result);
        }

        /// <summary>The last compatibility check's errors (null before any check has run).</summary>
        public Task<CompatibilityStatusDetails> FetchCompatibilityStatusDetailsAsync() => Task.FromResult(_compatibility);

        public Task SetNetworkBatteryStatusDetailsAsync() => Task.CompletedTask;

        public Task InitiateTrustNetworkAsync(RequestDetails requestDetails) => PreCheck(requestDetails);

        /// <summary>Changes no firewall here: it logs the rule asked for.</summary>
        public Task SetFirewallRuleRequestToCDMAsync(RequestDetails requestDetails)
        {
            Logger.Info($"Data migration: a firewall rule for the migration was asked for (request {requestDetails?.RequestId}); this stand-in does not change the firewall.");
            return PreCheck(requestDetails);
        }

        /// <summary>
        /// Closes no process here: of the applications the UI last named, those still running are reported as not closed. A close
        /// status is not the pre-check's end, so it comes without Success; its Status tells whether all are closed.
        /// </summary>
        public Task InitiateClosingApplicationsAsync(RequestDetails requestDetails)
        {
            var running = _applications.Where(name => Process.GetProcessesByName(name).Length > 0).ToList();
            return PreCheck(requestDetails, new PrecheckMigrationResponseData
            {
                ApplicationsList = running, Status = running.Count == 0, ErrorType = EErrorType.None,
                ErrorCategory = running.Count > 0 ? ECdmErrorCategory.ApplicationCloseFailure : ECdmErrorCategory.ApplicationCloseStatusSuccess
            });
        }

        /// <summary>Closes no process here: the named applications still running are reported as not closed.</summary>
        public Task ExtendedInitiateClosingApplicationsAsync(RequestDetails requestDetails, List<UserSettings> userSettings, string[] applications)
        {
            _applications = applications ?? Array.Empty<string>();
            var running = _applications.Where(name => Process.GetProcessesByName(name).Length > 0).ToList();
            return Answer(requestDetails, new ExtendedMigrationPrecheckResponse
            {
                ApplicationsList = running, Success = running.Count == 0, ErrorCategory = running.Count > 0 ? ECdmErrorStatus.Application.ToString() : null
            });
        }

        /// <summary>The user settings name no application, so none is installed.</summary>
        public Task InstallApplicationsAsync(RequestDetails requestDetails, List<UserSettings> userSettings) =>
            Answer(requestDetails, new InstallApplicationResponseData { ApplicationsList = new List<string>(), Success = true });

        public Task ContinuePreCheckAsync(RequestDetails requestDetails, string errorSelectedByUser) => PreCheck(requestDetails);

        public Task CancelPreCheckAsync(RequestDetails requestDetails) => PreCheck(requestDetails);

        public Task CDMVerificationCodeRequestAsync(RequestDetails requestDetails) =>
            Answer(requestDetails, new PairingVerificationCodeRequestData { ValidationRegEx = CodePattern, VerificationCodeLength = 6 });

        /// <summary>A code of the asked form pairs this PC with itself; any other is refused.</summary>
        public Task VerificationCodeResponseAsync(RequestDetails requestDetails, string verificationCode)
        {
            bool matches = Regex.IsMatch(verificationCode ?? string.Empty, CodePattern);
            _paired |= matches;
            return Answer(requestDetails, matches
                ? new PairingConfirmationData { NewPC = true, PairingStatus = "Paired", ModelOfPairedPC = _dataStore.Device?.Model, HostnameOfPairedPC = Environment.MachineName }
                : new PairingConfirmationData { FailureCode = 1, Component = "Pairing", Details = $"'{verificationCode}' does not match {CodePattern}", ErrorCategory = ECdmErrorCategory.General });
        }

        /// <summary>A progress report, then the old PC's (this PC's) user accounts.</summary>
        public Task SendMigrationInfoAsync(RequestDetails requestDetails) => Answer(requestDetails, null, new MigrationInfoDetailsData
        {
            UserSettings = new List<UserSettings>(), UserAccounts = new List<string> { Environment.UserName }, LoggedInUserInfo = Environment.UserName,
            DriveMappings = new List<DriveMapping>(), DriveSpaceInfo = new DriveSpaceInfo()
        });

        /// <summary>The subfolders of the given folders, or a path-not-found failure for the first folder missing.</summary>
        public Task SendFolderTreeDetailsAsync(RequestDetails requestDetails, string[] folders)
        {
            string missing = folders?.FirstOrDefault(folder => !Directory.Exists(folder));
            return Answer(requestDetails, missing != null
                ? new FolderTreeDetailsList { FailureCode = "3", Description = $"{missing} does not exist", ErrorCategory = ECdmErrorCategory.General.ToString() }
                : new FolderTreeDetailsList { FailureCode = "0", FolderTreeDetails = (folders ?? Array.Empty<string>()).SelectMany(Directory.EnumerateDirectories).Cast<object>().ToList() });
        }

        /// <summary>Both PCs being this one, the transfer speed is this machine's: bytes per second of writing a 4 MB file.</summary>
        public Task SendEstimatedTimeResponseAsync(RequestDetails requestDetails)
        {
            string file = Path.GetTempFileName();
            var watch = Stopwatch.StartNew();
            File.WriteAllBytes(file, new byte[4 << 20]);
            double speed = (4 << 20) / Math.Max(watch.Elapsed.TotalSeconds, 1e-6);
            File.Delete(file);
            return Answer(requestDetails, new MigrationEstimatedTimeResponseData { AverageTransferSpeed = speed });
        }

        public Task SetDriveMappingMessageAsync(RequestDetails requestDetails, List<DriveMapping> driveMappings) =>
            Answer(requestDetails, new RecalculateSpaceInfoData { DriveMappings = driveMappings });

        public Task SendRecalculateSpaceInfoMessageAsync(RequestDetails requestDetails, bool isDestinationDriveSpaceInfoRequest, List<SelectedCommonFiles> selectedCommonFiles,
            List<DeselectedCommonFiles> unCheckedFolders, List<DriveMapping> driveMappings, DriveSpaceInfo destinationDriveSpaceInfo) =>
            Answer(requestDetails, new RecalculateSpaceInfoData { DriveMappings = driveMappings, DriveSpaceInfo = destinationDriveSpaceInfo });

        /// <summary>
        /// Migrates the selected settings onto this same PC: started, progress, completed; the migration is recorded as completed in the data store
        /// (with a report file when reporting is enabled) under a new id.
        /// </summary>
        public Task SendMigrationStartMessageAsync(List<UserSettings> userSettings, CdmMigrationCommonFolder commonFileSelectionInfo, List<DriveMapping> driveMappings,
            DriveSpaceInfo destinationDriveSpaceInfo, bool isReportingEnabled, RequestDetails requestDetails, string sessionId)
        {
            var id = Guid.NewGuid();
            var migration = new CdmDataMigration { Id = id.ToString(), MigrationStatus = ECdmReqMsg.completed, StartDate = DateTime.Now, EndDate = DateTime.Now, SourcePC = Environment.MachineName };
            var settings = new DataMigrationSettings
            {
                DataMigrationId = id, SuccessSettingsCount = userSettings?.Count ?? 0, DataTransferredInBytes = userSettings?.Sum(s => s.DataTransferredInBytes) ?? 0
            };
            if (isReportingEnabled)
            {
                migration.MigrationReportPath = Path.Combine(_dataStore.Install.ProgramDataDir, "Migration", $"{id}.json");
                Directory.CreateDirectory(Path.GetDirectoryName(migration.MigrationReportPath));
                File.WriteAllText(migration.MigrationReportPath, JsonSerializer.Serialize(settings));
            }
            _dataStore.DataMigrations.Add(migration);
            _dataStore.DataMigrationSettings.Add(settings);
            _dataStore.DataMigrationCommonFiles.Add(new DataMigrationCommonFiles { DataMigrationId = id });
            return Answer(requestDetails, new MigrationStartData { MigrationCategory = userSettings?.Count > 0 ? FolderTreeCategory.UserSettings.ToString() : FolderTreeCategory.Common.ToString() },
                new MigrationStatusData { MigrationId = migration.Id, SettingMigrationProgress = 100, CommonFileProgress = 100 }, new MigrationCompleteOnTargetData { Result = true });
        }

        /// <summary>A migration here completes as it starts: nothing is left to stop.</summary>
        public Task SendMigrationStopMessageAsync(RequestDetails requestDetails) => Answer(requestDetails, new IResponseData[] { null });

        public Task CancelMigrationAsync(RequestDetails requestDetails) => Answer(requestDetails, new IResponseData[] { null });

        /// <summary>The summary of the recorded migration with the id (no data when none has it).</summary>
        public Task ViewSummaryAsync(RequestDetails requestDetails, string migrationId)
        {
            var migration = _dataStore.DataMigrations.FirstOrDefault(m => m.Id == migrationId);
            var settings = _dataStore.DataMigrationSettings.FirstOrDefault(s => s.DataMigrationId.ToString() == migrationId);
            return Answer(requestDetails, migration == null ? null : new MigrationReportResponseData
            {
                MigratedFrom = migration.SourcePC, TimeElapsed = (migration.EndDate - migration.StartDate).ToString(@"hh\:mm\:ss"),
                MigrationOccuredDate = migration.StartDate.ToString("MMMM dd, yyyy"), MigrationOccuredTime = migration.StartDate.ToString("hh:mm tt"),
                UserSettings = new UserSettings { SuccessSettingsCount = settings?.SuccessSettingsCount ?? 0, DataTransferredInBytes = settings?.DataTransferredInBytes ?? 0 },
                CommonFolder = new CommonFolder(), MigrationReport = new MigrationReport { Path = migration.MigrationReportPath }
            });
        }

        /// <summary>The detail report of the recorded migration with the id, in the asked categories (no data when none has it).</summary>
        public Task ViewDetailReportAsync(RequestDetails requestDetails, string migrationId, List<string> categories, ReportFolderTreeDetailsToCdm folderTreeDetails)
        {
            var migration = _dataStore.DataMigrations.FirstOrDefault(m => m.Id == migrationId);
            var settings = _dataStore.DataMigrationSettings.FirstOrDefault(s => s.DataMigrationId.ToString() == migrationId);
            return Answer(requestDetails, migration == null ? null : new MigrationDetailedReportResponseData
            {
                MigrationId = migrationId, MigrationReport = new MigrationReport { Path = migration.MigrationReportPath },
                SumamryData = (categories ?? new List<string>()).ToDictionary(category => category, category => (object)(category == ECdmMigrationDetails.userSettings.ToString() ? settings?.SuccessSettingsCount ?? 0 : 0)),
                UserAccounts = new List<string> { Environment.UserName }, UserSettings = new UserSettings { SuccessSettingsCount = settings?.SuccessSettingsCount ?? 0 },
                FolderTreeDetailsCoreToUI = (folderTreeDetails?.Category ?? new List<string>()).Cast<object>().ToList()
            });
        }

        /// <summary>The subfolders of the report tree's root directories.</summary>
        public Task ExpandDetailReportTreeAsync(RequestDetails requestDetails, string category, List<string> destinationDrives, ReportFolderTreeDetailsToCdm folderTreeDetails) =>
            Answer(requestDetails, new MigrationDetailedReportResponseData
            {
                SumamryData = new Dictionary<string, object> { ["category"] = category },
                FolderTreeDetailsCoreToUI = (folderTreeDetails?.RootDirectory ?? new List<string>()).Where(Directory.Exists).SelectMany(Directory.EnumerateDirectories).Cast<object>().ToList()
            });
    }
}
