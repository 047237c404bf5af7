/*
 * Handles a registration request from the external client by building a primary and an optional
 * secondary contact from the request's message dictionary, then registering or updating them
 * through the registration manager plugin. Invoke blocks on DoRegistrationAsync, which reads
 * device, registration and account details from the central data store and then chooses a path. If
 * the stored registration is anonymous and has an id, the contacts are updated. Otherwise a new
 * forced registration is made. In both cases the contacts are saved locally and a notification
 * card is updated when an id comes back. The small Get helpers each read one key from the request
 * and fall back to an empty string when the key is missing or its value is null.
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
    public class RegistrationRegisterHandler : BaseHandler
    {
        /// <summary>
        /// Used to look up the data store, account, registration and notification plugins each time
        /// a request is handled.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RegistrationRegisterHandler));
        public RegistrationRegisterHandler(IPluginResolver pluginResolver,

            IMessageRouterManager messageRouterManager)
           : base(messageRouterManager)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Does nothing, and sends no reply, when the request does not ask for an acknowledgement.
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                if (message.MetaData.AckRequired)
                {
                    // Blocks the calling thread until the whole registration flow completes, so
                    // the reply is sent only after the contacts are saved.
                    BaseModel resonse = this.DoRegistrationAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
                    Logger.Debug($"Sending resonse to Controller for registration");
                    this.MessageRouter.SendMessageToExternalClient(resonse);
                }

            }
            catch (Exception ex)
            {
                // Any exception from the flow ends here, including a missing Country key or a null
                // plugin. The client then receives the base class's error acknowledgement instead
                // of a response.
                this.Logger.Error($"Error occurred while processing init message for registrationRegisterHanlder :" + ex.Message);
                this.SendAckMessageOnErrorToExternalClient(message);
            }
        }
        /// <summary>
        /// The reply goes back to the request's source with the same version and sequence number,
        /// so the client can pair it with its request. Status starts as true and is overwritten by
        /// the registration outcome.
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
                    MessageID = UIPluginCommandTable.RegistrationHandler.MessageID,
                    Command = UIPluginCommandTable.RegistrationHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// Gathers the contacts, registers or updates them, saves them through the central data
        /// store, and returns the response carrying the new RegistrationID.
        /// </summary>
        private async Task<BaseModel> DoRegistrationAsync(BaseModel request)
        {
            this.Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            BaseModel response = CreateBasicResponse(request);
            ICentralDataStore centralDataStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            DeviceDetails deviceDetails = await centralDataStore.GetDeviceDetailsAsync();
            CustomerContact primaryContact = GetPrimaryContact(request, deviceDetails);
            // Country is read with the indexer, not TryGetValue, so a request without this key
            // throws and takes the error path in Invoke.
            string country = request.MessageHeader.Message["Country"].ToString();
            string secondaryFName = request.MessageHeader.Message.TryGetValue("SecondaryFirstName", out object? secondaryFirstNameValue) && secondaryFirstNameValue != null ? secondaryFirstNameValue.ToString() : string.Empty;
            string secondaryLName = request.MessageHeader.Message.TryGetValue("SecondaryLastName", out object? secondaryLastNameValue) && secondaryLastNameValue != null ? secondaryLastNameValue.ToString() : string.Empty;
            // Starts as an empty contact so that later code can test its FirstName instead of
            // checking for null.
            CustomerContact secondaryContact = new CustomerContact();

            // A secondary contact is built only when both names are present. For example, first
            // "Ana" with no last name leaves the empty default, and the contact is later saved
            // with no secondary.
            if (!string.IsNullOrEmpty(secondaryFName) && !string.IsNullOrEmpty(secondaryLName))
            {
                secondaryContact = GetSecondaryContact(request, secondaryFName, secondaryLName);
            }
            RegisterResponse anonymousRegisterResponse = centralDataStore.GetRegistrationDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            string regId = anonymousRegisterResponse.RegistrationId;
            IMyAccount myAccountPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IMyAccount)) as IMyAccount;
            IRegistrationManager registrationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IRegistrationManager)) as IRegistrationManager;
            // The access token comes from the stored account details for registration and is used
            // by both the update and the register paths.
            string accessToken = ((centralDataStore.GetMyAccountDetailsForRegistrationAsync()).ConfigureAwait(false).GetAwaiter().GetResult()).AccessToken;
            RegisterResponse registerResponse;

            // The flag is turned to text and parsed back, so only a value whose text is "True" or
            // "true" counts as anonymous. For example, anonymous true with id "R1" takes the
            // update path, while anonymous false or an empty id takes the register path.
            if (Convert.ToBoolean(Boolean.TryParse(anonymousRegisterResponse.IsAnonymousRegistration.ToString(), out bool isAnonymous) && isAnonymous) && !string.IsNullOrEmpty(regId))
            {
                Customer customer = new Customer
                {
                    PrimaryContact = primaryContact,
                    SecondaryContact = secondaryContact
                };

                // Updates the existing anonymous registration with the primary and secondary
                // contacts, passing the access token and two true flags.
                registerResponse = await registrationManager.UpdateContactsAsync(customer, accessToken, true, true);
                // Success is judged solely by whether the manager returned a non-empty
                // registration id.
                response.MessageHeader.Status = !string.IsNullOrEmpty(registerResponse.RegistrationId);
                Logger.Info("Do Registration : updated registration ");
            }
            else
            {
                RegisterRequest registerRequest = new RegisterRequest
                {
                    AccessToken = accessToken,
                    PrimaryContact = primaryContact,
                    SecondaryContact = secondaryContact,
                    IsForce = true,
                };

                // Performs a new registration with IsForce set to true.
                registerResponse = await registrationManager.RegisterAsync(registerRequest);
                // The account lookup is started on the thread pool and is not awaited. Its result
                // and any failure do not affect this response.
                Task.Run(() => myAccountPlugin.GetTechDirectUserResponseAsync(accessToken));
                response.MessageHeader.Status = !string.IsNullOrEmpty(registerResponse.RegistrationId);
                Logger.Info("DoRegistration : new registration ");
            }

            // The key is added even when the id is null or empty, so the client always finds
            // RegistrationID in the reply.
            response.MessageHeader.Message.Add("RegistrationID", registerResponse.RegistrationId);
            // Sets the address country from the required Country key before the contacts are
            // stored locally.
            primaryContact.ShippingAddress.Country = country;

            // An empty default secondary contact is saved as null, so only a named secondary
            // contact is stored.
            if (string.IsNullOrEmpty(secondaryContact.FirstName))
            {
                await centralDataStore.SaveContactDetailsAsync(primaryContact, null);
            }
            else
            {
                await centralDataStore.SaveContactDetailsAsync(primaryContact, secondaryContact);
            }
            // The notification card update runs only after a registration id was returned. It
            // marks the card for type id "22" as already completed.
            if (!string.IsNullOrEmpty(registerResponse.RegistrationId))
            {
                INotificationManager notificationManager = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                await notificationManager.UpdateCardStatusUsingNotificationTypeIdAsync("22", EActionTaken.AlreadyCompleted);
            }
            return response;
        }

        /// <summary>
        /// Reads the four secondary email and phone keys, with empty strings for missing or null
        /// values. The names have already been checked by the caller.
        /// </summary>
        private static CustomerContact GetSecondaryContact(BaseModel request, string secondaryFName, string secondaryLName)
        {
            return new CustomerContact()
            {
                ContactType = EContactType.SECONDARY,
                FirstName = secondaryFName,
                LastName = secondaryLName,

                Email = request.MessageHeader.Message.TryGetValue("SecondaryEmail1", out object? secondaryEmail1Value) && secondaryEmail1Value != null ? secondaryEmail1Value.ToString() : string.Empty,
                AltrenateEmail = request.MessageHeader.Message.TryGetValue("SecondaryEmail2", out object? secondaryEmail2Value) && secondaryEmail2Value != null ? secondaryEmail2Value.ToString() : string.Empty,
                PrimaryNumber = request.MessageHeader.Message.TryGetValue("SecondaryPhone1", out object? secondaryPhone1Value) && secondaryPhone1Value != null ? secondaryPhone1Value.ToString() : string.Empty,
                AltrenatePhoneNumber = request.MessageHeader.Message.TryGetValue("SecondaryPhone2", out object? secondaryPhone2Value) && secondaryPhone2Value != null ? secondaryPhone2Value.ToString() : string.Empty,
            };
        }

        /// <summary>
        /// Company name comes from the device details rather than the request. Every other field is
        /// read from the message dictionary.
        /// </summary>
        private static CustomerContact GetPrimaryContact(BaseModel request, DeviceDetails deviceDetails)
        {
            return new CustomerContact()
            {
                CompanyName = deviceDetails.Company,
                ContactType = EContactType.PRIMARY,
                FirstName = GetPrimaryFirstName(request),
                LastName = GetPrimaryLasName(request),
                Email = GetPrimaryEmail(request),
                AltrenateEmail = GetPrimaryEmail2(request),
                PrimaryNumber = GetPrimaryPhone1(request),
                AltrenatePhoneNumber = GEtPrimaryPhone2(request),

                PreferedContactMethod = request.MessageHeader.Message.TryGetValue("PreferredMethod", out object? preferredMethodValue) && preferredMethodValue != null ? preferredMethodValue.ToString() : string.Empty,
                PreferedContactTimeFrame = request.MessageHeader.Message.TryGetValue("PreferredTime", out object? preferredTimeValue) && preferredTimeValue != null ? preferredTimeValue.ToString() : string.Empty,

                ShippingAddress = GetShippingAddress(request),
            };
        }

        private static string GEtPrimaryPhone2(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("PrimaryPhone2", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetPrimaryPhone1(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("PrimaryPhone1", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetPrimaryEmail2(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("PrimaryEmail2", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetPrimaryEmail(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("PrimaryEmail1", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetPrimaryLasName(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("PrimaryLasName", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        private static string GetPrimaryFirstName(BaseModel request)
        {
            if (!request.MessageHeader.Message.TryGetValue("PrimaryFirstName", out object? value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// A missing or null State becomes "NA", while every other address field falls back to an
        /// empty string.
        /// </summary>
        private static Address GetShippingAddress(BaseModel request)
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
