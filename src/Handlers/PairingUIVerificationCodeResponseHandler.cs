/*
 * Forwards a verification code typed in the pairing UI to the data migration plugin. Invoke
 * acknowledges the request when required and registers a new GUID under the
 * CDMVerificationCodeRequest job type. It reads the VerificationCode entry from the payload and
 * passes the code with a device-scoped request to the plugin. The plugin call is not awaited.
 * Failures raised before it returns send the data-migration error model to the external client.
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


namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("Windows")]
    #region PairingUIVerificationCodeResponseHandler
    /// <summary>
    /// Verification Code Response From UI
    /// </summary>
    public class PairingUIVerificationCodeResponseHandler : BaseHandler
    {
        #region Private Variables
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PairingUIVerificationCodeResponseHandler), null);
        /// <summary>
        /// Resolves the external data migration plugin on each request.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructors
        /// <summary>
        /// UIVerificationCodeResponseHandler class initializes verification code details response objects
        /// </summary>
        /// <param name="messageRouterManager">IMessage Router Manager pointer is passed</param>
        /// <param name="pluginResolver"></param>
        public PairingUIVerificationCodeResponseHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// UIVerificationCodeResponseHandler invokes when the verification code is received from the UI to validate the Destination verification code.
        /// </summary>
        /// <param name="message">Request message from UI Plugin to handle validation of verification code</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The acknowledgement goes out before the code is read, so a request missing the
                // code is acknowledged and then also receives the error model.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Ack request message send for Message:" + message.MessageHeader.MessageID + " and Command:" + message.MessageHeader.Command);
                }
                Logger.Info("VerificationCodeResponse " + message.MessageHeader.MessageID + " " + message.MessageHeader.Command);
                string guid = Guid.NewGuid().ToString();
                // Registered under CDMVerificationCodeRequest, the same job type the pairing code
                // request handler uses for its requests.
                HandlerUtilities.AddJobDetails(guid, EApiMessageId.CDMVerificationCodeRequest);
                RequestDetails requestDetails = new RequestDetails()
                {
                    RequestId = guid,
                    ScanSource = EScanSource.Device
                };
                // A missing VerificationCode key throws KeyNotFoundException, and a null value
                // throws on ToString; the job entry added above has already been registered by
                // then.
                string verificationCode = message.MessageHeader.Message[ECdmRequestMessage.VerificationCode.ToString()].ToString();

                // A null plugin from the as-cast throws here. The task is not awaited, so only
                // exceptions raised before the call returns reach the catch.
                var task = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Plugin) as IDataMigration).VerificationCodeResponseAsync(requestDetails, verificationCode);
                // Task.ToString returns the task's type name, not its result or status, so this
                // line records only that a task came back.
                Logger.Debug(task.ToString());
            }
            // Watching possibilities of exceptions
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while sending verification code response from UI to Core-" + ex.Message);
                // The client gets the shared data-migration error model instead of a per-message
                // reply.
                BaseModel modelWithExceptionMsg = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(modelWithExceptionMsg);
            }
        }
        #endregion

    }
}
#endregion
