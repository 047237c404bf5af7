/*
 * Checks a URL supplied by the UI and reports the result. A certificate utility wrapper is created
 * for each request, and its ValidateUrl verdict sets the response status. The response payload
 * echoes the URL together with the IsValidUrl flag. Exceptions clear the incoming message's status
 * and send an error acknowledgement instead of the payload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text.Json;

using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.SecurityHelper;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class UIHelperValidateUrlHandler : BaseHandler
    {
        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHelperValidateUrlHandler));

        public UIHelperValidateUrlHandler(IMessageRouterManager messageRouterManager) 
            : base(messageRouterManager)
        {
        }
        public override void Invoke(DomainModel.BaseModel message)
        {
            try
            {
                Logger.Debug("Processing ValidateURL command.");

                // A new utility instance is built on each call rather than kept in a field.
                ICertificateUtilityExtn certificateUtility = new CertificateUtilityExtn(new CertificateUtility());
                // The TargetPath key must be present with a non-null value; otherwise the lookup
                // or ToString throws into the catch.
                var targetUrl = message.MessageHeader.Message[EWindowExternalApi.TargetPath.ToString()].ToString();

                bool isValid = certificateUtility.ValidateUrl(targetUrl);
                Logger.Info($"The value of isValid is {isValid}");

                BaseModel response = GetDefaultResponse(message);
                // An invalid URL still gets a normal reply: the status is false, but the payload
                // is sent. A failed request, by contrast, gets only the error acknowledgement.
                if (!isValid)
                {
                    response.MessageHeader.Status = false;
                }

                response.MessageHeader.Message = new Dictionary<string, object>();
                response.MessageHeader.Message.Add(EWindowExternalApi.TargetPath.ToString(), targetUrl);
                response.MessageHeader.Message.Add(EWindowExternalApi.IsValidUrl.ToString(), isValid);
                
                base.MessageRouter.SendMessageToExternalClient(response);

                Logger.Info("Response sent for MessageID-"
                    + message.MessageHeader.MessageID
                    + " and Command-"
                    + message.MessageHeader.Command);

                Logger.Debug("UIHelperValidateURL: " + JsonSerializer.Serialize(response));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing ValidateURL request. Details:" + ex.Message);
                message.MessageHeader.Status = false;
                SendAckMessageOnErrorToExternalClient(message);
            }
        }
    }
}
