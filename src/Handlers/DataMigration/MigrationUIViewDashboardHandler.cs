/*
 * Answers a UI request for the dashboard of one past migration, using records read from the
 * central data store plugin. Invoke acknowledges if asked and takes the migration id from the
 * request. It then fetches activity history, common-file counts, settings counts and migration
 * records, blocking on each async call in turn. The results become report-summary objects plus a
 * formatted start date, start time and elapsed duration in one reply. Any exception, including an
 * unknown id, is logged and answered with the generic data-migration exception response.
 */
using MigrationReportSummary = Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Linq;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    [SupportedOSPlatform("windows")]
    public class MigrationUIViewDashboardHandler : BaseHandler
    {
        /// <summary>
        /// Formats hours, minutes and seconds as two-digit fields; larger hour counts simply widen
        /// the first field.
        /// </summary>
        private const string timeElapsedFormat = "{0:D2}:{1:D2}:{2:D2}";

        /// <summary>
        /// Represents the ILogger interface object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIViewDashboardHandler));
        /// <summary>
        /// Resolves the ICentralDataStore that all reads in Invoke go through.
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Initializes the instance of MigrationUIViewDashboardHandler class
        /// </summary>
        /// <param name="messageRouter">Represents the MessageRouterManager instance</param>        
        public MigrationUIViewDashboardHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Handles the processing of request.
        /// </summary>
        /// <param name="message">Represents the data of type BaseModel to process</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The acknowledgement is sent before any store access, so the UI gets it even if
                // building the dashboard later fails.
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    this.Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }
                // If the request has no migrationId entry, the id stays empty. The lookups below
                // then search for an empty id.
                string migrationID = string.Empty;
                if (message.MessageHeader.Message.ContainsKey(ECdmRequestMessage.migrationId.ToString())){
                    migrationID = message.MessageHeader.Message[ECdmRequestMessage.migrationId.ToString()].ToString();
                }

                // Get list of migration 
                var cdmStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // ConfigureAwait(false).GetAwaiter().GetResult() blocks this handler until the
                // store answers. A fault surfaces as the original exception, not an
                // AggregateException. If the store plugin does not resolve, the ?. leaves
                // migHistory null.
                var migHistory = cdmStore?.GetCDMActivityDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // A null history yields a fresh CdmDataMigration, so later fields come from its
                // defaults. A non-null history with no matching Id yields null, and the null
                // checks below pick fallbacks.
                var migration = migHistory != null ? migHistory.FirstOrDefault(x => x.Id == migrationID) : new CdmDataMigration();
                // TimeElapsedInSeconds is read as seconds here, so a stored 5000 yields
                // 01:23:20.
                var timeElapsed = (migration != null) ? TimeSpan.FromSeconds(migration.TimeElapsedInSeconds) : TimeSpan.MinValue;
                // StartDate is converted to text and parsed back, both using the current culture.
                // Because false is passed, the time is shown as stored, without conversion to
                // local time.
                var startDateAndTime = SplitDateAndTime((migration != null) ? migration.StartDate.ToString() : DateTime.MinValue.ToString(), false);
                var commonFilesDetails = cdmStore?.GetMigrationCommonFilesByMigrationIdAsync(migrationID).ConfigureAwait(false).GetAwaiter().GetResult();
                // The ??= fallbacks turn a null result or a missing store into zeroed counts, so
                // the field reads below do not hit a null reference.
                commonFilesDetails ??= new DataMigrationCommonFiles();

                // Settings Details
                var userSettingsDetails = cdmStore?.GetMigrationSettingsByMigrationIdAsync(migrationID).ConfigureAwait(false).GetAwaiter().GetResult();
                userSettingsDetails ??= new DataMigrationSettings();

                //Got path
                var migrationDetails = cdmStore?.GetCdmDataMigrationsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // First throws if migrationDetails is null or no record has this id. The catch
                // then sends the generic exception response instead of a dashboard.
                var reportPath = new MigrationReportSummary.MigrationReport { Path = migrationDetails.First(x => x.Id == migrationID).MigrationReportPath };
                // Counts are cast to long to fit the report-summary shape; byte totals are copied
                // as they are.
                var userSettingsData = new MigrationReportSummary.UserSettings
                {
                    SuccessSettingsCount = (long)userSettingsDetails.SuccessSettingsCount,
                    SkippedSettingsCount = (long)userSettingsDetails.SkippedSettingsCount,
                    DataTransferredInBytes = userSettingsDetails.DataTransferredInBytes
                };
                var commonFilesData = new MigrationReportSummary.CommonFolder
                {
                    SuccessFileCount = (long)commonFilesDetails.SuccessFileCount,
                    SkippedFileCount = (long)commonFilesDetails.SkippedFileCount,
                    FileBackedUpOrReplacedCount = (long)commonFilesDetails.FileBackedUpOrReplacedCount,
                    DataTransferredInBytes = commonFilesDetails.DataTransferredInBytes,
                    AlreadyExistingDataInBytes = commonFilesDetails.AlreadyExistingDataInBytes
                };

                // The error fields are always filled with fixed values: cdmStatus false and empty
                // error description and code.
                var response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping { MessageID = UIAgentCommandMapping.MigrationHistoryViewDashboard.MessageID, Command = UIAgentCommandMapping.MigrationHistoryViewDashboard.Command}, null, null);
                response.MessageHeader.Message.Add(ECdmRequestMessage.cdmStatus.ToString(), false);
                response.MessageHeader.Message.Add(ECdmRequestMessage.errorDescription.ToString(), string.Empty);
                response.MessageHeader.Message.Add(ECdmRequestMessage.errorCode.ToString(), string.Empty);
                response.MessageHeader.Message.Add(ECdmRequestMessage.migrationDate.ToString(), startDateAndTime[0].ToString());
                response.MessageHeader.Message.Add(ECdmRequestMessage.migrationTime.ToString(), startDateAndTime[1].ToString());
                // (int)TotalHours keeps hours past a full day. For example, 90000 seconds prints
                // 25:00:00, where Hours would give 01.
                response.MessageHeader.Message.Add(ECdmRequestMessage.totalTimeTaken.ToString(), string.Format(timeElapsedFormat, (int)timeElapsed.TotalHours, timeElapsed.Minutes, timeElapsed.Seconds));
                response.MessageHeader.Message.Add(ECdmMigrationDetails.userSettings.ToString(), userSettingsData);
                response.MessageHeader.Message.Add(ECdmRequestMessage.commonFolder.ToString(), commonFilesData);
                response.MessageHeader.Message.Add(ECdmRequestMessage.sourcePC.ToString(), migration != null ? migration.SourcePC.ToString() : string.Empty);
                response.MessageHeader.Message.Add(ECdmRequestMessage.migrationReport.ToString(), reportPath);
                MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Error occurred while executing Migration ViewDashboard request :" + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            }
        }
        /// <summary>
        /// Parses the text with the current culture and optionally converts it to local time.
        /// Returns a two-element array: the date as full month name, two-digit day and four-digit
        /// year, and the time on a 12-hour clock with an AM/PM marker. Text that cannot be parsed
        /// throws FormatException.
        /// </summary>
        private static string[] SplitDateAndTime(string migrationOccured, bool convertToLocalTime = true)
        {
            var dateAndTime = DateTime.Parse(migrationOccured);
            if (convertToLocalTime)
            {
                // ToLocalTime treats a DateTime of Unspecified kind as UTC before converting it.
                dateAndTime = dateAndTime.ToLocalTime();
            }
            var date = dateAndTime.ToString("MMMM dd, yyyy");
            var time = dateAndTime.ToString("hh:mm tt");
            return new string[] { date, time };
        }
    }

}
