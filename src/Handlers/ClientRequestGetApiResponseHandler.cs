using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Interface;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.WebSocketServer;
using System.Resources;
using Torritix.DordeTor.Client.DiagsHelper;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Handler to serve the Request for Get Dordetor API Response
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ClientRequestGetApiResponseHandler : BaseHandler
    {
        #region Private members
        /// <summary>
        /// Reference object for <see cref="IClientRequestHelper" /> for helper methods
        /// </summary>
        private readonly IClientRequestHelper _cientRequestHelper;

        /// <summary>
        /// Reference object for <see cref="IPluginResolver"/> to resolve various plugins
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Reference object for <see cref="ILogger" /> for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientRequestGetApiResponseHandler" /> class.
        /// </summary>
        /// <param name="clientRequestHelper">The client request helper.</param>
        /// <param name="pluginResolver">Reference object for IPluginResolver to resolve various plugins.</param>
        /// <param name="messageRouterManager">Reference object for IMessageRouterManager</param>
        public ClientRequestGetApiResponseHandler(IClientRequestHelper clientRequestHelper, IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _cientRequestHelper = clientRequestHelper;
            this.PluginResolver = pluginResolver;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Invoke the request asynchronously.
        /// </summary>
        /// <param name="message">Request Inpurt</param>
        public override void Invoke(BaseModel message)
        {
            // Any exception below, including a malformed request body or a failing helper, is
            // caught and answered with the generic error response, so the client always gets a
            // reply.
            try
            {
                // A request without a ClientRequest entry cannot be routed, so an error response
                // with request type ERROR is sent and nothing else happens.
                if (message.MessageHeader.Message == null || !message.MessageHeader.Message.ContainsKey(nameof(ClientRequest)))
                {
                    this.MessageRouter.SendMessageToExternalClient(GetDefaultErrorResponse(message));
                    this.Logger.Error("Error in processing request, default message returned");
                    return;
                }

                ClientRequest request = ClientRequestHelper.GetClientRequest(message);

                // An unknown or missing request type falls back to None and ends in the default
                // branch.
                EClientApi eClientApi = EnumUtility<EClientApi>.TryParse(request.RequestType, EClientApi.None);

                // The empty-argument response is what gets sent for request types whose branch
                // does not build their own, such as SaveTorritixConnectStatus and UIMinimized.
                BaseModel clientResponse = GetResponseModel(message, new List<Arguments>());

                switch (eClientApi)
                {
                    case EClientApi.CheckTorritixConnectStatus:
                        clientResponse = GetResponseModel(message, _cientRequestHelper.CheckTorritixConnectStatus());
                        break;
                    case EClientApi.LaunchToolKitUWP:
                        bool isToolKitLaunched = _cientRequestHelper.LaunchToolKitUWP(message);
                        clientResponse = GetResponseModel(message, new List<Arguments>()
                        {
                            new Arguments()
                            {
                                Key=EClientApi.LaunchToolKitUWP.ToString(),
                                Value= isToolKitLaunched.ToString()
                            }
                        });
                        break;
                    // Saving sends no error on success; the client receives the empty-argument
                    // response built above.
                    case EClientApi.SaveTorritixConnectStatus:
                        _cientRequestHelper.SaveTorritixConnectStatus(message);
                        break;
                    case EClientApi.UIMinimized:
                        this.Logger.Info("UI minimized while partition is in progress");
                        ((this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager))) as INotificationManager).ProcessNotificationAsync(ENotificationName.BackgroundApplicationLaunch, "");
                        break;
                    // Unknown request types send an error response echoing the request type, and
                    // then also the empty response below, so the client receives two messages.
                    default:
                        this.MessageRouter.SendMessageToExternalClient(GetDefaultErrorResponse(message, request));
                        break;
                }

                // Sent after every branch, including the default one.
                this.MessageRouter.SendMessageToExternalClient(clientResponse);

            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while getting system image : " + ex.Message);
                this.MessageRouter.SendMessageToExternalClient(GetDefaultErrorResponse(message));
            }
        }

        /// <summary>
        /// Gets the default error response.
        /// </summary>
        /// <param name="originalRequest">The original request.</param>
        /// <returns>Returns default response for the request</returns>
        private static BaseModel GetDefaultErrorResponse(BaseModel originalRequest, ClientRequest clientRequestObj = null)
        {
            // The error response replaces any message content with a single ClientRequest whose
            // Response list is empty.
            BaseModel clientResponse = GetDefaultResponse(originalRequest);
            clientResponse.MessageHeader.Message = new Dictionary<string, dynamic>();
            ClientRequest clientRespObj = CreateClientResponse();
            // The request's own type is echoed when known, so the client can match the error to
            // its request; otherwise ERROR is used.
            clientRespObj.RequestType = clientRequestObj != null ? clientRequestObj.RequestType.ToString() : EClientApi.ERROR.ToString();
            clientResponse.MessageHeader.Message.Add(nameof(ClientRequest), clientRespObj);
            return clientResponse;
        }

        /// <summary>
        /// Gets the Response Model
        /// </summary>
        /// <param name="originalRequest">The original request.</param>
        /// <returns>Returns default response for the request</returns>
        private static BaseModel GetResponseModel(BaseModel originalRequest, List<Arguments> arguments)
        {
            BaseModel clientResponse = GetDefaultResponse(originalRequest);
            ClientRequest clientRespObj = CreateClientResponse();
            clientRespObj.Response = arguments;
            clientResponse.MessageHeader.Message = new Dictionary<string, dynamic>();
            clientResponse.MessageHeader.Message.Add(nameof(ClientRequest), clientRespObj);

            return clientResponse;
        }

        /// <summary>
        /// Creates an empty client response.
        /// </summary>
        /// <returns></returns>
        private static ClientRequest CreateClientResponse()
        {
            // Response starts as an empty list rather than null.
            ClientRequest clientResponse = new ClientRequest()
            {
                Response = new List<Arguments>()
            };
            return clientResponse;
        }
        #endregion
    }
}
