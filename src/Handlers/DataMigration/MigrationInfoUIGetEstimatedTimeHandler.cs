/*
 * Handles a UI request for the estimated migration duration. It sends an acknowledgement when one
 * is required and then asks the data-migration plugin for its estimates. A new GUID becomes the
 * request id. That id is registered in the shared job table under GetExpectedDurations before the
 * plugin is called, so a later response carrying the id can be matched to this job.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using System;
    using System.Runtime.Versioning;
    using static Torritix.DordeTor.Client.DomainModel.BaseModel;

    [SupportedOSPlatform("windows")]
    public class MigrationInfoUIGetEstimatedTimeHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(
            typeof(MigrationInfoUIGetEstimatedTimeHandler));

        public MigrationInfoUIGetEstimatedTimeHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

       public override void Invoke(BaseModel message)
       {
            if (message.MetaData.AckRequired)
            {
                SendAckMessageToExternalClient(message);
                this.Logger.Info($"Acknowledge send for Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}");
            }
            var requestID = Guid.NewGuid().ToString();
            // This must come before the plugin call. A response whose id is not yet registered
            // would be treated by DataMigration_ResponseEvent as a transfer-start job.
            HandlerUtilities.AddJobDetails(requestID, EApiMessageId.GetExpectedDurations);
            RequestDetails request = new RequestDetails()
            {
                RequestId = requestID,
                ScanSource = EScanSource.UiCore
            };

           (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration),
                 EServiceType.DataMigration) as IDataMigration).SendEstimatedTimeResponseAsync(request);
        }
    }
}
