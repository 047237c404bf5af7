/*
 * Records the user's answer to the IoT terms and conditions, then redirects the UI. Invoke sends
 * an ack if asked and reads IsAccepted. On acceptance it stores the current Unix time as both the
 * last scan and the last health-check time. It also creates a request ID, registers it as a DCIOT
 * job and saves it as the on-demand request ID, and registers a weekly IoT scan. In both cases it
 * then asks the IoT plugin for a page name based on the answer and sends an InstanceRedirect
 * message to the UI.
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
using static Torritix.DordeTor.Client.Utilities.Extension;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Iot
{
    /// <summary>
    /// This handler will store acknowledgement of user concern around terms and condition
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class IotTermsAndConditionHandler : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(IotTermsAndConditionHandler));
        public readonly IPluginResolver PluginResolver;
        public IotTermsAndConditionHandler(
           IMessageRouterManager messageRouterManager,
            IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// This method will invoke based on the message from UI. and stores T&amp;C acceptance flag in AppSetting table
        /// </summary>
        /// <param name="message">actual message request.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request received from client: {message.MetaData.Source} for : {message.MessageHeader.MessageID}-{message.MessageHeader.Command}");
                if (message.MetaData.AckRequired)
                {
                    this.SendAckMessageToExternalClient(message);
                    Logger.Info($"ACK message send for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command} to client: {message.MetaData.Source}");
                }
                // A missing key or text that does not parse as a boolean counts as not accepted,
                // which skips all of the saving and scheduling below.
                bool isAccepted = GetIsAcceptedValue(message);
                if (isAccepted)
                {
                    ICentralDataStore centralDataStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    // Both settings get the same current Unix timestamp, stored as a string.
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.IOTLastScanTime, DateTime.Now.ToUnixTimeStamp().ToString());
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.IOTLastHealthCheckTime, DateTime.Now.ToUnixTimeStamp().ToString());
                    // The same GUID is passed to AddJobDetails for DCIOT and saved as
                    // OnDemandRequestId, so the job and the setting share one ID.
                    string requestId = Guid.NewGuid().ToString();
                    Logger.Info("Request id is " + requestId);
                    HandlerUtilities.AddJobDetails(requestId, EApiMessageId.DCIOT);
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.OnDemandRequestId, requestId);

                    //schedule IOT scan
                    SchedulerConfiguration schedulerConfiguration = new SchedulerConfiguration()
                    {
                        PrimaryTriggerCondition = PrimaryTriggerCondition.Weekly,
                        TimeIntervalInMinutes = 120
                    };
                    IScheduler scheduler = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
                    // Registers the scan under the DCHClientIOTScan event name, or updates it if
                    // it already exists, and blocks until that call completes.
                    scheduler.RegisterOrUpdateAsync(schedulerConfiguration, EScheulerJobEventName.DCHClientIOTScan.ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                IIotPlugin iotPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                // The page name depends on the answer, so declined and accepted terms can redirect
                // to different pages.
                string pageName = iotPlugin.GetIotCmdNameOnTncSelectionAsync(isAccepted).ConfigureAwait(false).GetAwaiter().GetResult();
                SendMessagetoUI(UIPluginCommandTable.InstanceRedirect, pageName);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. No error ack or redirect is sent, so the UI gets no
                // reply after a failure.
                Logger.Error("Exception occurred while closing UI " + ex.Message);
            }
        }

        /// <summary>
        /// This method will check whether user concern around T&amp;C accepted or not.
        /// </summary>
        /// <param name="message">actual message request.</param>
        static private bool GetIsAcceptedValue(BaseModel message)
        {
            bool isAccepted = false;
            // bool.TryParse ignores case, so "True" and "false" parse, while "yes" or "1" give
            // false. A null value makes ToString throw, and Invoke's catch logs it.
            if (message.MessageHeader.Message != null && message.MessageHeader.Message.TryGetValue("IsAccepted", out object isAcceptedValue))
            {
                isAccepted = bool.TryParse(isAcceptedValue.ToString(), out bool result) ? result : false;
            }
            return isAccepted;
        }

        /// <summary>
        /// Builds a UI message from the given command with no request ID or command. Action is
        /// added only for a non-blank page name, while Source is always set to IOT.
        /// </summary>
        private void SendMessagetoUI(CommandMapping command, string pageName = "")
        {
            var response = UiPluginHelper.FormBaseModelReponseToUI(command, null, null);
            if (!string.IsNullOrWhiteSpace(pageName))
            {
                response.MessageHeader.Message.Add("Action", pageName);
            }
            response.MessageHeader.Message.Add("Source", EScanSource.IOT.ToString());
            this.MessageRouter.SendMessageToExternalClient(response);
        }
    }
}
