/*
 * Handles the UI's request for compatibility status details. It sends an acknowledgement when
 * required, registers a fresh request id as a FetchCDMDetails job, and asks the data migration
 * plugin to start compatibility migration for that UI-sourced request. The plugin call is started
 * but not awaited. Any exception is logged and answered with the shared data migration exception
 * response.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class CompatibilityUICompatibilityStatusDetailsHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityUICompatibilityStatusDetailsHandler));
        private readonly IPluginResolver PluginResolver;

        public CompatibilityUICompatibilityStatusDetailsHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invoke CompatibilityStatusDetails Handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Debug($"CompatibilityStatusDetails: {message.MessageHeader.MessageID} {message.MessageHeader.Command}");
                
                //Send the Acknowledge as latest response needs data that update backend db details
                if (message.MetaData.AckRequired)
                {
                    base.SendAckMessageToExternalClient(message);
                    Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }
                // A new GUID is generated for every message, so repeated requests from the UI are
                // each registered as separate jobs.
                string requestId = Guid.NewGuid().ToString();
                // The job is registered before the plugin call, so the id is already recorded when
                // the migration starts.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.FetchCDMDetails);
                RequestDetails requestDetails = new RequestDetails
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.UI
                };

                IDataMigration dataMigrationService = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.DataMigration) as IDataMigration;
                // Only the start of the task is observed. IsCompleted is logged as it stands at
                // that instant, and a failure stored on the task does not reach the catch below.
                Task sendResponseTask = dataMigrationService.InitializeCompatibilityMigrationAsync(requestDetails);
                Logger.Info($"Successfully sent message to data migration plugin {sendResponseTask.IsCompleted}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending Compatibilty Status details message  to CDM : " + ex.Message);
                BaseModel handleExceptionResponse = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(handleExceptionResponse);
            }
        }

    }
}
