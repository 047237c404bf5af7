/*
 * Asks the data migration plugin for migration info when the UI starts that flow. Invoke
 * acknowledges the request when required, then registers a new GUID as a GetFileNavigationDetails
 * job. It sends the plugin a device-scoped request carrying that id without waiting for the
 * result. Failures raised before the plugin call returns send the data-migration error model to
 * the external client.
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
    [SupportedOSPlatform("windows")]
    #region MigrationInfoUIInitHandler
    /// <summary>
    /// The class is responsible to handle the request for init operation type that is send from UI plugin
    /// </summary>
    public class MigrationInfoUIInitHandler : BaseHandler
    {
        #region Private Variables
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUIInitHandler), null);
        /// <summary>
        /// Resolves the external data migration plugin on each request.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the instance of MigrationInfoUIInitHandler
        /// <param name="messageRouterManager"></param>
        /// </summary>
        public MigrationInfoUIInitHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Invokes the handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {

            try
            {
                // Acknowledged first, so the client hears back even if the steps below fail; a
                // failure then also sends the error model.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                }
                // A fresh id per request keeps separate Init requests apart as separate jobs.
                string guid = Guid.NewGuid().ToString();
                // Registered under GetFileNavigationDetails before the request is sent, so the job
                // entry exists first.
                HandlerUtilities.AddJobDetails(guid, EApiMessageId.GetFileNavigationDetails);
                RequestDetails requestDetails = new RequestDetails()
                {
                    RequestId = guid,
                    ScanSource = EScanSource.Device
                };
                // A null from the as-cast makes the next call throw into the catch.
                IDataMigration dataMigration = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Plugin) as IDataMigration;

                // The returned task is discarded, so only exceptions thrown before the call
                // returns reach the catch below.
                dataMigration.SendMigrationInfoAsync(requestDetails);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to send MigrationInfo->Init message to DataMigration Plugin :" + ex.Message);
                // The client gets the shared data-migration error model rather than an
                // acknowledgement.
                BaseModel modelWithExceptionMsg = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(modelWithExceptionMsg);
            }

        }
        #endregion
    }
}
#endregion
