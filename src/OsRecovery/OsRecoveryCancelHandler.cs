/*
 * Handles a cancel request from the UI. It acknowledges the request, looks up the request id
 * stored in the job details for the cancel API, and asks the driver manager plugin to cancel that
 * request without waiting for the result.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// OsRecovery Cancel Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryCancelHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IPluginResolver PluginResolver;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryCancelHandler), null);

        #endregion

        #region Constructors

        /// <summary>
        /// Only the plugin resolver is kept here; the router manager goes to the base class, which
        /// sends the ack.
        /// </summary>
        public OsRecoveryCancelHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            //Send ACK
            base.SendAckMessageToExternalClient(message);

            // The request id is whatever the job details hold for OsRecoveryCancel. The source is
            // always Manual, and the session id comes from ApplicationConstants.
            RequestDetails requestDetails = new RequestDetails
            {
                RequestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.OsRecoveryCancel),
                ScanSource = EScanSource.Manual
            };

            // Invoke cancel api in agent
            var driverManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)
         ) as IDriverManager;

            // Fire-and-forget model (Results are sent via UI-Agent message communication)
            driverManager.CancelAsync(requestDetails, ApplicationConstants.SessionId);
        }
    }
}
