/*
 * Starts a data migration requested from the UI. It first resets three migration app settings in
 * the central data store, waiting for each write to finish. It then parses user settings, the
 * common file selection, drive mappings, destination drive space info and the reporting flag from
 * the message. Next it registers a new job id and sends the start request, with the current
 * session id, to the data migration plugin. Finally it deletes the data migration notification. An
 * exception in any of these steps is logged and answered with a generic data migration error
 * message to the external client.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    /// <summary>
    /// This handler used to send migration start request to UI Agent
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MigrationUIStartHandler : BaseHandler
    {
        #region Private

        /// <summary>
        ///  Instance of ILogger
        ///  </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIStartHandler));
        /// <summary>
        /// PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion
        #region Constructor

        /// <summary>
        /// This constructor used to initializes MigrationUIStartHandler class instance
        /// </summary>
        /// <param name="messageRouterManager">an object of IMessageRouterManager to access all the message router utilities</param>
        /// <param name="pluginResolver">an object of the IPluginResolver to handle all plugin registration and interractions</param>
        public MigrationUIStartHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            // Used on every Invoke to resolve the internal data store, the notification manager
            // and the external data migration plugin.
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Invoke method is used to send the start request to UIAgent and ClientShell.
        /// </summary>
        /// <param name="message">Message containing the migration start details from UI</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Because of the ?. calls below, the three settings writes are silently skipped
                // when no data store is resolved, and the start still goes ahead.
                var centralDataStore = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
                // GetResult blocks until the write finishes, so each setting is stored before the
                // start request is sent. ConfigureAwait(false) keeps the continuation off any
                // captured context while this thread waits, and GetResult rethrows the original
                // exception rather than an AggregateException.
                centralDataStore?.SaveAppSettingValueAsync(EAppSetting.IsMigrationRemindMeLaterClicked, "false").ConfigureAwait(false).GetAwaiter().GetResult();
                Logger.Debug("Saved IsMigrationRemindMeLaterClicked value in appsettings as FALSE");
                centralDataStore?.SaveAppSettingValueAsync(EAppSetting.IsMigrationNextClicked, "false").ConfigureAwait(false).GetAwaiter().GetResult();
                Logger.Debug("Saved IsMigrationRemindMeLaterClicked value in appsettings as FALSE");
                // A null value is stored for the timestamp.
                centralDataStore?.SaveAppSettingValueAsync(EAppSetting.CancelledMigrationTimeStamp, null).ConfigureAwait(false).GetAwaiter().GetResult();
                Logger.Debug("Saved Data Migration: Remind me later Time as Null");

                // The payloads are parsed only after the settings are reset. A malformed payload
                // therefore still leaves the three settings already cleared when the catch block
                // runs.
                List<UserSettings>? userSettings = JsonSerializer.Deserialize<List<UserSettings>>(message.MessageHeader.Message[ECdmMigrationDetails.UserSettings.ToString()].ToString());

                CdmMigrationCommonFolder? commonFileSelectionInfo = JsonSerializer.Deserialize<CdmMigrationCommonFolder>(message.MessageHeader.Message[ECdmRequestMessage.CommonFileSelectionInfo.ToString()].ToString());

                // The JSON text "null" gives a null list here, which is passed to the plugin
                // as-is.
                List<DriveMapping> driveMappings = JsonSerializer.Deserialize<List<DriveMapping>>(message.MessageHeader.Message[ECdmMigrationDetails.DriveMappings.ToString()].ToString());

                DriveSpaceInfo destinationDriveSpaceInfo = JsonSerializer.Deserialize<DriveSpaceInfo>(message.MessageHeader.Message[ECdmMigrationDetails.DestinationDriveSpaceInfo.ToString()].ToString());

                // Parsed like the other flags: "True" becomes "true" and then true, while text
                // other than true or false throws FormatException.
                bool isReportingEnabled = Convert.ToBoolean(message.MessageHeader.Message[ECdmMigrationDetails.IsReportingEnabled.ToString()].ToString().ToLowerInvariant());

                // The session id is read from a shared constant at call time and sent unchanged.
                string sessionId = ApplicationConstants.SessionId;

                string requestId = Guid.NewGuid().ToString();

                // Registered under CDM_START_MIGRATION before the request leaves, with a new GUID
                // on every call.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.CDM_START_MIGRATION);

                RequestDetails requestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.LocalUI };

                var iDataMigration = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Client)) as IDataMigration;
                // Not awaited: startTask.IsCompleted below is only a snapshot, and faults after the
                // call are not caught here.
                var startTask = iDataMigration.SendMigrationStartMessageAsync(userSettings, commonFileSelectionInfo, driveMappings, destinationDriveSpaceInfo, isReportingEnabled, requestDetails, sessionId);

                Logger.Info($"Successfully Send message to data migration plugin {startTask.IsCompleted}");
                // The notification is removed as soon as the start request is issued, not when it
                // completes, and the delete task is not awaited.
                var notificationManager = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager))) as INotificationManager;
                notificationManager.DeleteNotificationAsync(ENotificationName.DataMigrationNotification);
            }
            catch (Exception ex)
            {
                // Only the message text is logged.
                Logger.Error($"MigrationUI Start: Exception occurred while starting migration: {ex.Message} ");

                // The error model carries no exception detail.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);

            }
        }
        #endregion
    }
}
