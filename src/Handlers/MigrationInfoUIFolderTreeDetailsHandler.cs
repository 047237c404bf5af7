/*
 * Forwards a UI request for folder tree details to the data migration plugin. Invoke acknowledges
 * the request when required and parses the folder list from the FolderTreeDetailsMessage payload
 * entry. It registers a new GUID as a GetFolderTreeDetails job and calls the plugin with a
 * device-scoped request carrying that id. The plugin call is not awaited, so this handler sends no
 * result itself. Failures raised before the call returns send the data-migration error model.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    #region MigrationInfoUIFolderTreeDetailsHandler
    /// <summary>
    /// The class handles the DataMigration->GetFolderTree message request
    /// </summary>
    public class MigrationInfoUIFolderTreeDetailsHandler : BaseHandler
    {
        #region Private variables

        private readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUIFolderTreeDetailsHandler), null);
        /// <summary>
        /// Resolves the external data migration plugin on each request.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes new Instance of Migration UI FolderTreeDetails Handler
        /// <param name="messageRouterManager"></param>
        /// </summary>
        public MigrationInfoUIFolderTreeDetailsHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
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
                // The acknowledgement is sent before any parsing, so a malformed payload still
                // gets acknowledged and then also receives the error model.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Acknowledge send for Message: " + message.MessageHeader.MessageID + " and Command: " + message.MessageHeader.Command);
                }
                // A missing FolderTreeDetailsMessage key throws KeyNotFoundException, and a null
                // value throws on ToString; both go to the catch.
                string[] foldersCollection = ArrayConverter.Read(message.MessageHeader.Message[ECdmRequestMessage.FolderTreeDetailsMessage.ToString()].ToString());
                // A new id per request, so two requests for the same folders are tracked as
                // separate jobs.
                string requestId = Guid.NewGuid().ToString();
                // The job is registered before the plugin is called, so the entry already exists
                // when the request goes out.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.GetFolderTreeDetails);
                RequestDetails requestDetails = new RequestDetails()
                {
                    RequestId = requestId,
                    ScanSource = EScanSource.Device
                };
                // A null from the as-cast makes the next call throw into the catch.
                IDataMigration dataMigration = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IDataMigration), EServiceType.Plugin) as IDataMigration;
                // The task is not awaited. Invoke returns at once, and only exceptions thrown
                // before the call returns reach the catch.
                dataMigration.SendFolderTreeDetailsAsync(requestDetails, foldersCollection);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending MigrationInfo =>FolderTreeDetails Message to CDM Plugin:" + ex.Message);
                // The client gets the shared data-migration error model instead of a per-message
                // reply.
                BaseModel modelWithExceptionMsg = UiPluginHelper.HandleDataMigrationExceptionFormUI();
                MessageRouter.SendMessageToExternalClient(modelWithExceptionMsg);
            }
        }
        #endregion
    }
}
#endregion
