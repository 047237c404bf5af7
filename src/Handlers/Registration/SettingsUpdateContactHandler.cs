/*
 * Saves updated customer contact details sent by the UI. Invoke acts only when an acknowledgement
 * is requested; it blocks on SaveContactInfoAsync and sends back the response that method builds.
 * SaveContactInfoAsync reads device details from the central data store and builds a primary
 * contact and an optional secondary contact from payload keys. It then gets an access token and
 * calls the registration manager's UpdateContactsAsync. The contacts are written to the central
 * data store only when that call returns a registration id, and the response Status reports the
 * outcome.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Registration
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class SettingsUpdateContactHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SettingsUpdateContactHandler));
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Construction to initialize memebrs.
        /// </summary>
        public SettingsUpdateContactHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Method to process the message sent by UI and return response to UI
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // The whole update lives inside this branch, so a message without AckRequired
                // saves nothing.
                if (message.MetaData.AckRequired)
                {
                    // GetResult rethrows an exception from the async method directly rather than
                    // wrapped, so the catch below logs the original message.
                    BaseModel response = SaveContactInfoAsync(message).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
                    Logger.Debug("Sending resonse to Controller for registration");
                    MessageRouter.SendMessageToExternalClient(message: response);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing init message from settingsUpdateContactHander:" + ex.Message);
                // Failures from any plugin call, or a null result from a plugin cast, end up here
                // and produce an error acknowledgement instead of the normal response.
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// Method to select the required plugin and invoke the plugin
        /// </summary>
        /// <param name="request"></param>
        private async Task<BaseModel> SaveContactInfoAsync(BaseModel request)
        {
            // The response starts with Status true and an empty Message; Status is overwritten
            // once the registration result is known.
            BaseModel response = CreateBasicResponse(request);

            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The device supplies the company name and country used for both the primary contact
            // and the customer, and device.Company is read unconditionally below.
            DeviceDetails device = await centralDataStore.GetDeviceDetailsAsync();

            CustomerContact primaryContact = GetPrimaryCustomerContact(request, device);

            // The secondary keys are checked for null values, as the primary contact keys are.
            string secondaryFirstName = request.MessageHeader.Message.TryGetValue("SecondaryFirstName", out object secondaryFirstNameObj) && secondaryFirstNameObj != null ? secondaryFirstNameObj.ToString() : string.Empty;
            string secondaryLastName = request.MessageHeader.Message.TryGetValue("SecondaryLastName", out object secondaryLastNameObj) && secondaryLastNameObj != null ? secondaryLastNameObj.ToString() : string.Empty;

            // An empty contact is used instead of null, so Customer.SecondaryContact is always set
            // and the FirstName check before saving can run without a null check.
            CustomerContact secondaryContact = new CustomerContact();
            // Both names are required. For example, first name "Ann" with an empty last name
            // leaves the secondary contact empty, and its email and phone keys are ignored.
            if (!string.IsNullOrEmpty(secondaryFirstName) && !string.IsNullOrEmpty(secondaryLastName))
            {
                secondaryContact = GetSecondaryCustomerContact(request);
            }
            // A fresh access token is requested on every update.
            string accessToken = await (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount).GetAccessTokenAsync();

            Customer customer = new Customer
            {
                PrimaryContact = primaryContact,
                SecondaryContact = secondaryContact,
                Company = device.Company,
                CountryISO = device.Country
            };

            // Registration is called before anything is saved locally.
            RegistrationResult registrationResult = await (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IRegistrationManager)) as IRegistrationManager).UpdateContactsAsync(customer, accessToken, true, true);
            // Status depends only on whether RegistrationId is non-empty; a null
            // registrationResult throws and leads to the error acknowledgement.
            if (!string.IsNullOrEmpty(registrationResult.RegistrationId))
            {
                response.MessageHeader.Status = true;
            }
            else
            {
                response.MessageHeader.Status = false;
            }

            // When registration fails, the stored contacts stay unchanged.
            if (response.MessageHeader.Status)
            {
                //save contact details in CDS only if registration service succeeds
                if (string.IsNullOrEmpty(secondaryContact.FirstName))
                {
                    await centralDataStore.SaveContactDetailsAsync(primaryContact, null);
                }
                else
                {
                    await centralDataStore.SaveContactDetailsAsync(primaryContact, secondaryContact);
                }
            }
            return response;
        }

        /// <summary>
        /// Method to craete basic response model
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static BaseModel CreateBasicResponse(BaseModel request)
        {
            // Target, Version and SequenceNumber are copied from the request so the sender can
            // match the reply. MessageID and Command always come from
            // UIPluginCommandTable.SettingsHandlerUpdateContact, whatever the request header
            // holds.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = EClientSource.UI,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = EMessageType.Response,
                    SequenceNumber = request.MetaData.SequenceNumber,
                },

                MessageHeader = new MessageHeader()
                {
                    MessageID = UIPluginCommandTable.SettingsHandlerUpdateContact.MessageID,
                    Command = UIPluginCommandTable.SettingsHandlerUpdateContact.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// Method to get primary customer contact
        /// </summary>
        /// <param name="request"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        private static CustomerContact GetPrimaryCustomerContact(BaseModel request, DeviceDetails device)
        {
            // A contact field whose key is present with a null value is read as an empty string.
            // The last name is read from the key "PrimaryLasName" exactly as spelled.
            return new CustomerContact
            {
                CompanyName = device.Company,
                ContactType = EContactType.Primary,
                FirstName = request.MessageHeader.Message.TryGetValue("PrimaryFirstName", out object firstName) && firstName != null ? firstName.ToString() : string.Empty,
                LastName = request.MessageHeader.Message.TryGetValue("PrimaryLasName", out object lastName) && lastName != null ? lastName.ToString() : string.Empty,
                Email = request.MessageHeader.Message.TryGetValue("PrimaryEmail1", out object email) && email != null ? email.ToString() : string.Empty,
                AltrenateEmail = request.MessageHeader.Message.TryGetValue("PrimaryEmail2", out object altEmail) && altEmail != null ? altEmail.ToString() : string.Empty,
                PrimaryNumber = request.MessageHeader.Message.TryGetValue("PrimaryPhone1", out object phone) && phone != null ? phone.ToString() : string.Empty,
                AltrenatePhoneNumber = request.MessageHeader.Message.TryGetValue("PrimaryPhone2", out object altPhone) && altPhone != null ? altPhone.ToString() : string.Empty,
                PreferedContactMethod = request.MessageHeader.Message.TryGetValue("PreferredMethod", out object prefMethod) && prefMethod != null ? prefMethod.ToString() : string.Empty,
                PreferedContactTimeFrame = request.MessageHeader.Message.TryGetValue("PreferredTime", out object prefTime) && prefTime != null ? prefTime.ToString() : string.Empty,
                PreferedLanguage = request.MessageHeader.Message.TryGetValue("PreferredLanguage", out object prefLang) && prefLang != null ? prefLang.ToString() : string.Empty,
                ShippingAddress = GetShippingAddress(request)
            };
        }

        /// <summary>
        /// Method to get shipping address
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static Address GetShippingAddress(BaseModel request)
        {
            // A missing or null key becomes an empty string, except State, which falls back to
            // "NA". For example, a payload with no "State" key gives StateCode "NA" and
            // StateDecsription "". Only the primary contact gets an address.
            return new Address()
            {
                AddressLine1 = request.MessageHeader.Message.TryGetValue("Address1", out object address1) && address1 != null ? address1.ToString() : string.Empty,
                AddressLine2 = request.MessageHeader.Message.TryGetValue("Address2", out object address2) && address2 != null ? address2.ToString() : string.Empty,
                AddressLine3 = request.MessageHeader.Message.TryGetValue("Address3", out object address3) && address3 != null ? address3.ToString() : string.Empty,
                Country = request.MessageHeader.Message.TryGetValue("Country", out object country) && country != null ? country.ToString() : string.Empty,
                StateCode = request.MessageHeader.Message.TryGetValue("State", out object stateCode) && stateCode != null ? stateCode.ToString() : "NA",
                StateDecsription = request.MessageHeader.Message.TryGetValue("StateDescription", out object state) && state != null ? state.ToString() : string.Empty,
                City = request.MessageHeader.Message.TryGetValue("City", out object city) && city != null ? city.ToString() : string.Empty,
                ZipOrPostalCode = request.MessageHeader.Message.TryGetValue("Zipcode", out object zipCode) && zipCode != null ? zipCode.ToString() : string.Empty,
                TimeZone = request.MessageHeader.Message.TryGetValue("TimeZone", out object timeZone) && timeZone != null ? timeZone.ToString() : string.Empty
            };
        }

        /// <summary>
        /// Method to get secondary customer contact
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static CustomerContact GetSecondaryCustomerContact(BaseModel request)
        {
            // Unlike the primary contact, the secondary contact carries only names, emails and
            // phones. Company name, preferences and shipping address are left unset. It is called
            // only after both secondary names were found non-empty.
            return new CustomerContact
            {
                ContactType = EContactType.Secondary,
                FirstName = request.MessageHeader.Message.TryGetValue("SecondaryFirstName", out object firstName) && firstName != null ? firstName.ToString() : string.Empty,
                LastName = request.MessageHeader.Message.TryGetValue("SecondaryLastName", out object lastName) && lastName != null ? lastName.ToString() : string.Empty,
                Email = request.MessageHeader.Message.TryGetValue("SecondaryEmail1", out object email) && email != null ? email.ToString() : string.Empty,
                AltrenateEmail = request.MessageHeader.Message.TryGetValue("SecondaryEmail2", out object altEmail) && altEmail != null ? altEmail.ToString() : string.Empty,
                PrimaryNumber = request.MessageHeader.Message.TryGetValue("SecondaryPhone1", out object phone) && phone != null ? phone.ToString() : string.Empty,
                AltrenatePhoneNumber = request.MessageHeader.Message.TryGetValue("SecondaryPhone2", out object altPhone) && altPhone != null ? altPhone.ToString() : string.Empty
            };
        }
    }
}
