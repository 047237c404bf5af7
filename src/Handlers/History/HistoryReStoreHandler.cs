/*
 * Handles a UI request to roll the system back to a restore point and then restart it. Invoke
 * builds the response first, records a click-feed event, sends an ack if one is asked for, and
 * reads RestoreID from the request. A non-zero ID goes to ProcessRestore, which runs the restore,
 * marks the point in the central data store and asks for a restart. Only after that is the
 * response sent. Any exception on this path sets the status to false and sends the response as an
 * error ack.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using static Torritix.DordeTor.Client.Utilities.Extension;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.History
{
    [SupportedOSPlatform("windows")]
    public class HistoryReStoreHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HistoryReStoreHandler));
        /// <summary>
        /// Injected collaborators: click-feed logging, process control (restart), the plugin
        /// resolver used to reach the central data store, and the system-restore call.
        /// </summary>
        private readonly IClickFeedUtility _clickFeedUtility;
        private readonly IProcessUtility _processUtility;
        private readonly IPluginResolver _pluginResolver;
        private readonly ISystemRestore _systemRestore;
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryReStoreHandler" /> class.
        /// </summary>
        /// <param name="clickFeedUtility">The feed utility object.</param>
        /// <param name="systemRestore">The system restore utility.</param>
        /// <param name="processUtility">The process related action utility.</param>
        /// <param name="messageRouterManager"> The messageRouter Manager </param>
        /// <param name="pluginResolver">The plugin resolver object.</param>
        public HistoryReStoreHandler(
            IClickFeedUtility clickFeedUtility,
            ISystemRestore systemRestore,
            IProcessUtility processUtility,
            IMessageRouterManager messageRouterManager,
            IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            _clickFeedUtility = clickFeedUtility;
            _processUtility = processUtility;
            _pluginResolver = pluginResolver;
            _systemRestore = systemRestore;
        }

        /// <summary>
        /// This handler will send reponse based on the message.
        /// <param name="message">actual message request.</param>
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            // The response is built before the try block so that the catch can still send it. It
            // uses the ViewHisoryHandler mapping and carries the request's own message ID and
            // command.
            var commandMapping = new CommandMapping() { MessageID = UIAgentCommandMapping.ViewHisoryHandler.MessageID, Command = UIAgentCommandMapping.ViewHisoryHandler.Command };
            var response = UiPluginHelper.FormBaseModelReponseToUI(commandMapping, message.MessageHeader.MessageID, message.MessageHeader.Command);
            try
            {
                this.Logger.Info($"Received message for MessageID - {message.MessageHeader.MessageID} and Command - {message.MessageHeader.Command}");
                // The click feed runs before the ack and before any restore. If a data-store call
                // in it throws, control jumps to the catch and no restore is attempted.
                GenerateClickFeed();
                if (message.MetaData.AckRequired)
                {
                    this.Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                    base.SendAckMessageToExternalClient(message);
                }

                // A missing key or a null value gives 0. A value such as "42" gives 42. Text that
                // is not a number makes Convert.ToInt32 throw, which the catch turns into an error
                // ack.
                int restoreID = message.MessageHeader.Message.TryGetValue("RestoreID", out object restoreIdValue) && restoreIdValue != null ? Convert.ToInt32(restoreIdValue.ToString()) : 0;
                // 0 is treated as "no restore point chosen", so the request fails without calling
                // the restore.
                if (restoreID != 0)
                {
                    this.ProcessRestore(response,restoreID);
                }
                else
                {
                    response.MessageHeader.Status = false;
                }

                // This runs only after ProcessRestore returns, so on success the restart call has
                // already been made when the response goes out.
                this.MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Exception occured at GetWarrantyInformation:  " + ex.Message);
                response.MessageHeader.Status = false;
                base.SendAckMessageOnErrorToExternalClient(response);
            }
        }

        /// <summary>
        /// This method will take the restore id to restore the System Image and restart the system.
        /// </summary>
        /// <param name="response">base model response obejct</param>
        /// <param name="restoreId">restore Id</param>
        [ExcludeFromCodeCoverage]
        private void ProcessRestore(BaseModel response, int restoreId)
        {
            // -1 is the only value treated as failure. Every other result goes on to the database
            // update and the restart.
            int restoreResult = _systemRestore.RestoreSystem(restoreId);

            if (restoreResult == -1)
            {
                response.MessageHeader.Status = false;
                Logger.Error("System restore did not happen for the restore point: Torritix Client Management Service");
                return;
            }
            // The `as` cast yields null if the resolved plugin does not implement
            // ICentralDataStore. The next call would then throw, and Invoke's catch would handle
            // it.
            ICentralDataStore central_data_store = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            Logger.Info("Updating the DB for the restore id");
            // Blocks on the async update, so the restore point is recorded before the restart
            // below is requested.
            var result = central_data_store.UpdateDriverRestorePointAsync(restoreId).ConfigureAwait(false).GetAwaiter().GetResult();
            Logger.Info($"Restore point in BD done with result as {result}");
            Logger.Info("Restarting the system");
            _processUtility.RestartSystem("3");
        }

        /// <summary>
        /// Loads device, warranty and install details from the central data store. It then logs one
        /// click-feed entry with page "HISTORY" and section "RESTORESYSTEM", tagged with the
        /// current session ID.
        /// </summary>
        private void GenerateClickFeed()
        {
            ICentralDataStore central_data_store = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            DeviceDetails deviceDetails = central_data_store.GetDeviceDetailsAsync().GetAsyncResult();
            WarrantyDetails warranty = central_data_store.GetWarrantyAsync().GetAsyncResult();
            InstallDetails installDetails = central_data_store.GetInstallDetailsAsync().GetAsyncResult();

            var logData = new System.Collections.Generic.List<ClickFeedLogs>()
                {
                    new ClickFeedLogs
                    {
                        page = FeaturePage.History.ToString().ToUpper(),
                        pageSection = "RESTORESYSTEM",
                        details1 = "NA",
                        details2 = "NA",
                        sessionid = ApplicationConstants.SessionId
                    }
                };
            _clickFeedUtility.GenerateClickFeedData(logData, deviceDetails, warranty, installDetails, true);
        }
    }
}
