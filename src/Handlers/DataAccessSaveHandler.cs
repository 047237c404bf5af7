using System;
using System.Reflection;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Handler to serve the request for Client Data Access Request
    /// </summary>

    [SupportedOSPlatform("windows")]
    public class DataAccessSaveHandler: BaseHandler
    {
        #region Private members
        /// <summary>
        /// Reference object for IPluginResolver to resolve various plugins
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Reference object for <see cref="ILogger" /> for logging
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessSaveHandler" /> class.
        /// </summary>
        public DataAccessSaveHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
        }
        #endregion

        /// <summary>
        /// Saves the requested details and sends the response to UI
        /// </summary>
        /// <param name="message">Request Inpurt</param>
        public override void Invoke(BaseModel message)
        {
            // On any failure, including missing message keys, an error acknowledgement is sent
            // instead of a response.
            try
            {
                BaseModel responseMessage = SaveDetails(message);
                MessageRouter.SendMessageToExternalClient(responseMessage);
                Logger.Info("Response sent for MessageID-" + message.MessageHeader.MessageID + " and Command-" + message.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Save request " + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        #region Private methods

        /// <summary>
        /// Save details in central store.
        /// </summary>
        /// <param name="request">Request is BaseModel.</param>
        /// <returns>response.</returns>
        private BaseModel SaveDetails(BaseModel request)
        {
            BaseModel response = GetDefaultResponse(request);
            // TableName, Value and isEncrypt must all be present, or the lookup throws; isEncrypt
            // must read as true or false.
            string tableName = Convert.ToString(request.MessageHeader.Message["TableName"]);
            string appSettingValue = Convert.ToString(request.MessageHeader.Message["Value"]);
            bool isEncrypted = Convert.ToBoolean(request.MessageHeader.Message["isEncrypt"].ToString());

            // Only the AppSettings table is handled, and it always saves the web socket port;
            // other tables get the default response unchanged.
            if (tableName.Equals("AppSettings", StringComparison.OrdinalIgnoreCase))
            {
                ICentralDataStore centralDataStore = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
                response.MessageHeader.Status = centralDataStore.SaveAppSettingValueAsync(EAppSetting.WebSocketPort, appSettingValue, isEncrypted).ConfigureAwait(false).GetAwaiter().GetResult();
                // Cached enumeration data is cleared only after a successful save, so the next
                // request picks up the new port.
                if (response.MessageHeader.Status)
                {
                    // Clearing response cache on diagnostic port change.
                    HardwareDiagsUtility.CachedEnumerationData = null;
                }
            }

            return response;
        }
        #endregion
    }
}
