/*
 * Handles the UI's cancel-compatibility command. It sends an acknowledgement when the message asks
 * for one, then resolves the data migration plugin and starts its network and battery status
 * update without awaiting it. Any exception is logged and answered with the shared data migration
 * exception response.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class CompatibilityUICancelCompatibilityHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityUICancelCompatibilityHandler));
        private readonly IPluginResolver PluginResolver;

        public CompatibilityUICancelCompatibilityHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
           
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Invoke the CancelCompatibility Handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                //Send the Acknowledge as latest response needs data that update backend db details
                if (message.MetaData.AckRequired)
                {
                    // The acknowledgement goes out before the plugin call, so the UI receives it
                    // even if the later steps fail.
                    base.SendAckMessageToExternalClient(message);
                    Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
                }
                
                // The as cast yields null if the resolved plugin is not an IDataMigration. The
                // next call would then throw and fall through to the catch.
                IDataMigration dataMigrationService = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.DataMigration) as IDataMigration;
                // The task is not awaited. The logged IsCompleted value only shows whether it had
                // finished at that moment, and a failure stored on the task is not seen by this
                // catch.
                Task sendResponseTask = dataMigrationService.SetNetworkBatteryStatusDetailsAsync();
                Logger.Info($"Successfully sent message to data migration plugin {sendResponseTask.IsCompleted}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while cancelling Compatibilty :" + ex.Message);
                BaseModel handleExceptionResponse = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(handleExceptionResponse);
            }
        }

    }
}
