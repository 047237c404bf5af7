/*
 * Answers a client's question of whether a driver scan is required by asking the central data
 * store and sending the boolean back under the key ScanRequired in a default response to the
 * request.
 */
using Torritix.DordeTor.Client;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers
{
    [SupportedOSPlatform("windows")]
    public class DriversDownloadCheckForScanHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadCheckForScanHandler));
        private readonly IPluginResolver PluginResolver;


        public DriversDownloadCheckForScanHandler(
            IPluginResolver pluginResolver,
            IMessageRouterManager messageRouterManager
        ) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invokes the DriversDownloadCheckForScanHandler, sends whether a driver scan is required to the client
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Only requests with AckRequired set get an answer; any other request is dropped
                // with no reply and no log entry.
                if (message.MetaData.AckRequired)
                {
                    Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                    // Blocks on the async store call; the store is queried only on this path.
                    bool IsScanRequired = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).IsDriverScanRequiredAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    BaseModel responseBaseModel = BaseHandler.GetDefaultResponse(message);
                    // The default response's Message is replaced by a new dictionary that holds
                    // only the ScanRequired entry.
                    responseBaseModel.MessageHeader.Message = new Dictionary<string, object>() { { "ScanRequired", IsScanRequired } };
                    base.MessageRouter.SendMessageToExternalClient(responseBaseModel);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the client gets no error reply from this handler.
                Logger.Error($"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{ex.Message}");
            }
        }
    }
}
