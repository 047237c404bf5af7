/*
 * Answers a request for the saved contact details by reading the contact list from the central
 * data store and flattening it into the response's message dictionary. It uses the same keys the
 * registration handler reads: the first contact fills the Primary fields and the address, and a
 * second contact fills the Secondary fields. It also reports whether the preferred-contact feature
 * is enabled and includes the stored access token when one exists. Invoke blocks on this flow, and
 * it sends the error acknowledgement if anything throws.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Registration
{
    [SupportedOSPlatform("windows")]
    public class SettingsGetContactHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SettingsGetContactHandler));
        public SettingsGetContactHandler(IPluginResolver pluginResolver,

            IMessageRouterManager messageRouterManager)
           : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Only requests that ask for an acknowledgement get a reply.
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    BaseModel resonse = this.GetContactInfoAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    Logger.Debug($"Sending resonse to Controller for registration");
                    this.MessageRouter.SendMessageToExternalClient(resonse);
                }

            }
            catch (Exception ex)
            {
                this.Logger.Error($"Error occurred while processing init message for settingsGetContactHandler:" + ex.Message);
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// Builds a response carrying the saved contacts, the preferred-contact flag and the access
        /// token when present.
        /// </summary>
        private async Task<BaseModel> GetContactInfoAsync(BaseModel request)
        {
            ICentralDataStore centralDataStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            BaseModel response = CreateBasicResponse(request);
            List<CustomerContact> customerContacts = await centralDataStore.GetContactDetailsAsync();
            // Returns early with Status false and an empty message when no contacts are stored. In
            // that case the feature flag and access token are not looked up.
            if (customerContacts == null || customerContacts.Count <= 0)
            {
                response.MessageHeader.Status = false;
                return response;
            }
            response.MessageHeader.Status = true;
            IPolicyManager policyManager = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;

            // The PreferredContactMethod feature state is sent to the client as
            // showPreferredContact.
            bool featureStateResult = await policyManager.GetFeatureStateAsync(EFeatureName.PreferredContactMethod);
            response.MessageHeader.Message.Add("showPreferredContact", featureStateResult);

            // This check always passes after the early return above, so the primary fields are
            // always filled when contacts exist. Each key is added once to a fresh dictionary, so
            // Add does not hit a duplicate key.
            if (customerContacts.Count >= 1)
            {
                response.MessageHeader.Message.Add("PrimaryFirstName", customerContacts[0].FirstName);
                response.MessageHeader.Message.Add("PrimaryLasName", customerContacts[0].LastName);
                response.MessageHeader.Message.Add("PrimaryEmail1", customerContacts[0].Email);
                response.MessageHeader.Message.Add("PrimaryEmail2", customerContacts[0].AltrenateEmail);
                response.MessageHeader.Message.Add("PrimaryPhone1", customerContacts[0].PrimaryNumber);
                response.MessageHeader.Message.Add("PrimaryPhone2", customerContacts[0].AltrenatePhoneNumber);
                // The stored country is converted by Iso3166Helper.NumericToIsoCode before it is
                // returned. The other address fields are passed through unchanged.
                response.MessageHeader.Message.Add("Country", Iso3166Helper.NumericToIsoCode(customerContacts[0].ShippingAddress.Country));
                response.MessageHeader.Message.Add("Address1", customerContacts[0].ShippingAddress.AddressLine1);
                response.MessageHeader.Message.Add("Address2", customerContacts[0].ShippingAddress.AddressLine2);
                response.MessageHeader.Message.Add("Address3", customerContacts[0].ShippingAddress.AddressLine3);
                response.MessageHeader.Message.Add("State", customerContacts[0].ShippingAddress.StateCode);
                response.MessageHeader.Message.Add("StateDescription", customerContacts[0].ShippingAddress.StateDecsription);
                response.MessageHeader.Message.Add("City", customerContacts[0].ShippingAddress.City);
                response.MessageHeader.Message.Add("Zipcode", customerContacts[0].ShippingAddress.ZipOrPostalCode);
                response.MessageHeader.Message.Add("PreferredMethod", customerContacts[0].PreferedContactMethod);
                response.MessageHeader.Message.Add("PreferredTime", customerContacts[0].PreferedContactTimeFrame);
                response.MessageHeader.Message.Add("TimeZone", customerContacts[0].ShippingAddress.TimeZone);
                
            }
            // Secondary fields are added only when a second contact is stored, and only the names,
            // emails and phones are read from it. Any contacts beyond the second are ignored.
            if (customerContacts.Count >= 2)
            {
                response.MessageHeader.Message.Add("SecondaryFirstName", customerContacts[1].FirstName);
                response.MessageHeader.Message.Add("SecondaryLastName", customerContacts[1].LastName);
                response.MessageHeader.Message.Add("SecondaryEmail1", customerContacts[1].Email);
                response.MessageHeader.Message.Add("SecondaryEmail2", customerContacts[1].AltrenateEmail);
                response.MessageHeader.Message.Add("SecondaryPhone1", customerContacts[1].PrimaryNumber);
                response.MessageHeader.Message.Add("SecondaryPhone2", customerContacts[1].AltrenatePhoneNumber);
            }
            MyAccountDetails myAccountDetails = await centralDataStore.GetMyAccountDetailsAsync();
            // The AccessToken key is left out entirely when there are no account details or the
            // token is empty.
            if (myAccountDetails != null && !string.IsNullOrEmpty(myAccountDetails.AccessToken))
            {
                response.MessageHeader.Message.Add("AccessToken", myAccountDetails.AccessToken);
            }
            return response;
        }

        /// <summary>
        /// Unlike the other handlers, the reply echoes the request's own MessageID and Command
        /// instead of a fixed command table entry. It also copies the request's sequence number.
        /// </summary>
        private static BaseModel CreateBasicResponse(BaseModel request)
        {
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = EClientSource.DCAWebSocketServer,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = EMessageType.Response,
                    SequenceNumber = request.MetaData.SequenceNumber,
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }
    }
}
