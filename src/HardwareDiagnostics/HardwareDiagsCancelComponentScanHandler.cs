using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// HardwareDiags Cancel for component Scan handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class HardwareDiagsCancelComponentScanHandler : BaseHandler
    {
        /// <summary>
        /// Reference Object for Utilpluginresolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// To log the UI plugin operations
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsCancelComponentScanHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiagsCancelComponentScanHandler" /> class.
        /// </summary>
        /// <param name="messageRouterManager">Message router reference</param>
        /// <param name="pluginResolver">Resolver reference to get REST API</param>
        public HardwareDiagsCancelComponentScanHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        /// <summary>
        ///  To Handle the diag Cancel component scan message event. 
        /// </summary>
        /// <param name="message">MessageResponse</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Start processing cancel component scan request received from UI.");
            // The acknowledgement is sent only for command messages that ask for one.
            if (message.MetaData.AckRequired && message.MetaData.MessageType == EMessageType.Command)
            {
                //Acknowledging the UI for Cancel Scan button in progress window.
                SendAckMessageToExternalClient(message);
            }
            (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.Agent) as IHardwareDiagnostics)
                .CancelJobAsync(new RequestDetails { RequestId = UIAgentCommandMapping.HardwareScanCancelScan.MessageID, LaunchContext = ELaunchContext.AppLaunch, ScanSource = EScanSource.SAClientUX});
        }
    }
}
