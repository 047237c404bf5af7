using KeyCodeConverters = Torritix.DordeTor.Client.Utilities.KeyCodeConverters;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Notification;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Warranty;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.WebServer;
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Responsible for initializing the Central Data Store with the given details
    /// and send acknowledgement message back to UI plugin.
    /// This will be called when logged into UI.
    /// </summary>
    [SupportedOSPlatform(Platform.Windows)]
    public class InitUIHandler : BaseHandler
    {
        /// <summary>
        /// Contains the method for managing hardware scans using Torritix Diagnostics tools.
        /// </summary>
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;

        /// <summary>
        /// Member refers to the calling type for logging purpose.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(InitUIHandler));

        /// <summary>
        /// EncryptionDecryption object to do decryption for AccessProvider keys
        /// </summary>
        public readonly IEncryptionDecryption EncryptionDecryption;

        /// <summary>
        /// Gets the central data store plugin.
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Responsible to process the take over notification.
        /// </summary>
        private readonly ITakeOverNotificationProcessor NotificationProcessor;

        /// <summary>
        /// Resolved again on every access, so a plugin registered or replaced after construction is
        /// picked up; the cast yields null rather than throwing when the resolver returns another
        /// type.
        /// </summary>
        public ICentralDataStore CentralDataStorePlugin => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

        public IAlertManagement AlertManagementPlugin => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IAlertManagement)) as IAlertManagement;

        public IWarranty WarrantyPlugin => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;

        public IPolicyManager PolicyManagerPlugin => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;

        private readonly IUICoreProcessor UICoreProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="InitUIHandler"/> class.
        /// </summary>
        /// <param name="pluginResolver">The pluginResolver that contains.</param>
        /// <param name="messageRouterManager">The instance of IMessageRouterManager.</param>
        /// <param name="hardwareDiagsProcessor">The instance of IHardwareDiagsProcessor.</param>
        /// <param name="encryptionDecryption">The instance of IEncryptionDecryption.</param>
        public InitUIHandler(IPluginResolver pluginResolver,
            IMessageRouterManager messageRouterManager,
            IHardwareDiagsProcessor hardwareDiagsProcessor,
            IEncryptionDecryption encryptionDecryption,
            ITakeOverNotificationProcessor takeOverNotificationProcessor,
            IUICoreProcessor uICoreProcessor) : base(messageRouterManager)
        {
            HardwareDiagsProcessor = hardwareDiagsProcessor;
            EncryptionDecryption = encryptionDecryption;
            PluginResolver = pluginResolver;
            NotificationProcessor = takeOverNotificationProcessor;
            UICoreProcessor = uICoreProcessor;
        }

        /// <summary>
        /// Overrides the method in BaseHandler for invoking routine task.
        /// </summary>
        /// <param name="message">Message object as a Basemodel.</param>
        public override void Invoke(BaseModel message)
        {


            // Only the synchronous reply is guarded here; exceptions thrown inside the Task.Run
            // work items below are not caught by this block and never trigger the error ack.
            try
            {
                // Started before the reply is built so the diagnostics scan overlaps with the data
                // store reads instead of delaying the dashboard.
                Task.Run(() => HardwareDiagsProcessor.GetSystemInfoFromDiagnostic(EEnumerationType.Dynamic));
                BaseModel response = ConstructInitUIMessage(message);
                Logger.Info("Sending Init UI ack resonse to Controller");
                // The reply goes out before the follow-up work starts, so the UI is never held up
                // by the takeover notification, warranty check, seed or case status updates.
                MessageRouter.SendMessageToExternalClient(response);
                // Not awaited, so a failure saving this flag is not seen by the catch below and
                // does not turn a sent reply into an error ack.
                CentralDataStorePlugin.SaveAppSettingValueAsync(EAppSetting.HTTPInitRequestReceived, "true", false);
                Task.Run(() => InitializeTakeoverNotification(message));
                Task.Run(() => WarrantyHandlerHelper.CheckForWarranty(CentralDataStorePlugin, WarrantyPlugin, PolicyManagerPlugin, UICoreProcessor, MessageRouter));
                Task.Run(() => UICoreProcessor.SaveSeedValueinRegistry());
                // Runs on a pool thread, so blocking on the async call here does not block the
                // handler's own thread.
                Task.Run(() => AlertManagementPlugin.UpdateCaseStatusAsync(false).ConfigureAwait(false).GetAwaiter().GetResult());
            }
            catch (Exception ex)
            {
                // Reads message.MetaData.Source, so a message without MetaData throws again inside
                // the catch and no error ack is sent.
                Logger.Error($"Error occurred while processing init message from source:{message.MetaData.Source} {Environment.NewLine} Details:{ex.Message}");
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// A missing, null or blank NotificationQueueId means all open takeover notifications are
        /// processed; a present one handles only that queue entry.
        /// </summary>
        private void InitializeTakeoverNotification(BaseModel request)
        {
            // A request without a Message throws here on a background task, where nothing
            // catches it.
            string notificationQueueId = request.MessageHeader.Message
              .TryGetValue("NotificationQueueId", out object value)
              && value != null ? value.ToString() : string.Empty;
            Logger.Debug("Processing TakeOverNotification from InitUIHandler for notificationQueueId : " + notificationQueueId);

            if (string.IsNullOrWhiteSpace(notificationQueueId))
            {
                NotificationProcessor.ProcessOpenTakeOverNotifications("");
                return;
            }

            NotificationProcessor.ProcessRequiredActionForWAC(notificationQueueId, false);
        }


        /// <summary>
        /// Prepares the Init UI response message and update required details in the response message.
        /// </summary>
        /// <param name="request">
        /// Request message which initiates the Init UI message.
        /// </param>
        private BaseModel ConstructInitUIMessage(BaseModel request)
        {
            // Message is replaced with a new dictionary so the reply starts empty and carries none
            // of the request's fields.
            BaseModel response = GetDefaultResponse(request);
            response.MessageHeader.Message = new Dictionary<string, object>();
            // Blocks until all sections are filled, because the reply must be complete before
            // Invoke sends it.
            UpdateResponseAsync(response).ConfigureAwait(false).GetAwaiter().GetResult();

            return response;
        }

        /// <summary>
        /// Updates the response with required details to load user dashboard.
        /// </summary>
        /// <param name="response">
        /// Response message that should be updated with required details.
        /// </param>
        private async Task UpdateResponseAsync(BaseModel response)
        {
            // Run in parallel to improve performance.
            await Task.WhenAll(
              AddRegistrationDetailsAsync(response),
              AddDeviceDetailsAsync(response),
              AddWarrantyDetailsAsync(response)
            );

            // Add Endpoint related details.
            AddEndPointDetails(response);
        }

        /// <summary>
        /// Each endpoint value is stored encrypted in the configuration and decrypted with the
        /// access provider key; a missing configuration key throws KeyNotFoundException and the
        /// whole init reply becomes an error ack.
        /// </summary>
        private void AddEndPointDetails(BaseModel response)
        {
            Logger.Debug("Adding end point details to response");
            var endPointDetails = new Dictionary<string, string>()
              {
                { "MyAccountServer", EncryptionDecryption.DecryptString(UIServiceContainer.EndPointConfiguration["MyAccountUrl"],GetAccessProviderKey())},
                { "MyAccountConnectionId", EncryptionDecryption.DecryptString(UIServiceContainer.EndPointConfiguration["MyAccountClientId"],GetAccessProviderKey())},
                { "MyAccountRedirectUrl", EncryptionDecryption.DecryptString(UIServiceContainer.EndPointConfiguration["MyAccountRedirectUrl"],GetAccessProviderKey())},
                { "ESupportUrl", EncryptionDecryption.DecryptString(UIServiceContainer.EndPointConfiguration["ESupportUrl"],GetAccessProviderKey())},
              };
            response.MessageHeader.Message.Add("EndPoint", endPointDetails);
        }

        /// <summary>
        /// The three detail methods run concurrently and all add to one Dictionary, which is not
        /// thread-safe, so each adds under a lock on it; key sets must stay distinct, because a
        /// duplicate key makes Add throw.
        /// </summary>
        private async Task AddRegistrationDetailsAsync(BaseModel response)
        {
            Logger.Debug("Getting Registration detials from Central Data Store");
            var registrationDetails = await CentralDataStorePlugin.GetRegistrationDetailsAsync();
            // An anonymous registration counts as unregistered even when it has an id, so no
            // contact names are sent for it.
            bool isRegistered = !string.IsNullOrEmpty(registrationDetails?.RegistrationId)
              && !registrationDetails.IsAnonymousRegistration;

            lock (response.MessageHeader.Message)
                response.MessageHeader.Message.Add("IsRegistered", isRegistered.ToString());
            if (isRegistered)
            {
                List<CustomerContact> customerContactDetails = await CentralDataStorePlugin.GetContactDetailsAsync();
                // Names come only from the first contact and only when it has a first name;
                // LastName may still be null.
                lock (response.MessageHeader.Message)
                if (customerContactDetails != null && customerContactDetails.Count > 0 && customerContactDetails[0] != null && !string.IsNullOrEmpty(customerContactDetails[0].FirstName))
                {
                    response.MessageHeader.Message.Add("Firstname", customerContactDetails[0].FirstName);
                    response.MessageHeader.Message.Add("Lastname", customerContactDetails[0].LastName);
                }
            }
        }

        /// <summary>
        /// The longest expiry is computed even when warrantyDetail is null, but it is sent only
        /// when warrantyDetail exists. The date uses the invariant culture so that, for example, 5
        /// March 2026 is always "03/05/2026".
        /// </summary>
        private async Task AddWarrantyDetailsAsync(BaseModel response)
        {
            Logger.Debug("Call warranty from WarrantyPlugin");
            var warrantyDetail = await CentralDataStorePlugin.GetWarrantyAsync();
            var warrantyDetails = await CentralDataStorePlugin.GetWarrantyListAsync();
            var expireDate = await WarrantyPlugin.GetLongestWarrantyExpiryDateAsync(warrantyDetail, warrantyDetails);
            lock (response.MessageHeader.Message)
            if (warrantyDetail != null)
            {
                response.MessageHeader.Message.Add("ExpireDate", expireDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                response.MessageHeader.Message.Add("Entitlement", warrantyDetail.Status.ToString());
                response.MessageHeader.Message.Add("WarrantyDisplayName", warrantyDetail.DisplayName.ToString());
            }
        }

        private async Task AddDeviceDetailsAsync(BaseModel response)
        {
            Logger.Debug($"Getting device detials from Central Data Store");
            var deviceDetails = await CentralDataStorePlugin.GetDeviceDetailsAsync();
            // Blocks inside an async method, holding this task's thread while the other detail
            // tasks run; a null install record gives a null Version.
            string version = CentralDataStorePlugin.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.Version;

            lock (response.MessageHeader.Message)
            if (deviceDetails != null)
            {
                response.MessageHeader.Message.Add("ServiceTag", deviceDetails.ServiceTag);
                response.MessageHeader.Message.Add("OS", deviceDetails.OperatingSystem);
                response.MessageHeader.Message.Add("ModelNumber", deviceDetails.Model);
                response.MessageHeader.Message.Add("ServiceCode", deviceDetails.ExpressServiceCode);
                response.MessageHeader.Message.Add("DeviceType", deviceDetails.SystemType);
                response.MessageHeader.Message.Add("Platform", deviceDetails.Platform);
                response.MessageHeader.Message.Add("Memory", deviceDetails.SystemRam);
                response.MessageHeader.Message.Add("SystemId", deviceDetails.SystemId);
                response.MessageHeader.Message.Add("Processor", deviceDetails.Processor);
                response.MessageHeader.Message.Add("Version", version);
                response.MessageHeader.Message.Add("ServicePack", deviceDetails.ServicePack);
                response.MessageHeader.Message.Add("OSType", $"{deviceDetails.EditionID} {deviceDetails.OSArchitecture}");
                response.MessageHeader.Message.Add("LOB", HandlerUtilities.GetLOBDetails(deviceDetails.Model).ToString());
            }
        }

        /// <summary>
        /// The same key decrypts every endpoint value in AddEndPointDetails.
        /// </summary>
        private static string GetAccessProviderKey()
        {
            return KeyCodeConverters.TorritixServerAccessProvider.AccessProviderKey;
        }
    }
}
