/*
 * Builds and sends the reply to an offline init UI request. The handler reads device, warranty and
 * install data from the central data store, checks a registry value for the MyTorritix install,
 * and adds the locale and the online URL. It sends the reply and then marks the init request as
 * received. Unlike the online init handler, every store call here is awaited synchronously, one
 * after another, on the calling thread, so the response dictionary is filled without any locking.
 * An exception anywhere on this path is logged and answered with an error acknowledgement instead
 * of the reply.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.WebServer;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Offline variant of the init reply. It sends a reduced device and warranty summary, whether
    /// MyTorritix is installed, the locale and the online URL, and starts no background checks.
    /// </summary>
    public class OFFLINEINITUIHandler : BaseHandler
    {
        private static readonly ILogger Logger = Client.Logger.LogManager.GetLogger(typeof(OFFLINEINITUIHandler));
        private readonly IPluginResolver PluginResolver;
        private readonly IRegistryUtility _registryUtility;
        /// <summary>
        /// Resolved again on every access. The as cast yields null when the resolver returns
        /// something that is not an ICentralDataStore.
        /// </summary>
        public ICentralDataStore CentralDataStore => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

        public IWarranty WarrantyPlugin => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;
        public OFFLINEINITUIHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IRegistryUtility regUtility) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            _registryUtility = regUtility;
        }

        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Debug($"Processing OFFLINEINITUI message");
                BaseModel response = ConstructOfflineInitUIMessage(message);

                Logger.Info("Sending Offline Init UI resonse.");
                MessageRouter.SendMessageToExternalClient(response);
                // The setting is written only after the reply has been sent, and the call blocks
                // until the save completes. A failing save therefore still reaches the catch below
                // and sends an error acknowledgement after the reply has already gone.
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.HTTPInitRequestReceived, "true", false).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while processing OFFLINEINITUI message. Details:" + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        private BaseModel ConstructOfflineInitUIMessage(BaseModel request)
        {
            BaseModel response = GetDefaultResponse(request);
            response.MessageHeader.Message = new Dictionary<string, object>();

            Logger.Debug($"Getting device details from Central Data Store");

            // A null result leaves out all five device keys rather than sending empty values.
            DeviceDetails deviceDetails = CentralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (deviceDetails != null)
            {
                response.MessageHeader.Message.Add("ServiceTag", deviceDetails.ServiceTag);
                response.MessageHeader.Message.Add("Platform", deviceDetails.Platform);
                response.MessageHeader.Message.Add("OS", deviceDetails.OperatingSystem);
                response.MessageHeader.Message.Add("OSType", $"{deviceDetails.EditionID} {deviceDetails.OSArchitecture}");
                response.MessageHeader.Message.Add("ServicePack", deviceDetails.ServicePack);
            }

            WarrantyDetails warrantyDetail = CentralDataStore.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            var warrantyDetails = CentralDataStore.GetWarrantyListAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The longest expiry date is computed even when warrantyDetail is null, but it is only
            // sent together with the entitlement, as invariant-culture MM/dd/yyyy text.
            var expireDate = WarrantyPlugin.GetLongestWarrantyExpiryDateAsync(warrantyDetail, warrantyDetails).ConfigureAwait(false).GetAwaiter().GetResult();
            if (warrantyDetail != null)
            {
                response.MessageHeader.Message.Add("ExpireDate", expireDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                response.MessageHeader.Message.Add("Entitlement", warrantyDetail.Status.ToString());
            }
            string version = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.Version;
            // Version is always added, with a null value when no install details are found.
            response.MessageHeader.Message.Add("Version", version);
            string myTorritixInstallVersion = _registryUtility.GetPropertyValue("InstallVersion", "SOFTWARE\\Torritix\\MyTorritix\\Components");
            // Added as a bool rather than as text: true when the registry value holds any
            // non-blank string.
            response.MessageHeader.Message.Add("MyTorritixAppInstalled", !string.IsNullOrWhiteSpace(myTorritixInstallVersion));
            response.MessageHeader.Message.Add("Language", CentralDataStore.GetAppSettingsValueAsync(EAppSetting.Locale).ConfigureAwait(false).GetAwaiter().GetResult());
            response.MessageHeader.Message.Add("OnlineUrl", WebServerHelper.GetSANextGenUrl);
            return response;
        }
    }
}
