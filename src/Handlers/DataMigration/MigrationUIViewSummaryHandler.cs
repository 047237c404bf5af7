/*
 * Passes a UI request for a migration summary on to the CDM data-migration service. Invoke
 * acknowledges if required, registers a new job id under the summary-report message id and reads
 * the required migration id. It then starts ViewSummaryAsync without awaiting it. Exceptions
 * thrown before or during that call are logged and answered with the generic data-migration
 * exception response.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    [SupportedOSPlatform("windows")]
    public class MigrationUIViewSummaryHandler : BaseHandler
    {
        /// <summary>
        /// Represents the ILogger interface object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIViewSummaryHandler));
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Initializes the instance of MigrationUIViewSummaryHandler class
        /// </summary>
        /// <param name="messageRouter">Represents the MessageRouterManager instance</param>    
        public MigrationUIViewSummaryHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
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
                    this.Logger.Debug($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }

                // The job is registered before the migration id is read. A request that then fails
                // on the id still leaves its job entry recorded.
                var jobId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(jobId, EApiMessageId.MigrationViewSummaryReport);
                var requestDetails = new RequestDetails
                {
                    RequestId = jobId,
                    ScanSource = EScanSource.UI
                };

                // The id is read with no ContainsKey check, unlike the detail-report handler. A
                // null entry throws at ToString, and the catch sends the generic exception
                // response.
                string migrationID = message.MessageHeader.Message[ECdmRequestMessage.migrationId.ToString()].ToString();

                var cdmService = this.PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.CDM) as IDataMigration;

                
                // The task is not awaited, so only exceptions thrown synchronously by this call
                // reach the catch.
                cdmService.ViewSummaryAsync(requestDetails, migrationID);
            }
            catch (Exception ex)
            {
                // The failure is logged at Debug level, while the sibling handlers log failures as
                // errors.
                this.Logger.Debug("Exception thrown while sending view summary request to CDM from UI-" + ex.Message);
                var response = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(response);
            
            }
        }
    }
}
