/*
 * Handles the UI's precheck request to set firewall rules. After an optional ack, it registers a
 * job under a new GUID and calls SetFirewallRuleRequestToCDMAsync on the pre-install
 * IDataMigration plugin. The returned task is not awaited. Any exception raised before the task
 * comes back is logged and turned into a generic UI error message.
 */
using System;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.UIAgent.Handlers
{
    /// <summary>
    /// Handles request from UI for FirewallPorts
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PreCheckUISetFirewallRuleRequestHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;

        private static readonly ILogger _logger = LogManager.GetLogger(typeof(PreCheckUISetFirewallRuleRequestHandler), null);

        public PreCheckUISetFirewallRuleRequestHandler(IMessageRouterManager messageRouter, IPluginResolver pluginResolver) : base(messageRouter)
        { 
          PluginResolver = pluginResolver;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                _logger.Info("FirewallApplications: " + message.MessageHeader.MessageID + " " + message.MessageHeader.Command);
                // The ack goes out first, so a failure further on still leaves the sender
                // acknowledged.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    _logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", message.MessageHeader.MessageID, message.MessageHeader.Command));
                }

                // A new GUID per call keeps repeated requests apart as separate jobs.
                string requestId = Guid.NewGuid().ToString();
                // The job stays registered even if the lookup or plugin call below throws, because
                // the catch does not remove it.
                HandlerUtilities.AddJobDetails(requestId, apiMessageId: EApiMessageId.CloseApplicationForDataMigration);
                RequestDetails requestDetails = new RequestDetails
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.module
                };
                // A resolved plugin that is not an IDataMigration becomes null through the cast,
                // and the call then throws into the catch.
                var task = (PluginResolver.GetExternalPlugin(
                               UIPlugin.UIAgent,
                                typeof(IDataMigration),
                                EServiceType.PreInstall
                                ) as IDataMigration)
                                .SetFirewallRuleRequestToCDMAsync(requestDetails);
                // Invoke does not wait for the task, so errors raised inside it later are not
                // handled by this method.
                _logger.Info($"Successfully Send message to data migration plugin {task.IsCompleted}");

            }
            catch (Exception exception)
            {
                // Only the exception text is logged, not its stack trace.
                _logger.Error("Unable to process PreCheck->SetFirewallRuleRequest command " + exception.Message);
                //Message for UI
                BaseModel uiMessage = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(uiMessage);
            }
        }
    }
}
