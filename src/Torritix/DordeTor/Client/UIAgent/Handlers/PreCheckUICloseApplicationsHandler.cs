/*
 * Handles the UI's close-applications precheck command. If the message asks for an ack, the
 * handler sends one first. It then registers a job under a new GUID and calls
 * InitiateClosingApplicationsAsync on the IDataMigration plugin resolved for the UI agent's
 * pre-install service. The returned task is not awaited, so Invoke returns as soon as the work has
 * been started. Any exception raised before then is logged and answered with a generic
 * data-migration error message sent to the external client.
 */
using System;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.UIAgent.Handlers
{
    /// <summary>
    /// Handles request from UI for Precheck CloseApplications 
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PreCheckUICloseApplicationsHandler : BaseHandler
    {
        /// <summary>
        /// SubAgent Resolver to get the instance of 'object' exposed by th CDMAgent
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        private static readonly ILogger _logger = LogManager.GetLogger(typeof(PreCheckUICloseApplicationsHandler), null);

        /// <summary>
        /// Constructor to initialize the object of type 'PreCheckUICloseApplicationsHandler'.
        /// </summary>
        /// <param name="messageRouter"></param>
        public PreCheckUICloseApplicationsHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
        {
            // The resolver is stored without a null check, so a null resolver only fails inside
            // Invoke, where the catch turns it into the UI error message.
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invokes the Scan respective Close Applications
        /// </summary>
        /// <param name="message">Holds the Message Data object of type 'BaseModel'.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                _logger.Info("CloseApplications: " + message.MessageHeader.MessageID + " " + message.MessageHeader.Command);
                // The ack is sent before any work starts, so if a later step fails the UI receives
                // both the ack and the error message.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    _logger.Info(string.Format("Acknowledge send for Message for UI: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                }
                // Each call makes a fresh GUID, so a repeated message starts a separate job with a
                // different id.
                string requestId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(requestId, apiMessageId: EApiMessageId.CloseApplicationForDataMigration);
                RequestDetails requestDetails = new RequestDetails
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.module
                };
                // The 'as' cast yields null when the resolved plugin is not an IDataMigration, and
                // the method call on it then throws NullReferenceException into the catch.
                var task = (PluginResolver.GetExternalPlugin(
                            UIPlugin.UIAgent,
                            typeof(IDataMigration),
                            EServiceType.PreInstall
                            ) as IDataMigration)
                            .InitiateClosingApplicationsAsync(requestDetails);
                // IsCompleted only shows the task's state at this moment, and faults raised inside
                // the task after this point never reach the catch below.
                _logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");

            }
            catch (Exception exception)
            {
                _logger.Error("Unable to process PreCheckCloseApplications Response command from UI:" + exception.Message);
                //Message for UI
                BaseModel uiMessage = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                // The error message is built with no input from the failed message, so it carries
                // nothing that links it to the incoming message id.
                MessageRouter.SendMessageToExternalClient(uiMessage);
            }
        }
    }
}
