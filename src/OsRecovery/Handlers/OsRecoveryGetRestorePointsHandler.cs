/*
 * Serves a UI request for OS recovery restore points. It resolves the external OS recovery agent
 * and attaches the shared event processor to the agent's response event. It then records a new job
 * id and registers a timeout callback with the message tracker. Finally it asks the agent for
 * either one snapshot's details or the full snapshot list. Results arrive through
 * OsRecoveryEventProcessor. Both an exception here and the timeout send a "5001" error to the UI
 * through OsRecoveryUtilities.SendErrorRespose, which also removes the job details for this API
 * id.
 */
using System;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery.Handlers
{
    /// <summary>
    /// Message Handler for OS Recovery get restore points command from UI
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryGetRestorePointsHandler : BaseHandler
    {
        /// <summary>
        /// plugin resolver instance
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// OS Recovery Event processor instance
        /// </summary>
        private readonly IOsRecoveryEventProcessor OsRecoveryEventProcessor;

        //Message Tracker instance
        private readonly IMessageTracker MessageTracker;
        /// <summary>
        /// Used by the catch path of Invoke. The timeout path uses the base class's MessageRouter
        /// instead, and the base class receives the same constructor argument.
        /// </summary>
        private readonly IMessageRouterManager MessageRouterManager;
        /// <summary>
        /// Logger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryGetRestorePointsHandler));

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pluginResolver"></param>
        /// <param name="messageRouterManager"></param>
        /// <param name="osRecoveryEventProcessor"></param>
        /// <param name="messageTracker"></param>
        public OsRecoveryGetRestorePointsHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IOsRecoveryEventProcessor osRecoveryEventProcessor, IMessageTracker messageTracker) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            OsRecoveryEventProcessor = osRecoveryEventProcessor;
            MessageTracker = messageTracker;
            MessageRouterManager = messageRouterManager;
        }

        /// <summary>
        /// Invoke method called by message router to execute command
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                IOsRecovery osRecoveryAgent = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.OsRecovery) as IOsRecovery;

                // Unsubscribing before subscribing means repeated requests to the same agent keep
                // a single handler on the event, not one more per request.
                osRecoveryAgent.OnResponseReceived -= OsRecoveryEventProcessor.OnResponseReceived;
                osRecoveryAgent.OnResponseReceived += OsRecoveryEventProcessor.OnResponseReceived;

                // A fresh job id per request. It is both recorded against the API id and passed to
                // the agent call, so responses can be matched back.
                string jobId = Guid.NewGuid().ToString();

                HandlerUtilities.AddJobDetails(jobId, EApiMessageId.OsRecoveryGetRestorePoints);
                // Registered before the agent call, so a reply that never arrives leads to
                // OsRecoveryTimeoutResponse under the restore-points key.
                MessageTracker.Register(EMessageTrackerkey.OsRecoveryGetRestorePoints, OsRecoveryTimeoutResponse, 300);
                // The Message dictionary may be null or lack "SnapshotId"; either case requests
                // the full list. For example, SnapshotId "7" becomes
                // GetSnapshotDetailsAsync(jobId, 7). A non-numeric value such as "abc" makes
                // Convert.ToInt32 throw, and that lands in the catch below.
                if (message.MessageHeader.Message != null && message.MessageHeader.Message.TryGetValue("SnapshotId", out object snapshotIdvalue))
                {
                    string snapshotId = snapshotIdvalue.ToString();
                    osRecoveryAgent.GetSnapshotDetailsAsync(jobId, Convert.ToInt32(snapshotId));
                }
                else
                {
                    osRecoveryAgent.GetListOfSnapshotsAsync(jobId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting list of snapshots: " + ex.Message);
                // Any failure above, including resolving the agent or parsing the snapshot id,
                // reports the same "5001" code to the UI.
                OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, EApiMessageId.OsRecoveryGetRestorePoints,
                    "5001", "Error occurred while getting list of snapshots");
            }
        }

        /// <summary>
        /// Invoked by the message tracker when the registered restore-points entry times out. It
        /// reports "5001" with a timeout description.
        /// </summary>
        private void OsRecoveryTimeoutResponse()
        {
            Logger.Error("Timeout occurred while getting list of snapshots");
            OsRecoveryUtilities.SendErrorRespose(this.MessageRouter,
                            EApiMessageId.OsRecoveryGetRestorePoints, "5001", "Timeout occurred while getting list of snapshots");
        }
    }
}
