using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Runtime.Versioning;


namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    #region PairingUICDMVerificationCodeRequestHandler
    /// <summary>
    /// Handling CDM Verification  Code on Continue in Pairing UI
    /// </summary>
    public class PairingUICDMVerificationCodeRequestHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PairingUICDMVerificationCodeRequestHandler), null);

        /// <summary>
        /// UIVerificationCodeHandler class initializes pairing details response objects
        /// </summary>
        /// <param name="messageRouterManager">IMessage Router Manager pointer is passed</param>
        /// <param name="pluginResolver"></param>
        public PairingUICDMVerificationCodeRequestHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #region Override Method Of BaseHandler
        /// <summary>
        /// UIVerificationCodeHandler invokes when the request received from the UI to validate the verification code.
        /// </summary>
        /// <param name="message">Request message from UI Plugin to handle validation of pairing Url</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // No ack is sent by this handler regardless of the AckRequired flag.
                string requestId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.CDMVerificationCodeRequest);
                RequestDetails requestDetails = new RequestDetails()
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.Device
                };
                // The task is not awaited; logging IsCompleted only records whether it had
                // finished synchronously, not whether it succeeded.
                var task = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Plugin) as IDataMigration).CDMVerificationCodeRequestAsync(requestDetails);
                Logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");

            }
            // Watching possibilities of exceptions
            catch (Exception ex)
            {
                // Only exceptions thrown synchronously, including a null plugin, land here.
                Logger.Error("Error occurred while executing CDM VerificationCode request :" + ex.Message);
                BaseModel modelWithExceptionMsg = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(modelWithExceptionMsg);
            }
        }
        #endregion
    }
    #endregion
}
