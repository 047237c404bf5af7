/*
 * Forwards the UI's trust-network precheck to the data migration plugin. Invoke logs the request
 * and acknowledges it when asked. It then records a new request id under the LaunchCDMUI job and
 * starts InitiateTrustNetworkAsync with Startup as the source, without waiting for the result.
 * Unlike the CDM start handler, it runs no busy check and sets up no response subscription. Any
 * exception is logged and answered with the migration error model.
 */
using Torritix.Client.Framework.Common;
using Torritix.Plugin.Common.Utility;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.UIAgent.Handlers
{
    [SupportedOSPlatform("windows")]
    public class PreCheckUITrustNetworkHandler : BaseHandler
    {
        #region --- Private Fields ---
        /// <summary>
        /// Used only to resolve the external IDataMigration plugin.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region --- Constructors ---

        public PreCheckUITrustNetworkHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
        {
            PluginResolver = pluginResolver;
        }
        #endregion

        #region --- Properties ---
        /// <summary> Logger Instance</summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PreCheckUITrustNetworkHandler));

        #endregion

        /// <summary>
        /// This method call the TrustNetwork conisdered as precheck flow in UI
        /// </summary>
        /// <param name="message"> Message From RouteManager</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"TrustNetwork: " +
                     $"{message.MessageHeader.MessageID} " +
                     $"{message.MessageHeader.Command}");
                // The acknowledgement precedes the plugin call, so the client is acknowledged even
                // when the call fails.
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID}" +
                        $" and Command: {message.MessageHeader.Command}");
                }
                //this will only trigger Migration Plugin , Call Launch UI mode directly for UI Launch  
                string requestId = Guid.NewGuid().ToString();
                // Uses the same job id kind as the CDM start request.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.LaunchCDMUI);

                // A null cast result throws inside the try and leads to the error reply.
                var task = (PluginResolver.GetExternalPlugin(
                               UIPlugin.UIAgent,
                               typeof(IDataMigration),
                                EServiceType.SelfHost) as IDataMigration).InitiateTrustNetworkAsync(new RequestDetails
                                {
                                    RequestId = requestId,
                                    ScanSource = EScanSource.Startup
                                });

                // The task is not awaited, so IsCompleted only reflects its state at logging time.
                Logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck->TrustNetwork Response command form UI:" + ex.Message);

                // Sends the client an error model in place of a precheck result.
                var baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                this.MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
    }
}
