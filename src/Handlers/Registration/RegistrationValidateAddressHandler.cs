/*
 * Handles an address validation request by reading address fields from the request's message
 * dictionary and passing them, with an access token, to the account plugin's ValidateAddressAsync.
 * Invoke blocks on the async flow and sends the resulting response to the external client. If any
 * step throws, the base class's error acknowledgement is sent instead. The string returned by
 * validation is placed under the Data key, and an empty or null result marks the response as
 * failed.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Registration
{
    [SupportedOSPlatform("windows")]
    public class RegistrationValidateAddressHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RegistrationValidateAddressHandler));
        public RegistrationValidateAddressHandler(IPluginResolver pluginResolver,

            IMessageRouterManager messageRouterManager)
           : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Only requests that ask for an acknowledgement are processed; any other request is
        /// dropped without a reply.
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    // Blocks until the token fetch and the validation call both finish.
                    BaseModel reponse = ValidateAddressAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    this.MessageRouter.SendMessageToExternalClient(reponse);
                }

            }
            catch (Exception ex)
            {
                // Catches failures such as a null plugin or an exception from the validation call.
                // The client is then sent the error acknowledgement rather than a response.
                this.Logger.Error($"Error occurred while processing init message for MyAccountLoginHandler Details:" + ex.Message);
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// The token is fetched from the account plugin on each call rather than read from stored
        /// account details.
        /// </summary>
        private async Task<BaseModel> ValidateAddressAsync(BaseModel request)
        {
            this.Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            BaseModel response = CreateBasicResponse(request);
            IMyAccount myAccountPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount;
            string accessToken = await myAccountPlugin.GetAccessTokenAsync();
            Address address = GetAddress(request);
            string validateAddress = await myAccountPlugin.ValidateAddressAsync(address, accessToken);
            response.MessageHeader.Message.Add("Data", validateAddress);
            // Status is true only when validation returned a non-empty string. The Data key is
            // added either way, so a failed validation carries a null or empty Data value.
            response.MessageHeader.Status = !string.IsNullOrEmpty(validateAddress);
            return response;
        }
        /// <summary>
        /// The reply targets the request's source and echoes its version, but it does not copy the
        /// sequence number. Its MessageID and Command are fixed to the validate-address table
        /// entry.
        /// </summary>
        private static BaseModel CreateBasicResponse(BaseModel request)
        {
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    MessageType = EMessageType.Response,
                    Target = request.MetaData.Source,
                    Source = EClientSource.DCAWebSocketServer,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = UIPluginCommandTable.FeaturePageValidateAddressHandler.MessageID,
                    Command = UIPluginCommandTable.FeaturePageValidateAddressHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// Each field uses the same keys and defaults as the registration handler's shipping
        /// address, including "NA" when State is missing or null.
        /// </summary>
        private static Address GetAddress(BaseModel request)
        {
            return new Address()
            {
                AddressLine1 = GetAddress1(request),
                AddressLine2 = GetAddress2(request),
                AddressLine3 = GetAddress3(request),
                Country = request.MessageHeader.Message.TryGetValue("Country", out object? countryValue) && countryValue != null ? countryValue.ToString() : string.Empty,
                StateCode = request.MessageHeader.Message.TryGetValue("State", out object? stateValue) && stateValue != null ? stateValue.ToString() : "NA",
                StateDecsription = request.MessageHeader.Message.TryGetValue("StateDescription", out object? stateDescriptionValue) && stateDescriptionValue != null ? stateDescriptionValue.ToString() : string.Empty,
                City = request.MessageHeader.Message.TryGetValue("City", out object? cityValue) && cityValue != null ? cityValue.ToString() : string.Empty,
                ZipOrPostalCode = request.MessageHeader.Message.TryGetValue("Zipcode", out object? zipCodeValue) && zipCodeValue != null ? zipCodeValue.ToString() : string.Empty,
                TimeZone = request.MessageHeader.Message.TryGetValue("TimeZone", out object? timeZoneValue) && timeZoneValue != null ? timeZoneValue.ToString() : string.Empty,
            };
        }

        private static string GetAddress3(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("Address3", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetAddress2(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("Address2", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetAddress1(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("Address1", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }
    }
}
