/*
 * Answers a request for the states of a country. It reads Country from the request, calls the
 * account plugin for an access token, reads the access token back from the central data store, and
 * asks the account plugin for that country's states. The states come back as a single string
 * placed under Data, and a null or empty result gives Status false. As in the other handlers,
 * Invoke builds the reply by blocking only when an acknowledgement is required, and sends an error
 * acknowledgement on any exception.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Registration
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.MessageRouter.Handler;
    using Torritix.DordeTor.Client.ServiceRegistry;

    /// <summary>
    /// RegistrationGetStateHandler is used to handle states for selected Country
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class RegistrationGetStateHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RegistrationGetStateHandler));
        private readonly IPluginResolver PluginResolver = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationGetStateHandler"/> class.
        /// </summary>
        /// <param name="pluginResolver">The plugin resolver.</param>
        /// <param name="messageRouterManager">The message router manager.</param>
        public RegistrationGetStateHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Overrid the invoke functionality to process states for Currents Country  type
        /// </summary>
        /// <param name="message">Basemodel of type BaseModel</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    // Blocks until the states lookup completes, so the reply sent next already
                    // holds the result or the failure status.
                    BaseModel response = GetStatesDetailsAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    this.MessageRouter.SendMessageToExternalClient(response);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from plugin resolution, the data store or the states lookup all end
                // here; only the message is logged before the error acknowledgement goes out.
                this.Logger.Error($"Error occurred while processing init message for {nameof(MyAccountLoginHandler)} Details:{ex.Message}");
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// Builds the reply, putting the states string under Data, or setting Status false when
        /// none came back.
        /// </summary>
        private async Task<BaseModel> GetStatesDetailsAsync(BaseModel request)
        {
            this.Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");

            BaseModel response = CreateBasicResponse(request);

            IMyAccount myAccountPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount;
            ICentralDataStore centralDataStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            // A missing Country key becomes an empty string, which is passed on to the states
            // lookup unchanged.
            string country = request.MessageHeader.Message.TryGetValue("Country", out object tmpCountry) ? tmpCountry.ToString() : string.Empty;
            // The token this call returns is discarded; the token passed on is the one read from
            // the central data store after this call has completed.
            await myAccountPlugin.GetAccessTokenAsync();
            // The registration details are read by blocking. A null result throws, and Invoke then
            // sends an error acknowledgement.
            string accessToken = centralDataStore.GetMyAccountDetailsForRegistrationAsync().ConfigureAwait(false).GetAwaiter().GetResult().AccessToken;
            string states = await myAccountPlugin.GetStatesDetailsAsync(country, accessToken);

            // An empty string counts the same as null: the reply goes back with Status false and
            // no Data key.
            if (string.IsNullOrEmpty(states))
            {
                this.Logger.Info($"state details are null When we call TechDirect");
                response.MessageHeader.Status = false;
                return response;
            }
            response.MessageHeader.Message.Add("Data", states);
            response.MessageHeader.Status = true;

            return response;
        }

        /// <summary>
        /// creates the default response
        /// </summary>
        /// <param name="request">request instance</param>
        /// <returns>BaseModel of type response</returns>
        private static BaseModel CreateBasicResponse(BaseModel request)
        {
            // The reply mirrors the login handler's, but uses this command's table entry and a
            // message dictionary typed with dynamic values.
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    MessageType = EMessageType.Response,
                    Target = request.MetaData.Source,
                    Source = EClientSource.UI,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = UIPluginCommandTable.RegistrationGetStateHandler.MessageID,
                    Command = UIPluginCommandTable.RegistrationGetStateHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, dynamic>()
                }
            };
            return response;
        }
    }
}
