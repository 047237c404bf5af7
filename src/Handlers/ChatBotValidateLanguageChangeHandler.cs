/*
 * Answers a UI request by asking the policy manager whether the ChatBot feature is enabled for a
 * manual launch context, and returns that flag in a reply. Invoke builds a default response from
 * the incoming message and resolves the policy manager through the plugin resolver on every call.
 * It then blocks on the asynchronous feature check and sends the reply to the external client. Any
 * exception sends an error acknowledgement instead.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;


namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class ChatBotValidateLanguageChangeHandler : BaseHandler
    {
        #region Private Members
        private readonly ILogger logger = LogManager.GetLogger(typeof(ChatBotValidateLanguageChangeHandler), null);
        private readonly IPluginResolver _pluginResolver;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new <see cref="ChatBotValidateLanguageChangeHandler"/>
        /// </summary>
        /// <param name="messageRouterManager"></param>
        public ChatBotValidateLanguageChangeHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Validates whether the chat bot feature is enabled
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                BaseModel responseModel = GetDefaultResponse(message);
                // If the resolver returns null or an object that is not an IPolicyManager, the
                // as-cast yields null, the call below throws, and control goes to the catch.
                IPolicyManager policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                // Replaces any payload the default response carried, so the reply holds only the
                // IsEnabled key.
                responseModel.MessageHeader.Message = new Dictionary<string, object>();
                // Blocks the calling thread until the check completes; GetResult rethrows the
                // task's own exception, not an AggregateException, so it reaches the catch.
                bool IsEnabled = policyManager.GetFeatureStateAsync(EFeatureName.ChatBot, ELaunchContext.Manual).ConfigureAwait(false).GetAwaiter().GetResult();
                responseModel.MessageHeader.Message.Add("IsEnabled", IsEnabled);
                MessageRouter.SendMessageToExternalClient(responseModel);
                logger.Info("Response sent for MessageID-" + message.MessageHeader.MessageID + " and Command-" + message.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                // The acknowledgement is sent before logging, so a failure while logging cannot
                // keep the client from hearing about the error.
                SendAckMessageOnErrorToExternalClient(message);
                logger.Error("Exception occurred while validating LanguageChange request:" + ex.Message);
            }
        }
        #endregion
    }
}
