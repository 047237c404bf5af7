/*
 * Answers a banner-details request from the external client. It checks the request envelope and
 * resolves the central data store, policy manager and warranty plugins. It can send an
 * acknowledgement first, then sends a banner response filled by the utility helpers. When the
 * request asks for it, a warranty check runs before the banner response is filled. Any exception
 * in this path is logged and answered with an error acknowledgement through the base handler.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    using System;
    using System.Runtime.Versioning;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.Plugin.UICore.CDM;
    using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Warranty;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Logger;

    /// <summary>
    /// Gets banner details
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UIEntitlementGetBannerDetailsHandler : BaseHandler
    {
        #region Private Members
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIEntitlementGetBannerDetailsHandler));
        private IUICoreProcessor _uICoreProcessor { get; set; }
        private readonly IPluginResolver _pluginResolver;
        #endregion

        #region Public Constructor
        /// <summary>
        /// Invoked by plugin framework
        /// </summary>
        /// <param name="uICoreProcessor">UICoreProcessor instance</param>
        /// <param name="messageRouterManager">messageRouterManager instance</param>
        /// <param name="pluginResolver">pluginResolver instance</param>
        public UIEntitlementGetBannerDetailsHandler(IUICoreProcessor uICoreProcessor, IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver)
            : base(messageRouterManager)
        {
            _uICoreProcessor = uICoreProcessor;
            _pluginResolver = pluginResolver;
        }
        #endregion

        #region public method

        /// <summary>
        /// Processes banner details request
        /// </summary>
        /// <param name="message">banner request</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // A request without metadata or header gets no reply at all, not even an error
                // ack, because the method returns before anything is sent.
                if (message.MetaData == null || message.MessageHeader == null)
                {
                    return;
                }

                // Each plugin is cast with as, so a resolver result of another type reaches the
                // helpers as null rather than throwing here.
                var centralDataStorePlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var policyManagerPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                var warrantyPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;

                // The plain acknowledgement goes out before the response is built, so the client
                // sees the ack first and the banner details second.
                if (message.MetaData.AckRequired)
                {
                    Logger.Debug("Sending Banner details to Controller");
                    MessageRouter.SendMessageToExternalClient(CreateAcknowledgement(message));
                }

                BaseModel response = ConstructBannerResponseMessage(message, centralDataStorePlugin, policyManagerPlugin, warrantyPlugin);

                Logger.Debug("Sending Banner details response to Controller");
                MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while processing banner details request from source:" + exception.Message);
                // This is sent on any failure, including one after the ack went out, so a client
                // can receive both an ack and an error ack for one request.
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
        #endregion
        #region Private Methods
        private BaseModel ConstructBannerResponseMessage(BaseModel request, ICentralDataStore centralDataStorePlugin, IPolicyManager policyManagerPlugin, IWarranty warrantyPlugin)
        {
            // The warranty check runs only when the header holds the WarrantyCall key and its
            // value converts to true. Convert.ToBoolean accepts "True" or "false" in any case. A
            // value such as "yes" throws FormatException, which Invoke catches and answers with an
            // error ack.
            if (request is not null &&
                            request.MessageHeader?.Message?.ContainsKey(UIConstants.WarrantyCall) == true &&
                            Convert.ToBoolean(request.MessageHeader.Message[UIConstants.WarrantyCall].ToString()))
            {
                WarrantyHandlerHelper.CheckForWarranty(centralDataStorePlugin, warrantyPlugin, policyManagerPlugin, _uICoreProcessor, MessageRouter);
            }

            // The banner response is built after any warranty check, so the helper reading the
            // plugins sees whatever state that check left.
            BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(UIPluginCommandTable.BannerDetailsResponse);
            UIEntitlementUtilityHelper.BannerDetailsResponse(response, centralDataStorePlugin, _uICoreProcessor, warrantyPlugin, policyManagerPlugin);
            return response;
        }
        #endregion

        #region Acknowledgement

        /// <summary>
        /// Method to send acknowledgement message
        /// </summary>
        /// <param name="baseModel">Model containing Json Data</param>
        private static BaseModel CreateAcknowledgement(BaseModel baseModel)
        {
            // Builds the ack by mirroring the request. Source and target are swapped so it travels
            // back to the sender, and sequence number, version, message ID and command are copied
            // so the client can match it. The session signature stays null and Status is true.
            BaseModel response = new BaseModel();
            response.MetaData = new MetaData();
            response.MessageHeader = new MessageHeader();
            response.MetaData.Source = baseModel.MetaData.Target;
            response.MetaData.Target = baseModel.MetaData.Source;
            response.MetaData.SessionSignature = null;
            response.MetaData.SequenceNumber = baseModel.MetaData.SequenceNumber;
            response.MetaData.Version = baseModel.MetaData.Version;
            response.MetaData.MessageType = EMessageType.ACK;
            response.MessageHeader.MessageID = baseModel.MessageHeader.MessageID;
            response.MessageHeader.Command = baseModel.MessageHeader.Command;
            response.MessageHeader.Status = true;
            Logger.Info(string.Format("Ack message sent for MessageID-{0} and Command-{1}", baseModel.MessageHeader.MessageID, baseModel.MessageHeader.Command));
            return response;
        }

        #endregion
    }
}
