/*
 * Answers a country-list request. It copies the default response for the incoming message, puts
 * the constant country lookup under the "country" key, and sends it to the external client. There
 * is no exception handling here, so any failure propagates to whoever called Invoke.
 */
using Torritix.DordeTor.Client.MessageRouter;
using System.Collections.Generic;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter.Handler;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    public class UIHelperGetCountryHandler : BaseHandler
    {
        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperGetCountryHandler));

        public UIHelperGetCountryHandler(IMessageRouterManager messageRouterManager) : base(messageRouterManager) { }

        public override void Invoke(DomainModel.BaseModel message)
        {
            var response = GetDefaultResponse(message);
            response.MessageHeader.Message = new Dictionary<string, object>();
            response.MessageHeader.Message.Add("country", UIConstants.CountryListLookup);

            base.MessageRouter.SendMessageToExternalClient(response);
            Logger.Info("Country List sent to UI successfully");
        }
    }
}
