using System;
using System.Collections.Generic;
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
    /// Handles the UI command for continuing the precheck when user click ok for timeout failed certificates
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PreCheckUIContinuePreCheckHandler : BaseHandler
    {
        /// <summary>
        /// SubAgent Resolver to get the instance of 'object' exposed by th CDMAgent
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        private static readonly ILogger _logger = LogManager.GetLogger(typeof(PreCheckUIContinuePreCheckHandler), null);

        public PreCheckUIContinuePreCheckHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
        {
            PluginResolver = pluginResolver;

        }

        /// <summary>
        /// Invokes the Scan respective ContinuePreCheckAsysc
        ///
        /// </summary>
        /// <param name="message">Holds the Message Data object of type 'BaseModel'.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                _logger.Info("ContinuePreCheck: " + message.MessageHeader.MessageID + " " + message.MessageHeader.Command);
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    _logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                }

                // The job is registered under the close-applications API id, the same id used by
                // the close-applications and firewall handlers.
                string requestId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(requestId, apiMessageId: EApiMessageId.CloseApplicationForDataMigration);
                RequestDetails requestDetails = new RequestDetails
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.module
                };
                // The message body must hold a key named after
                // EErrorDetails.CertificateValidationFailure; a missing key throws
                // KeyNotFoundException and a null value throws NullReferenceException, both ending
                // in the catch after the ack and job registration have already happened.
                string errorSelectedByUser = message.MessageHeader.Message[EErrorDetails.CertificateValidationFailure.ToString()].ToString();
                // A null from the "as" cast fails only at the method call and is reported through
                // the catch.
                var task = (PluginResolver.GetExternalPlugin(
                               UIPlugin.UIAgent,
                                typeof(IDataMigration),
                                EServiceType.PreInstall
                                ) as IDataMigration)
                                .ContinuePreCheckAsync(requestDetails, errorSelectedByUser);

                // The task is not awaited, so this only logs whether it had already completed and
                // faults after this point are not caught here.
                _logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");
            }
            catch (Exception exception)
            {
                // Every failure path, including a malformed message body, sends the UI the same
                // generic error notice.
                _logger.Error("Error occurred while sending PreheckContinue message to CDM:" + exception.Message);
                //Message for UI
                BaseModel uiMessage = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(uiMessage);
            }
        }
    }
}
