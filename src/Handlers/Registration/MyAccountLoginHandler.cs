/*
 * Exchanges the authorization code and code verifier carried by a login request for access, ID and
 * refresh tokens through the account plugin, and replies with a message built from the
 * MyAccountHandler command entry. Invoke runs the async work by blocking, and only when the
 * request asks for an acknowledgement; any exception becomes an error acknowledgement instead. On
 * success the reply carries the access token, the RegistrationEdit feature state, and contact
 * fields. Those fields come from the registration server's contacts, or from the user details
 * behind the ID token when the server returns none. The central data store is also told that the
 * account is logged in.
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
    using Torritix.DordeTor.Client.Utilities;

    /// <summary>
    /// MyAccountLoginHandler is used to handle tech direct registration
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MyAccountLoginHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(MyAccountLoginHandler));
        /// <summary>
        /// Holds the resolver only; the UIAgent plugins (policy manager, account, data store,
        /// registration manager) are looked up again on every request.
        /// </summary>
        private readonly IPluginResolver PluginResolver = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyAccountLoginHandler"/> class.
        /// </summary>
        /// <param name="pluginResolver">The plugin resolver.</param>
        /// <param name="messageRouterManager">The message router manager.</param>
        public MyAccountLoginHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager)
            : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Overrid the invoke functionality to process message of init type
        /// </summary>
        /// <param name="message">Basemodel of type BaseModel</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Requests that don't ask for an acknowledgement get no reply, and no token
                // exchange happens for them.
                if (message.MetaData.AckRequired)
                {
                    // Blocks the calling thread until the reply is fully built, so the send below
                    // only happens after every lookup has finished.
                    BaseModel response = MyAccountStatusAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    this.MessageRouter.SendMessageToExternalClient(response);
                }
            }
            catch (Exception ex)
            {
                // Any failure lands here, such as a plugin that resolved to null or a null contact
                // list. Only the exception message is logged, and the requester still gets an
                // error acknowledgement from the base handler.
                this.Logger.Error($"Error occurred while processing init message for {nameof(MyAccountLoginHandler)} Details:{ex.Message}");
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// creates the response to be sent for myAccount verification
        /// </summary>
        private async Task<BaseModel> MyAccountStatusAsync(BaseModel request)
        {
            this.Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            // The `as` casts yield null when the resolver returns an object of another type, which
            // later throws and is caught in Invoke.
            IPolicyManager policyManagerPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            BaseModel response = CreateBasicResponse(request);
            IMyAccount myAccountPlugin = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount;
            ICentralDataStore centralDataStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // A missing Code or CodeVerifier key falls back to an empty string rather than failing
            // here, so the account plugin decides what an empty value means.
            string code = request.MessageHeader.Message.TryGetValue("Code", out object codeValue) ? codeValue.ToString() : string.Empty;
            string codeVerifier = request.MessageHeader.Message.TryGetValue("CodeVerifier", out object codeVerifierValue) ? codeVerifierValue.ToString() : string.Empty;
            MyAccountDetails myAccountToken = await myAccountPlugin.GetTokensAsync(code, codeVerifier);

            // All three tokens must be present. If any is null or empty, the reply goes back with
            // Status false and no data, and the logged-in setting is not saved.
            if (string.IsNullOrEmpty(myAccountToken.AccessToken) || string.IsNullOrEmpty(myAccountToken.IdToken) || string.IsNullOrEmpty(myAccountToken.RefereshToken))
            {
                this.Logger.Error($"my account token details are null in myAccountLoginHanlder");
                response.MessageHeader.Status = false;
                return response;
            }

            response.MessageHeader.Message.Add("AccessToken", myAccountToken.AccessToken);
            // The feature state is sent as showPreferredContact, so the client learns whether
            // registration editing is enabled when the plugin is launched.
            var isRegistrationEditEnabled = await policyManagerPlugin.GetFeatureStateAsync(EFeatureName.RegistrationEdit, ELaunchContext.PluginLaunch);
            response.MessageHeader.Message.Add("showPreferredContact", isRegistrationEditEnabled);
            // The logged-in flag is saved only after the tokens pass the check above.
            centralDataStore.SaveAppSettingValueAsync(EAppSetting.IsMyAccountLoggedIn, "true", false).ConfigureAwait(false).GetAwaiter().GetResult();
            // Contacts are fetched with the freshly obtained access token. Their Count is read
            // both in GetContactDetails and in the fallback check below.
            List<CustomerContact> contactDetailsFromServer = await (this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IRegistrationManager)) as IRegistrationManager).GetContactsAsync(myAccountToken.AccessToken);
            CustomerContact creatorDetails = await myAccountPlugin.GetUserDetailsAsync(myAccountToken.IdToken);
            // The same response object is filled and returned, so every key added before this
            // point stays in it.
            response = GetContactDetails(response, contactDetailsFromServer);
            // Used only when the server returns no contacts: the creator's first name, last name
            // and email fill the primary keys, and all three must be non-empty. The indexer
            // assigns rather than adds, so it works whether or not the keys exist. Example: an
            // empty server list with creator details present yields just those three primary keys,
            // without phone or address.
            if (contactDetailsFromServer.Count == 0 && creatorDetails != null && !string.IsNullOrEmpty(creatorDetails.FirstName) && !string.IsNullOrEmpty(creatorDetails.LastName) && !string.IsNullOrEmpty(creatorDetails.Email))
            {
                response.MessageHeader.Message["PrimaryFirstName"] = creatorDetails.FirstName;
                response.MessageHeader.Message["PrimaryLasName"] = creatorDetails.LastName;
                response.MessageHeader.Message["PrimaryEmail1"] = creatorDetails.Email;
            }

            this.Logger.Info($"Formed message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            return response;
        }
        /// <summary>
        /// Copies up to two contacts into the response: index 0 only if its type name contains
        /// "Primary", index 1 only if it contains "Secondary", ignoring case (Registration/Register
        /// stores PRIMARY, Settings/UpdateContact Primary). Other entries and other orders are
        /// ignored.
        /// </summary>
        private BaseModel GetContactDetails(BaseModel response, List<CustomerContact> customerContactDetails)
        {
            // Add throws on a duplicate key, so this method expects a message that holds none of
            // the contact keys yet; here it holds only AccessToken and showPreferredContact.
            if (customerContactDetails.Count > 0)
            {
                if (customerContactDetails[0].ContactType.ToString().Contains("Primary", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Adding primary contact details to response");
                    response.MessageHeader.Message.Add("PrimaryFirstName", customerContactDetails[0].FirstName);
                    response.MessageHeader.Message.Add("PrimaryLasName", customerContactDetails[0].LastName);
                    response.MessageHeader.Message.Add("PrimaryEmail1", customerContactDetails[0].Email);
                    response.MessageHeader.Message.Add("PrimaryEmail2", customerContactDetails[0].AltrenateEmail);
                    response.MessageHeader.Message.Add("PrimaryPhone1", customerContactDetails[0].PrimaryNumber);
                    response.MessageHeader.Message.Add("PrimaryPhone2", customerContactDetails[0].AltrenatePhoneNumber);
                    // The country stored on the shipping address is turned into an ISO code by
                    // Iso3166Helper. A null ShippingAddress throws, and the whole reply then
                    // becomes an error acknowledgement.
                    response.MessageHeader.Message.Add("Country", Torritix.DordeTor.Client.Utilities.Iso3166Helper.NumericToIsoCode(customerContactDetails[0].ShippingAddress.Country));
                    response.MessageHeader.Message.Add("Address1", customerContactDetails[0].ShippingAddress.AddressLine1);
                    response.MessageHeader.Message.Add("Address2", customerContactDetails[0].ShippingAddress.AddressLine2);
                    response.MessageHeader.Message.Add("Address3", customerContactDetails[0].ShippingAddress.AddressLine3);
                    response.MessageHeader.Message.Add("State", customerContactDetails[0].ShippingAddress.StateCode);
                    response.MessageHeader.Message.Add("StateDescription", customerContactDetails[0].ShippingAddress.StateDecsription);
                    response.MessageHeader.Message.Add("City", customerContactDetails[0].ShippingAddress.City);
                    response.MessageHeader.Message.Add("Zipcode", customerContactDetails[0].ShippingAddress.ZipOrPostalCode);
                    response.MessageHeader.Message.Add("PreferredMethod", customerContactDetails[0].PreferedContactMethod);
                    response.MessageHeader.Message.Add("PreferredTime", customerContactDetails[0].PreferedContactTimeFrame);
                    // When the address has no time zone, the local machine's time zone display
                    // name is sent instead.
                    response.MessageHeader.Message.Add("TimeZone", customerContactDetails[0].ShippingAddress.TimeZone ?? TimeZoneInfo.Local.DisplayName);
                }
            }
            // Index 1 is checked on its own, so secondary fields can be added even when the first
            // entry was not primary. No address fields are sent for the secondary contact.
            if (customerContactDetails.Count > 1)
            {
                if (customerContactDetails[1].ContactType.ToString().Contains("Secondary", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Adding secondary contact details to response");

                    response.MessageHeader.Message.Add("SecondaryFirstName", customerContactDetails[1].FirstName);
                    response.MessageHeader.Message.Add("SecondaryLastName", customerContactDetails[1].LastName);
                    response.MessageHeader.Message.Add("SecondaryEmail1", customerContactDetails[1].Email);
                    response.MessageHeader.Message.Add("SecondaryEmail2", customerContactDetails[1].AltrenateEmail);
                    response.MessageHeader.Message.Add("SecondaryPhone1", customerContactDetails[1].PrimaryNumber);
                    response.MessageHeader.Message.Add("SecondaryPhone2", customerContactDetails[1].AltrenatePhoneNumber);
                }
            }
            return response;
        }
        /// <summary>
        /// create default response
        /// </summary>
        private static BaseModel CreateBasicResponse(BaseModel request)
        {
            // The reply targets the requester's source, echoes its version, asks for an
            // acknowledgement and starts with Status true; the failure paths set Status to false.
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
                    MessageID = UIPluginCommandTable.MyAccountHandler.MessageID,
                    Command = UIPluginCommandTable.MyAccountHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            return response;
        }
    }
}
