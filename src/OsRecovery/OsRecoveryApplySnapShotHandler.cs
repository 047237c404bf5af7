/*
 * Validates an apply-snapshot request from the UI and forwards it to the OS recovery plugin as
 * either a repair, which applies a snapshot, or a reset. Invoke first checks the Action value. It
 * then attaches the event processor to the plugin's response event, records a new request id in
 * the job details, registers a timeout with the message tracker, and makes the asynchronous plugin
 * call. The result arrives later through OnResponseReceived, and OsRecoveryTimeoutResponse reports
 * an error if the tracker fires first. The tracker key is the same OsRecoverySettingsReq key that
 * OsRecoverySpaceCheckApi and OsRecoveryTroubleshootApi unregister.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// OsRecovery ApplySnapshot Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryApplySnapShotHandler : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// Supplies the OnResponseReceived callback that is attached to the plugin before each
        /// request, so the plugin's answer is handled outside this class.
        /// </summary>
        private readonly IOsRecoveryEventProcessor OsRecoveryEventProcessor;
        /// <summary>
        /// Holds the timeout registered before each forwarded request under the shared
        /// OsRecoverySettingsReq key.
        /// </summary>
        private readonly IMessageTracker MessageTracker;
        private readonly IMessageRouterManager MessageRouterManager;

        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryApplySnapShotHandler), null);

        #endregion

        #region Constructors

        public OsRecoveryApplySnapShotHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager,
            IOsRecoveryEventProcessor osRecoveryEventProcessor, IMessageTracker messageTracker)
            : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            OsRecoveryEventProcessor = osRecoveryEventProcessor;
            MessageTracker = messageTracker;
            MessageRouterManager = messageRouterManager;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for  MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            // An exception anywhere below goes to the catch, which sends a generic 5001 error to
            // the UI instead of letting it propagate. Such exceptions include a failed plugin
            // lookup and a non-numeric snapshot id.
            try
            {
                //json validation. Action field should be present and have a valid value as "Reset" or "Repair"
                if ((message.MessageHeader.Message != null) &&
                        message.MessageHeader.Message.ContainsKey(EOsRecoveryMessage.Action.ToString()))
                {
                    var actionValue = message.MessageHeader.Message[EOsRecoveryMessage.Action.ToString()].ToString();
                    // Accepts only REPAIR or RESET, ignoring case, so "repair" and "Reset" both
                    // pass. Any other value returns a 5001 error before the plugin lookup or
                    // tracker registration.
                    if (!((actionValue.Equals(ActionValue.REPAIR.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        || (actionValue.Equals(ActionValue.RESET.ToString(), StringComparison.InvariantCultureIgnoreCase))))
                    {
                        OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, EApiMessageId.ApplySnapshot, "5001", "Action key not Sent or invalid");
                        return;
                    }

                    // If the resolved plugin is not an IOsRecovery, the as-cast yields null and
                    // the next statement throws, which the catch turns into a 5001 error.
                    var osRecoveryPlugin = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.SAInternalService) as IOsRecovery;

                    //Removes participants to subscribed event handler to avoid duplicate participant registration
                    osRecoveryPlugin.OnResponseReceived -= OsRecoveryEventProcessor.OnResponseReceived;
                    //Event handlers invoked when a response is received after a request is triggered 
                    //Eg: OnResponseReceived -> response received after OS Recovery
                    osRecoveryPlugin.OnResponseReceived += OsRecoveryEventProcessor.OnResponseReceived;

                    // Each request gets a new id, and the same value is stored in the job details
                    // and passed to the plugin call.
                    string requestId = Guid.NewGuid().ToString();

                    //Update request id and api name in JobDetails 
                    HandlerUtilities.AddJobDetails(requestId, EApiMessageId.ApplySnapshot);

                    //Start Message Tracker, only started when request is forwarded to Agent
                    MessageTracker.Register(EMessageTrackerkey.OsRecoverySettingsReq, OsRecoveryTimeoutResponse, 300);

                    // Repeats the case-insensitive comparison from the validation above, so any
                    // value that is not REPAIR here must be RESET.
                    if (actionValue.Equals(ActionValue.REPAIR.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A missing SnapshotId falls back to "0" and converts to 0. A value such
                        // as "12" converts to 12, while non-numeric text makes Convert.ToInt32
                        // throw FormatException into the catch.
                        string ssid = "0";
                        if (message.MessageHeader.Message.TryGetValue(EOsRecoveryMessage.SnapshotId.ToString(), out var value))
                        {
                            ssid = value.ToString();
                        }
                        osRecoveryPlugin.ApplySnapshotAsync(requestId, Convert.ToInt32(ssid));
                    }
                    else
                    {
                        // Reset takes no snapshot id; only the request id is passed.
                        osRecoveryPlugin.ApplyOSResetAsync(requestId);
                    }
                }
                else
                    OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, EApiMessageId.ApplySnapshot, "5001", "Action key not Sent or invalid");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing ApplySnapshot method: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, EApiMessageId.ApplySnapshot, "5001", "Error occured while processing ApplySnapshotOsRecovery");
            }
        }

        /// <summary>
        /// Callback for Apply Os Recovery response timeout
        /// </summary>
        private void OsRecoveryTimeoutResponse()
        {
            // Runs when the tracker registered in Invoke fires. It reports a 5001 timeout error
            // through the base class's MessageRouter.
            Logger.Error($"OsRecovery ApplySnapshot Request timeout occured");
            OsRecoveryUtilities.SendErrorRespose(MessageRouter, EApiMessageId.ApplySnapshot, "5001", "OsRecovery ApplySnapshot Request Timeout occured");
        }
    }
}
