/*
 * Handles the UI's request to cancel a running precheck. If the message asks for an ack, the
 * handler sends one. It then records a job under a new GUID with the cancel-precheck API id and
 * calls CancelPreCheckAsync on the IDataMigration plugin resolved for the UI agent's pre-install
 * service. The task from that call is not awaited. Any exception raised up to that point is logged
 * and answered with a generic error message sent through the message router.
 */
using System;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Plugin.UICore;

using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.UIAgent.Handlers
{
    /// <summary>
    /// Handles the Request from UI for Cancel PreCheck
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PreCheckUICancelPreCheckHandler : BaseHandler
    {
        /// <summary>
        /// SubAgent Resolver to get the instance of 'object' exposed by th CDMAgent
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        private static readonly ILogger _logger = LogManager.GetLogger(typeof(PreCheckUICancelPreCheckHandler), null);

        /// <summary>
        /// Constructor to initialize the object of type 'PreCheckUICancelPreCheckHandler'.
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="pluginResolver"></param>
        public PreCheckUICancelPreCheckHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            // No null check is made here; a null resolver surfaces only when Invoke runs, and the
            // catch path handles it.
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invokes the Scan respective CancelPreCheckAsysc
        ///
        /// </summary>
        /// <param name="message">Holds the Message Data object of type 'BaseModel'.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                _logger.Info("CancelPreCheck: " + message.MessageHeader.MessageID + " " + message.MessageHeader.Command);
                // The ack is sent before the cancel is started, so a later failure leaves the UI
                // with both the ack and the error message.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    _logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                }

                // Each cancel request gets its own GUID, so two cancel messages create two
                // distinct jobs.
                string requestId = Guid.NewGuid().ToString();
                // This job uses the cancel-precheck API id rather than the close-applications id
                // that the other request handlers here use. It remains registered even if the call
                // below throws.
                HandlerUtilities.AddJobDetails(requestId, apiMessageId: EApiMessageId.CancelPreCheckForDataMigration);
                RequestDetails requestDetails = new RequestDetails
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.module
                };
                // If the resolved object is not an IDataMigration, the cast gives null and calling
                // CancelPreCheckAsync throws NullReferenceException, which the catch handles.
                var task = (PluginResolver.GetExternalPlugin(
                               UIPlugin.UIAgent,
                                typeof(IDataMigration),
                                EServiceType.PreInstall
                                ) as IDataMigration)
                                .CancelPreCheckAsync(requestDetails);
                // The logged IsCompleted value is only a snapshot, since the task keeps running
                // after Invoke returns.
                _logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");

            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while canceling precheck:" + exception.Message);
                //Message for UI
                BaseModel uiMessage = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                // The reply does not depend on the incoming message, so every failure sends the UI
                // the same kind of error message.
                MessageRouter.SendMessageToExternalClient(uiMessage);
            }
        }
    }
}
