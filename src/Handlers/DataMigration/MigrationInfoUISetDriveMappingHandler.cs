using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.DataMigration
{
    /// <summary>
    /// This handler used to Send Set destination mapping request to UI agent
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MigrationInfoUISetDriveMappingHandler : BaseHandler
    {
        #region Private

        /// <summary>
        ///  Instance of ILogger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUISetDriveMappingHandler));
        /// <summary>
        /// PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion
        #region Constructor

        /// <summary>
        /// This constructor used to initializes MigrationInfoUISetDriveMappingHandler class instance
        /// </summary>
        /// <param name="messageRouterManager">an object of IMessageRouterManager to access all the message router utilities</param>
        /// <param name="pluginResolver">an object of the IPluginResolver to handle all plugin registration and interractions</param>
        public MigrationInfoUISetDriveMappingHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Invoke method is used to send the drivemapping request to UIAgent and ClientShell.
        /// </summary>
        /// <param name="message">Message containing the drive mapping details from UI</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Acknowledge send for Message: " + message.MessageHeader.MessageID + " and Command: " + message.MessageHeader.Command);
                }
                // Starts as null so that a missing mapping payload is forwarded as null rather
                // than as an empty list.
                List<DriveMapping> ? driveMappings = null;
                // The indexer is used before the null check, so an absent key still throws; only a
                // key present with a null value skips deserialization.
                if (message.MessageHeader.Message[ECdmMigrationDetails.DriveMappings.ToString()]!=null)
                {
                     driveMappings = JsonSerializer.Deserialize<List<DriveMapping>>(message.MessageHeader.Message[ECdmMigrationDetails.DriveMappings.ToString()].ToString());
                    
                }
                // Each call gets a new GUID, so a mapping update is tracked as its own job.
                string requestId = Guid.NewGuid().ToString();

                // Registered before sending so the response for UPDATED_DRIVE_MAPPING can be
                // matched to this request id.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.UPDATED_DRIVE_MAPPING);

                RequestDetails requestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.LocalUI };

                var iDataMigration = (PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Client)) as IDataMigration;
                // Fire and forget: the returned task is discarded, so later failures are not
                // reported to the interface from here.
                _ = iDataMigration.SetDriveMappingMessageAsync(requestDetails, driveMappings);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception Occurred while sending drivermapping message-{ex.Message}");

                // Any failure above, including malformed JSON, results in the same generic error
                // message to the interface.
                BaseModel baseModel = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(baseModel);
            }
        }
        #endregion
    }
}
