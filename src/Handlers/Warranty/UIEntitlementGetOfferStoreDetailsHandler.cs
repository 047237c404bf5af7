/*
 * Answers the UI's offer store details request. Invoke acknowledges when asked and, if the request
 * carries WarrantyCall set to true, first calls the warranty plugin; it then builds and sends the
 * response. ConstructOfferStoreResponseMessage reads warranty, warranty list and device details
 * from the central data store and asks the UI core processor which offer store features are
 * available, attaching the result under OfferStore only when its list is non-null. Failures while
 * gathering data are caught inside the builder, so the UI still gets a response without
 * OfferStore; failures elsewhere in Invoke lead to an error acknowledgement instead.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Warranty
{
    /// <summary>
    /// Handler for get offer store details command from UI
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UIEntitlementGetOfferStoreDetailsHandler : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIEntitlementGetOfferStoreDetailsHandler));

        #region Private Members

        /// <summary>
        /// Plugin resolver
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// GetUICore Processor object.
        /// </summary>
        private IUICoreProcessor _uICoreProcessor {  get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Init constructor
        /// </summary>
        /// <param name="messageRouterManager">Message router instance</param>
        /// <param name="pluginResolver">Instance of IPluginResolver</param>
        public UIEntitlementGetOfferStoreDetailsHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver, IUICoreProcessor uICoreProcessor)
            : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _uICoreProcessor = uICoreProcessor;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method handles the command "get_offers_store_details" from UI
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info("Ack request message send for Message:" + message.MessageHeader.MessageID +
                                " and Command:" + message.MessageHeader.Command);
                }

                // Resolved once and passed into the response builder, so both steps use the same
                // plugin instance.
                var Warranty = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;
                if (message is not null)
                {
                    // Requires the key to exist and its value to convert to true, such as "True"
                    // or "true"; a value like "yes" makes Convert.ToBoolean throw, and the catch
                    // sends an error ack instead of a response.
                    if (message.MessageHeader?.Message?.ContainsKey("WarrantyCall") == true
                        && Convert.ToBoolean(message.MessageHeader.Message["WarrantyCall"].ToString()))
                    {
                        // Blocks until the call finishes, so the data store reads in the response
                        // builder happen after it completes.
                        Warranty.GetWarrantyAsync(true).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }

                // The response is sent even when the builder caught an error, in that case without
                // the OfferStore entry.
                MessageRouter.SendMessageToExternalClient(ConstructOfferStoreResponseMessage(message, Warranty));

                Logger.Debug("Successfully send the offer details response message form Core to UI.");
            }
            catch (Exception ex)
            {
                Logger.Error("Offer Store details: Exception occurred while processing Offer store details request: " + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Construct the response to UI for get_offers_store_details command.
        /// </summary>
        /// <param name="request">Request from UI</param>
        /// <returns>Offer store details</returns>
        private BaseModel ConstructOfferStoreResponseMessage(BaseModel request, IWarranty warrantyPlugin)
        {
            // Created before the try so it is returned even when gathering the offer data fails.
            var response = CreateResponseForOfferStoreDetails(request);
            try
            {
                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var warrantyDetails = centralDataStore.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                var warrantyList = centralDataStore.GetWarrantyListAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var deviceDetails = centralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                // Feature availability is decided from the device details, both warranty reads,
                // the warranty plugin and the policy manager together.
                var offerStoreStatusResponse = this._uICoreProcessor.CheckOfferStoreFeaturesAvailablity(centralDataStore, deviceDetails, warrantyDetails, warrantyList, warrantyPlugin, policyManager);
                

                //Add the offer store details to the response
                if (offerStoreStatusResponse.OfferStoreDetailsList is not null)
                {
                    response.MessageHeader.Message.Add("OfferStore", offerStoreStatusResponse.OfferStoreDetailsList);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception has occurred during sending offer details response to UI : " + ex.Message);
            }

            return response;
        }

        /// <summary>
        /// This method is used to form the response object for the offer store details
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static BaseModel CreateResponseForOfferStoreDetails(BaseModel message)
        {
            // Uses the fixed offer store response id and command, and also passes the request's
            // MessageID and Command to the helper.
            return UiPluginHelper.FormBaseModelReponseToUI(
                new CommandMapping() { MessageID = UIAgentCommandMapping.OfferStoreDetailsResponse.MessageID, Command = UIAgentCommandMapping.OfferStoreDetailsResponse.Command },
                message.MessageHeader.MessageID, message.MessageHeader.Command);
        }

        #endregion
    }
}
