/*
 * Gives fixed names to the message pairs exchanged with the UI, where each pair is a MessageID and
 * a Command. Many entries share a MessageID and differ only by Command, and some Commands, such as
 * "Stop" or "CloseApplicationsResponse", appear under more than one MessageID. Only the full pair
 * tells entries apart. Every entry is a static auto-property created once, when the class is first
 * used. Because the setters are public, code in the same assembly can swap an entry, and every
 * later reader then sees the new pair.
 */
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Static class to map messages from UI.
    /// </summary>
    static class UIAgentCommandMapping
    {
        /// <summary>
        /// This pair and the next share MessageID "HardwareDevice" and differ only in Command
        /// ("EnumerationResult" versus "DoEnumeration").
        /// </summary>
        public static CommandMapping HardwareDevice { get; set; } = new CommandMapping { MessageID = "HardwareDevice", Command = "EnumerationResult" };
        public static CommandMapping HardwareDeviceDoEnumeration { get; set; } = new CommandMapping { MessageID = "HardwareDevice", Command = "DoEnumeration" };
        /// <summary>
        /// This pair uses MessageID "CancelJob" rather than "HardwareDevice". Its Command "Stop" is
        /// the same word MigrationUIStop uses, so matching on Command alone would confuse the two.
        /// </summary>
        public static CommandMapping HardwareScanCancelScan { get; set; } = new CommandMapping { MessageID = "CancelJob", Command = "Stop" };
        /// <summary>
        /// This entry and the next are the only ones under "UIEntitlement".
        /// </summary>
        public static CommandMapping UIEntitlementGetBannerDetails { get; set; } = new CommandMapping { MessageID = "UIEntitlement", Command = "GetBannerDetails" };
        public static CommandMapping OfferStoreDetailsResponse { get; set; } = new CommandMapping { MessageID = "UIEntitlement", Command = "GetOfferStoreDetailsResponse" };
        public static CommandMapping ManualCaseShowHandler { get; set; } = new CommandMapping { MessageID = "ManualCase", Command = "Show" };
        public static CommandMapping ManualCaseCreateCaseStatusHandler { get; set; } = new CommandMapping { MessageID = "ManualCase", Command = "CreateCaseStatus" };
        /// <summary>
        /// This entry and the next share MessageID "PreCheckExtendedUI". The next one's Command
        /// "CloseApplicationsResponse" also appears under "PreCheckUI", so the MessageID is what
        /// separates them.
        /// </summary>
        public static CommandMapping InstallApllicationsResponse { get; set; } = new CommandMapping { MessageID = "PreCheckExtendedUI", Command = "InstallApllicationsResponse" };
        public static CommandMapping PreCheckExtendedUICloseApplicationsResponseHandler { get; set; } = new CommandMapping { MessageID = "PreCheckExtendedUI", Command = "CloseApplicationsResponse" };
        /// <summary>
        /// Entries under "Migration" are split between this block and the one that begins with
        /// MigrationStatus further down.
        /// </summary>
        public static CommandMapping MigrationReportResponse { get; set; } = new CommandMapping { MessageID = "Migration", Command = "ReportResponse" };
        public static CommandMapping MigrationDetailedReport { get; set; } = new CommandMapping { MessageID = "Migration", Command = "DetailedReport" };
        public static CommandMapping MigrationEntitlementUIRemindMeLater { get; set; } = new CommandMapping { MessageID = "MigrationEntitlementUI", Command = "RemindMeLater" };
        public static CommandMapping CompatibilityUIStatusDetails { get; set; } = new CommandMapping { MessageID = "CompatibilityUI", Command = "CompatibilityStatusDetails" };
        /// <summary>
        /// "MigrationInfoUI" carries four Commands here: InitStatus, Details,
        /// FolderTreeDetailsResponse and SetUpdatedDriveMapping.
        /// </summary>
        public static CommandMapping MigrationInfoUIStatusHandler { get; set; } = new CommandMapping { MessageID = "MigrationInfoUI", Command = "InitStatus" };
        public static CommandMapping MigrationInfoUIDetailsHandler { get; set; } = new CommandMapping { MessageID = "MigrationInfoUI", Command = "Details" };
        public static CommandMapping FolderTreeDetailsResponse { get; set; } = new CommandMapping { MessageID = "MigrationInfoUI", Command = "FolderTreeDetailsResponse" };
        /// <summary>
        /// Its MessageID is "MigrationInfo", not the "MigrationInfoUI" used on the lines around it,
        /// so only that exact string forms this pair.
        /// </summary>
        public static CommandMapping MigrationInfoRecalculateSpaceInformationResponse { get; set; } = new CommandMapping { MessageID = "MigrationInfo", Command = "RecalculateSpaceInformationResponse" };
        public static CommandMapping MigrationSetDriveMappingUpdate { get; set; } = new CommandMapping { MessageID = "MigrationInfoUI", Command = "SetUpdatedDriveMapping" };
        public static CommandMapping MigrationEventUIHandler { get; set; } = new CommandMapping { MessageID = "MigrationEventUI", Command = "Status" };
        /// <summary>
        /// This entry and the next are the two "PairingUI" commands.
        /// </summary>
        public static CommandMapping PairingUICDMPairingConfirmationRequest { get; set; } = new CommandMapping { MessageID = "PairingUI", Command = "PairingConfirmation" };
        public static CommandMapping PairingUICDMVerificationCodeRequest { get; set; } = new CommandMapping { MessageID = "PairingUI", Command = "CDMVerificationCodeRequest" };
        public static CommandMapping MigrationStatus { get; set; } = new CommandMapping { MessageID = "Migration", Command = "Status" };
        public static CommandMapping MigrationCompleteOnTarget { get; set; } = new CommandMapping { MessageID = "Migration", Command = "CompleteOnTarget" };
        public static CommandMapping MigrationEstimatedTimeResponse { get; set; } = new CommandMapping { MessageID = "Migration", Command = "EstimatedTimeResponse" };
        /// <summary>
        /// "MigrationUI" carries Start, Cancel, Stop and ExpandDetailReportTree here, plus
        /// ViewDashboard further down under MigrationHistoryViewDashboard.
        /// </summary>
        public static CommandMapping MigrationUIStart { get; set; } = new CommandMapping { MessageID = "MigrationUI", Command = "Start" };
        public static CommandMapping MigrationUICancel { get; set; } = new CommandMapping { MessageID = "MigrationUI", Command = "Cancel" };
        public static CommandMapping MigrationUIStop { get; set; } = new CommandMapping { MessageID = "MigrationUI", Command = "Stop" };
        public static CommandMapping MigrationUIExpandDetailReportTreeHandler { get; set; } = new CommandMapping { MessageID = "MigrationUI", Command = "ExpandDetailReportTree" };
        public static CommandMapping NetworkNameHandler { get; set; } = new CommandMapping { MessageID = "NetworkUI", Command = "NetworkNameGet" };
        /// <summary>
        /// These three "PreCheckUI" entries sit alongside the "PreCheckExtendedUI" pair above and
        /// match a different MessageID.
        /// </summary>
        public static CommandMapping PreCheckUIPrecheckStatusHandler { get; set; } = new CommandMapping { MessageID = "PreCheckUI", Command = "PreCheckStatus" };
        public static CommandMapping PreCheckUIContinuePreCheckHandler { get; set; } = new CommandMapping { MessageID = "PreCheckUI", Command = "ContinuePreCheck" };
        public static CommandMapping PreCheckUICloseApplicationsResponseHandler { get; set; } = new CommandMapping { MessageID = "PreCheckUI", Command = "CloseApplicationsResponse" };
        public static CommandMapping MigrationHistoryViewDashboard { get; set; } = new CommandMapping { MessageID = "MigrationUI", Command = "ViewDashboard" };
        /// <summary>
        /// "SoftwareScan" appears here with StopSRE and again later with CancelComplete.
        /// </summary>
        public static CommandMapping SoftwareScanStopSRE { get; set; } = new CommandMapping { MessageID = "SoftwareScan", Command = "StopSRE" };
        /// <summary>
        /// The six "DriversDownload" entries start here and share one MessageID with distinct
        /// Commands.
        /// </summary>
        public static CommandMapping DriversDownloadScanHandler { get; set; } = new CommandMapping { MessageID = "DriversDownload", Command = "Start" };
        public static CommandMapping DriverScanStatusHandler { get; set; } = new CommandMapping { MessageID = "DriversDownload", Command = "ScanStatus" };
        public static CommandMapping DriversInstallationHandler { get; set; } = new CommandMapping { MessageID = "DriversDownload", Command = "DriverInstallStatus" };
        public static CommandMapping DriversManualDownloadInstallationHandler { get; set; } = new CommandMapping { MessageID = "DriversDownload", Command = "InstallManualDriversStatus" };
        public static CommandMapping DriversDownloadCancelStatusHandler { get; set; } = new CommandMapping { MessageID = "DriversDownload", Command = "CancelDriversInstallationStatus" };
        public static CommandMapping DownloadAutoInstallDriversHandler { get; set; } = new CommandMapping { MessageID = "DriversDownload", Command = "Install" };
        /// <summary>
        /// The MessageID string here differs from "DriversDownload", so this pair is not grouped
        /// with the entries above.
        /// </summary>
        public static CommandMapping DriverDownloadCancelOperationHandler { get; set; } = new CommandMapping { MessageID = "DriverDownlaod", Command = "CancelOperation" };
        /// <summary>
        /// Each remaining entry is the only one in this class with its MessageID.
        /// </summary>
        public static CommandMapping ViewHisoryHandler { get; set; } = new CommandMapping { MessageID = "History", Command = "GetDetails" };
        public static CommandMapping ViewSystemOptimizeScanResultsHandler { get; set; } = new CommandMapping { MessageID = "SystemOptimization", Command = "ScanResults" };
        public static CommandMapping SoftwareScanCancelCompleteHandler { get; set; } = new CommandMapping { MessageID = "SoftwareScan", Command = "CancelComplete" };
        public static CommandMapping HwRemediationCaseCreateStatusHandler { get; set; } = new CommandMapping { MessageID = "HwRemediation", Command = "CreateCaseStatus" };
        public static CommandMapping SurveyCheckHandler { get; set; } = new CommandMapping { MessageID = "Survey", Command = "Check" };
        public static CommandMapping ForceCloseUIHandler { get; set; } = new CommandMapping { MessageID = "ForceClose", Command = "UI" };
    }
}
