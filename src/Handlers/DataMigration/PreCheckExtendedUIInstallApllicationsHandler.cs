/*
 * Passes a pre-check request to install applications from the UI on to the CDM data-migration
 * service. Invoke acknowledges if required and deserializes the optional user settings list from
 * the request's JSON text. It registers a new job id under the install-applications message id and
 * starts InstallApplicationsAsync. The returned task is only inspected for logging, not awaited.
 * Exceptions thrown before or during that call are logged and answered with the generic
 * data-migration exception response.
 */
using MigrationReportSummary = Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    [SupportedOSPlatform("windows")]
    public class PreCheckExtendedUIInstallApllicationsHandler : BaseHandler
    {
        /// <summary>
        /// Represents the ILogger interface object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(PreCheckExtendedUIInstallApllicationsHandler));
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Initializes the instance of PreCheckExtendedUIInstallApllicationsHandler class
        /// </summary>
        /// <param name="messageRouterManager">Represents the MessageRouterManager instance</param>    
        public PreCheckExtendedUIInstallApllicationsHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                this.Logger.Info("Precheck Extended UI Install Applications");
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    this.Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }

                // Extracting the userSettingsList
                var userSettingsList = (List<MigrationReportSummary.UserSettings>)null;
                // When the userSettings entry is null, the list stays null and the service
                // receives null.
                if (message.MessageHeader.Message[ECdmMigrationDetails.userSettings.ToString()] != null)
                {
                    // The entry's string form is parsed as a JSON array of UserSettings. Malformed
                    // JSON throws JsonException, which the catch turns into the generic exception
                    // response.
                    userSettingsList = JsonSerializer.Deserialize<List<MigrationReportSummary.UserSettings>>(message.MessageHeader.Message[ECdmMigrationDetails.userSettings.ToString()].ToString());
                }

                // A new GUID job id is recorded with HandlerUtilities and sent as the RequestId,
                // marked as coming from the UI.
                var jobId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(jobId, EApiMessageId.MigrationInstallApplications);
                var requestDetails = new RequestDetails
                {
                    RequestId = jobId,
                    ScanSource = EScanSource.UI
                };
                // If the resolved plugin is not an IDataMigration, as yields null and the next
                // call throws into the catch.
                var cdmService = this.PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.CDM) as IDataMigration;

                var cdmTask = cdmService.InstallApplicationsAsync(requestDetails, userSettingsList);

                // IsCompleted only shows whether the task had already finished at this moment. No
                // result is read, and later faults in the task do not reach the catch.
                this.Logger.Debug($"Received result From CDM-{cdmTask.IsCompleted}");
            }
            catch (Exception ex)
            {

                this.Logger.Error("Unable to process PreCheck->Install Application Response command from UI:" + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            
            }
        }
    }
}
