/*
 * Passes a pre-check request to close applications from the UI on to the CDM data-migration
 * service. Invoke acknowledges if required and registers a new job id under the close-applications
 * message id. It reads the list of required applications and the optional user settings from the
 * request, then starts ExtendedInitiateClosingApplicationsAsync without awaiting it. Exceptions
 * thrown before or during that call are logged and answered with the generic data-migration
 * exception response.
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
    public class PreCheckExtendedUICloseApplicationsHandler : BaseHandler
    {
        /// <summary>
        /// Represents the ILogger interface object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(PreCheckExtendedUICloseApplicationsHandler));
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Initializes the instance of PreCheckExtendedUICloseApplicationsHandler class
        /// </summary>
        /// <param name="messageRouter">Represents the MessageRouterManager instance</param>    
        public PreCheckExtendedUICloseApplicationsHandler(IMessageRouterManager messageRouter,IPluginResolver pluginResolver) : base(messageRouter)
        {
            this.PluginResolver = pluginResolver;
        }
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    this.Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }
                // The job is registered before the request fields are parsed, so a parse failure
                // below still leaves the job entry recorded.
                var jobId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(jobId, EApiMessageId.MigrationCloseApplications);
                var requestDetails = new RequestDetails
                {
                    RequestId = jobId,
                    ScanSource = EScanSource.UI
                };

                // The application list starts as an empty array, so the service gets a non-null
                // list when the required entry is null. The user settings list, by contrast, stays
                // null in that case.
                var appList = System.Array.Empty<string>();
                if (message.MessageHeader.Message[ECdmErrorStatus.required.ToString()] != null)
                {
                    // The required entry's string form is handed to ArrayConverter.Read, and its
                    // result replaces the empty array.
                    appList = ArrayConverter.Read(message.MessageHeader.Message[ECdmErrorStatus.required.ToString()].ToString());
                }

                var userSettingsList = (List<MigrationReportSummary.UserSettings>)null;
                if (message.MessageHeader.Message[ECdmMigrationDetails.userSettings.ToString()] != null)
                {
                    // The entry's string form is parsed as a JSON array of UserSettings. Malformed
                    // JSON throws JsonException into the catch.
                    userSettingsList = JsonSerializer.Deserialize<List<MigrationReportSummary.UserSettings>>(message.MessageHeader.Message[ECdmMigrationDetails.userSettings.ToString()].ToString());
                }

                var cdmService = this.PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.CDM) as IDataMigration;

                // The task is not awaited, so only exceptions thrown synchronously by this call,
                // such as a null cdmService, reach the catch.
                cdmService.ExtendedInitiateClosingApplicationsAsync(requestDetails, userSettingsList, appList);

            }
            catch (Exception ex)
            {
                // The log keeps only the exception message. The UI receives the shared
                // data-migration exception response.
                this.Logger.Error("Unable to process PreCheck->CloseApplications Response command from UI:" + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            }
        }
    }
}
