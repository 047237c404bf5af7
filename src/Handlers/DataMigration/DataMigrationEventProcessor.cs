/*
 * Passes responses from the external data-migration plugin on to the message router.
 * Subscribe_DataMigration_ResponseEvent attaches DataMigration_ResponseEvent to the plugin's
 * ResponseEvent, and UnSubscribe_DataMigration_ResponseEvent leaves the detaching to
 * UiPluginHelper. Both methods set the IsPluginUnRegistered flag. Each response is checked against
 * the shared in-progress job table kept by HandlerUtilities. If the response's request id is not
 * in that table, it is first registered as a transfer-process-start job, and in both cases the
 * response then goes to ProcessInternalResponse together with the table.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using System;
    using System.Linq;
    using System.Runtime.Versioning;

    [SupportedOSPlatform("windows")]
    public class DataMigrationEventProcessor : IDataMigrationEventProcessor
    {
        private readonly IMessageRouterManager MessageRouterManager;
        private readonly IPluginResolver PluginResolver;
        private bool IsPluginUnRegistered { get; set; }
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DataMigrationEventProcessor));

        public DataMigrationEventProcessor(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver)
        {
            MessageRouterManager = messageRouterManager;
            PluginResolver = pluginResolver;
        }

        public void Subscribe_DataMigration_ResponseEvent()
        {
            // The flag is cleared before attaching. If the resolved plugin is not an
            // IDataMigration, the as-cast yields null and accessing ResponseEvent throws a
            // NullReferenceException.
            IsPluginUnRegistered = false;
            (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration),
                EServiceType.DataMigration) as IDataMigration).ResponseEvent += DataMigration_ResponseEvent;
        }

        public void UnSubscribe_DataMigration_ResponseEvent()
        {
            IsPluginUnRegistered = true;
            UiPluginHelper.UnsubscribeDataMigrationEvent(PluginResolver);
        }

        public void DataMigration_ResponseEvent(object sender, MessageResponse messageResponse)
        {
            try
            {
                // An empty message id means the response's request id has no entry in the
                // in-progress job table.
                if (HandlerUtilities.GetApiMessageIdFromRequestId(messageResponse,
                        HandlerUtilities.GetJobDetailsInProgress()) == string.Empty)
                {
                    // Only the first request id is registered, under
                    // GetTransferProcessStartStatus. The job table is read again after this call,
                    // so ProcessInternalResponse sees the new entry.
                    HandlerUtilities.AddJobDetails(messageResponse.RequestDetails.Select(x => x.RequestId)
                    .FirstOrDefault()?.ToString(), EApiMessageId.GetTransferProcessStartStatus);
                    MessageRouterManager.ProcessInternalResponse(messageResponse, HandlerUtilities.GetJobDetailsInProgress());
                }
                else if (messageResponse != null && messageResponse.RequestDetails != null)
                {
                    MessageRouterManager.ProcessInternalResponse(messageResponse, HandlerUtilities.GetJobDetailsInProgress());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing response does not propagate
                // back into whatever raised the plugin event.
                Logger.Error(string.Format("Exception occurred in while listening Start request for UI {0} ", ex.Message));
            }
        }
    }
}
