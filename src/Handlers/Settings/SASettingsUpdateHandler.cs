/*
 * Applies one page of settings sent by the client: Invoke calls UpdateSettings, which picks an
 * update routine by the request's Page value, and only after that succeeds does it send the
 * acknowledgement, if one was asked for. Any exception thrown along the way, including the
 * ArgumentException from proxy validation, becomes a failure response with error number 1031 and
 * the exception message. When the privacy value changes, the esupport service is started or
 * stopped on a background task, the registry is written and the plugins are notified. OS recovery
 * settings are then recalculated from the stored values. The routines reach the data store,
 * notification manager, esupport and OS recovery plugins through the plugin resolver on each call.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;
using ExtensionUtility = Torritix.DordeTor.Client.Utilities.ExtensionUtility;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Settings
{
    /// <summary>
    /// The Update DordeTor Settings Handler Class.
    /// </summary>
    /// <remarks>
    /// This Handler Class helps to update the DordeTor Settings like: Notification, Schedule Scan and Privacy Settings.
    /// </remarks>
    [SupportedOSPlatform("windows")]
    public class SASettingsUpdateHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        private readonly IUICoreProcessor UICoreProcessor;
        private readonly IUIDataAccess DataAccess;
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        private readonly IRegistryUtility _registryUtility;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SASettingsUpdateHandler));

        /// <summary>
        /// Constructor for the SASettingsUpdateHandler Class.
        /// </summary>
        /// <param name="pluginResolver">The PluginResolver object.</param>
        /// <param name="uiCoreProcessor">The IUICoreProcessor object.</param>
        /// <param name="messageRouterManager">The IMessageRouterManager object, for sending the reponse back.</param>
        public SASettingsUpdateHandler(IPluginResolver pluginResolver, IUICoreProcessor uiCoreProcessor,IMessageRouterManager messageRouterManager, IUIDataAccess dataAccess, IOsRecoveryProcessor osRecoveryProcessor, IRegistryUtility registryUtility) : base(messageRouterManager)
        {
            UICoreProcessor = uiCoreProcessor;
            PluginResolver = pluginResolver;
            DataAccess = dataAccess;
            OsRecoveryProcessor = osRecoveryProcessor;
            _registryUtility = registryUtility;
        }
        /// <summary>
        /// Invokes the SASettingsUpdateHandler process when an update set DordeTor Settings request is sent from the client.
        /// </summary>
        /// <param name="message">The base model message object from the Client.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Settings are applied before the acknowledgement, so a client only receives an
                // ack for a request that went through; a failure gets the 1031 response instead
                // and no ack.
                UpdateSettings(message);
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info($"Ack message send for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command} to client: {message.MetaData.Source}");
                }
            }
            catch (Exception exception)
            {
                // The failure response starts from the default response for the request, with
                // status false and the exception message as the error description.
                BaseModel updateUserSettingResponse = GetDefaultResponse(message);
                ErrorDetails errorDetails = new()
                {
                    ErrorNumber = "1031",
                    Description = exception.Message
                };
                updateUserSettingResponse.MessageHeader.Status = false;
                updateUserSettingResponse.MessageHeader.ErrorDetails = errorDetails;
                MessageRouter.SendMessageToExternalClient(updateUserSettingResponse);
                Logger.Error("Exception occurred in while processing SASettings update command request. Details:" + exception.Message);
            }

        }

        /// <summary>
        /// Update DordeTor Settings based on request message.
        /// </summary>
        /// <param name="request">The base Model request.</param>
        private void UpdateSettings(BaseModel request)
        {
            Logger.Info("Forming message for MessageID: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command);
            // The Page key must be present, since the indexer throws for a missing key and Invoke
            // turns that into the 1031 response. An unknown page is only logged, so Invoke still
            // acknowledges it.
            switch (request.MessageHeader.Message["Page"].ToString())
            {
                case "ScheduledScanSettings":

                    UICoreProcessor.UpdateScheduleScanSettings(request);
                    break;

                case "NotificationSettings":

                    UpdateNotificationSettings(request);
                    break;

                case "PrivacySettings":

                    // Privacy is saved first so that UpdateOsRecoveryOnPrivacyChange reads the new
                    // value from the data store when it recalculates OS recovery.
                    UpdatePrivacyAndBitlockerSettings(request);
                    UpdateOsRecoveryOnPrivacyChange();
                    break;

                case "OsRecoverySettings":

                    UpdateOsRecovery(request);
                    break;

                case "ProxyConnectionSettings":

                    UpdateProxyConnectionSettings(request);
                    break;

                default:

                    Logger.Error("No Setting available for " +request.MessageHeader.Message["Page"]?.ToString());
                    break;
            }
        }
        /// <summary>
        /// Rejects a proxy by throwing ArgumentException. The address must be non-empty and the
        /// port must be between 1 and 65535. The address must be at most 100 characters, with no
        /// leading or trailing white space. User name and secret code must be given together or
        /// both left out.
        /// </summary>
        private static void ValidateFields(Proxy proxyConnDetails)
        {
            if (String.IsNullOrEmpty(proxyConnDetails.ProxyAddress) || (proxyConnDetails.ProxyPort <= 0 || proxyConnDetails.ProxyPort > 65535))
            {
                Logger.Error("Proxy address or Proxy port value does not match the criteria.");
                throw new ArgumentException("Proxy address or Proxy port value does not match the criteria.");
            }

            // This check relies on the one above having ruled out an empty address, since it reads
            // the first and last characters; for example, "proxy.local " fails on its trailing
            // space.
            if (proxyConnDetails.ProxyAddress.ToString().Length > 100 || Char.IsWhiteSpace(proxyConnDetails.ProxyAddress, 0) || Char.IsWhiteSpace(proxyConnDetails.ProxyAddress, proxyConnDetails.ProxyAddress.ToString().Length - 1) )
            {
                Logger.Error("Proxy address has either leading or trailing white space.");
                throw new ArgumentException("Proxy address is invalid.");
            }

            // If one is null and the other isn't (either one provided without other), return an error.
            if (String.IsNullOrEmpty(proxyConnDetails.ProxyUserName) ^ String.IsNullOrEmpty(proxyConnDetails.ProxySecretCode))
            {
                // For example, user name "svc" with an empty secret code makes exactly one side
                // empty, so the exclusive or is true and the proxy is rejected.
                Logger.Error("Proxy user name and proxy secret code both must be non null.");
                throw new ArgumentException("Proxy user name and proxy secret code both must be non null.");
            }
        }

        /// <summary>
        /// Does nothing unless the request carries the WinHTTPProxySettings key. The proxy is
        /// validated before anything is saved, and it is saved and announced only when it differs
        /// from the stored one.
        /// </summary>
        private void UpdateProxyConnectionSettings(BaseModel request)
        {
            Logger.Info("Inside UpdateProxyConnectionSettings");
            if (request.MessageHeader.Message.ContainsKey(EDordeTorSettings.WinHTTPProxySettings.ToString()))
            {
                ICentralDataStore dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // The value is serialized and then deserialized again to turn whatever object the
                // message holds into a Proxy, using the shared converter options for the typed
                // read.
                var proxyConnDetails = JsonSerializer.Deserialize<Proxy>(JsonSerializer.Serialize(request.MessageHeader.Message[EDordeTorSettings.WinHTTPProxySettings.ToString()], (JsonSerializerOptions)null), JsonSerializerOptionsUtility.JsonSerializeOverLoadedConverterOptions());

                Logger.Info("Validating the fields");
                ValidateFields(proxyConnDetails);

                // Stored and requested proxies are compared by their ToString text, so an
                // unchanged proxy causes no save and no change event.
                if (!dataStore.GetProxyAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToString().Equals(proxyConnDetails.ToString()))
                {
                    Logger.Info("Updating ProxyConnectionSettings sent in request.");
                    dataStore.SaveProxyAsync(proxyConnDetails).ConfigureAwait(false).GetAwaiter().GetResult();
                    // Raising proxy changed event to reset the proxy in all the plugins
                    (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IUIPlugin)) as IUIPlugin).RaiseProxySettingsChangedEventAsync(proxyConnDetails);
                }
            }
        }

        private void UpdatePrivacyAndBitlockerSettings(BaseModel request)
        {
            // The same round trip as for the proxy turns the PrivacyAndBitlockerSettings value
            // into a key/value dictionary; a missing key throws before anything is saved.
            var deserializedRequestMessage = JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(request.MessageHeader.Message[EDordeTorSettings.PrivacyAndBitlockerSettings.ToString()], (JsonSerializerOptions)null), (JsonSerializerOptions)null);
            // Update only if request is created in proper format
            if (deserializedRequestMessage.Count > 0)
            {
                ICentralDataStore dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

                foreach (var item in deserializedRequestMessage)
                {
                    switch (item.Key)
                    {
                        case "Privacy":
                            {
                                // The comparison ignores case, so stored "True" and requested
                                // "true" count as unchanged, and an empty requested value is also
                                // skipped. On a change, the steps below switch the service in the
                                // background, then write the registry, save the setting and raise
                                // the change event with the parsed boolean.
                                if (!dataStore.GetAppSettingsValueAsync(EAppSetting.Privacy).ConfigureAwait(false).GetAwaiter().GetResult().ToLowerInvariant().Equals(item.Value.ToString().ToLowerInvariant()) && !string.IsNullOrEmpty(item.Value.ToString()))
                                {
                                    // Privacy Updated
                                    _= Task.Run(() => { InitializeEsupportService(item); });                                   
                                    // The background task runs independently, so an exception from
                                    // starting or stopping the service does not reach Invoke's
                                    // catch.
                                    _registryUtility.SetPropertyValue(ERegistryKey.PrivacyLocalPath.ToString(), item.Value.ToString(),null);
                                    dataStore.SaveAppSettingValueAsync(EAppSetting.Privacy, item.Value.ToString(), false).ConfigureAwait(false).GetAwaiter().GetResult();
                                    (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IUIPlugin)) as IUIPlugin).RaisePrivacySettingsChangedEventAsync(Convert.ToBoolean(item.Value.ToString()));
                                }
                                break;
                            }
                        case "BitLockerEncryptionEnabled":
                            {
                                // BitLocker is saved whenever a non-empty value arrives, without
                                // comparing it to the stored value; keys other than Privacy and
                                // BitLockerEncryptionEnabled are ignored.
                                if (!string.IsNullOrEmpty(item.Value.ToString()))
                                    dataStore.SaveAppSettingValueAsync(EAppSetting.BitLockerEncryptionEnabled, item.Value.ToString(), false).ConfigureAwait(false).GetAwaiter().GetResult();
                                break;
                            }
                    }
                }
            }
        }

        private void InitializeEsupportService(KeyValuePair<string, object> item)
        {
            // Convert.ToBoolean accepts only "true" or "false", ignoring case; other text throws
            // FormatException, which on this background task is not reported to the client.
            var status = Convert.ToBoolean(item.Value.ToString());
            IEsupport esupport = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IEsupport)) as IEsupport;
            if (status)
                esupport.StartEsupportServiceAsync();
            else
                esupport.StopEsupportServiceAsync();
        }

        private void UpdateNotificationSettings(BaseModel request)
        {
            // The NotificationSettings value is turned into a dictionary by the same serialize and
            // deserialize round trip; an empty dictionary saves nothing.
            var deserializedMessage = JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(request.MessageHeader.Message[EDordeTorSettings.NotificationSettings.ToString()], (JsonSerializerOptions)null), (JsonSerializerOptions)null);
            INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            if (deserializedMessage.Count > 0)
            {
                foreach (var setting in deserializedMessage)
                {
                    // NotificationEnable and NotificationCooldownTime are saved even when empty.
                    // Any other key is saved only when non-empty, and its name must match an
                    // EAppSetting member or Enum.Parse throws ArgumentException, giving the 1031
                    // response.
                    if (setting.Key == EAppSetting.NotificationEnable.ToString())
                        notificationManager.SaveAppSettingValueAsync(EAppSetting.NotificationEnable, deserializedMessage[EAppSetting.NotificationEnable.ToString()].ToString(), false).ConfigureAwait(false).GetAwaiter().GetResult(); //To maintain order of saving setting        
                    else if (setting.Key == EAppSetting.NotificationCooldownTime.ToString())
                        notificationManager.SaveAppSettingValueAsync(EAppSetting.NotificationCooldownTime, deserializedMessage[EAppSetting.NotificationCooldownTime.ToString()].ToString(), false).ConfigureAwait(false).GetAwaiter().GetResult();
                    // Update only if request is created in proper format
                    else if (!string.IsNullOrEmpty(setting.Value.ToString()))
                        notificationManager.SaveAppSettingValueAsync((EAppSetting)Enum.Parse(typeof(EAppSetting), setting.Key), setting.Value.ToString(), false).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Recalculates OS recovery after a privacy change from stored values: the privacy setting
        /// just saved, plus the stored instant restore flag and space, or null and 0 when no OS
        /// recovery details are stored.
        /// </summary>
        private void UpdateOsRecoveryOnPrivacyChange()
        {
            bool? SystemRepairOption = null;
            int UserOptedSpace = 0;

            ICentralDataStore dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            bool privacy = dataStore.GetAppSettingsValueAsync(EAppSetting.Privacy).ConfigureAwait(false).GetAwaiter().GetResult().GetBoolValueFromString(false);

            OsRecoveryDetails osRecoveryDetails = DataAccess.GetOsRecoverySettings();

            if (osRecoveryDetails!=null)
            {
                SystemRepairOption = osRecoveryDetails.IsInstantRestoreEnabled;
                UserOptedSpace = osRecoveryDetails.UserOptedSpace;
            }

            IOsRecovery osRecovery = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.DordeTor) as IOsRecovery;
            
            // The external OS recovery plugin may not be available, in which case nothing is saved
            // or re-initialized.
            if (osRecovery != null)
            {
                osRecovery.SaveOsRecoverySettingsAsync(privacy, SystemRepairOption, UserOptedSpace);
                // A non-null repair option means stored details existed; they are then cleared by
                // saving null, and OS recovery is initialized again with the settings update
                // notification.
                if (SystemRepairOption != null)
                {
                    DataAccess.SaveOsRecoverySettings(null);
                    OsRecoveryProcessor.InitializeOsRecovery(EApiMessageId.SettingsUpdateNotification);
                }
            }
        }

        /// <summary>
        /// Applies OS recovery choices from the request's OsRecovery value, which must hold JSON
        /// text because its ToString is what gets deserialized. Privacy is always passed on. The
        /// repair option and space are passed only when they differ from the stored details;
        /// otherwise null and 0 are sent and no re-initialization follows.
        /// </summary>
        private void UpdateOsRecovery(BaseModel request)
        {
            if (request.MessageHeader.Message.ContainsKey(EDordeTorSettings.OsRecovery.ToString()))
            {
                bool? SystemRepairOption = null;
                int UserOptedSpace = 0;

                ICentralDataStore dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                bool? privacy = dataStore.GetAppSettingsValueAsync(EAppSetting.Privacy).ConfigureAwait(false).GetAwaiter().GetResult().GetBoolValueFromString(false);

                if (request.MessageHeader.Message.ContainsKey(EDordeTorSettings.OsRecovery.ToString()))
                {
                    bool triggerBMR=false;
                    var deserializedMessage = JsonSerializer.Deserialize<OsRecoveryUserSelectedSettings>(request.MessageHeader.Message[EDordeTorSettings.OsRecovery.ToString()].ToString());

                    OsRecoveryDetails osRecoveryDetails = DataAccess.GetOsRecoverySettings();

                    // Any difference triggers an update: no stored details, a changed instant
                    // restore flag, or a space whose stored text differs from the requested value.
                    // For example, a stored 500 matches a requested "500" but not "600".
                    if (osRecoveryDetails == null || osRecoveryDetails.IsInstantRestoreEnabled != deserializedMessage.SystemRepairOption || !osRecoveryDetails.UserOptedSpace.ToString().Equals(deserializedMessage.UserOptedSpace))
                    {
                        triggerBMR = true;
                    }

                    if (triggerBMR)
                    {
                        SystemRepairOption = deserializedMessage.SystemRepairOption;
                        // The requested space is read as bytes and converted to megabytes before
                        // it is passed on; a byte count above Int32.MaxValue makes Convert.ToInt32
                        // throw OverflowException, which becomes the 1031 response.
                        UserOptedSpace = Convert.ToInt32(Convert.ToInt32(deserializedMessage.UserOptedSpace).BytesToSize((ExtensionUtility.SizeUnits.Byte), (ExtensionUtility.SizeUnits.MB)));
                    }
                }

                IOsRecovery osRecovery = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.DordeTor) as IOsRecovery;
                osRecovery.SaveOsRecoverySettingsAsync(privacy, SystemRepairOption, UserOptedSpace);
                // As after a privacy change, stored details are cleared and OS recovery is
                // re-initialized only when an update was triggered.
                if (SystemRepairOption != null)
                {
                    DataAccess.SaveOsRecoverySettings(null);
                    OsRecoveryProcessor.InitializeOsRecovery(EApiMessageId.SettingsUpdateNotification);
                }
            }
        }
    }
}
