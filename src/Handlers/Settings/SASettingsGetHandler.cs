/*
 * Answers a UI request for the stored values of one settings page. Invoke reads the "Page" entry
 * and picks a loader for it. Scheduled-scan settings come from the UI core processor, notification
 * settings from the notification manager, and privacy and proxy settings from the central data
 * store. The loader's dictionary is sent back in a fresh message dictionary, keyed by the page
 * name. Any exception leads to an error ack built from the request.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Settings
{
    /// <summary>
    /// This handler to get specific setting informations from DB and send to UI
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SASettingsGetHandler : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SASettingsGetHandler));
        /// <summary>
        /// Resolves the data store and the notification manager on each call rather than caching
        /// them.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        private readonly IUICoreProcessor UICoreProcessor;

        /// <summary>
        /// Initializes new instance of <see cref="SASettingsGetHandler"/> class
        /// </summary>
        /// <param name="pluginResolver"> The plugin resolver object.</param>
        /// <param name="uICoreProcessor"> The UI Core processor object.</param>
        /// <param name="messageRouterManager"> The messageRouter Manager </param>
        public SASettingsGetHandler(IPluginResolver pluginResolver, IUICoreProcessor uICoreProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            UICoreProcessor = uICoreProcessor;
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Handler will be executed based on the message received from UI. It will send the setting page informations from DB to UI.
        /// <param name="message">actual message request.</param>
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Debug("Processing GET SASettings message");
                // Starts empty so that an unknown page still returns an entry, just with no
                // settings in it.
                var pageSettings = new Dictionary<string, object>();
                // The indexer throws KeyNotFoundException when "Page" is absent, and a null value
                // throws on ToString. Both end in the error ack below.
                switch (message.MessageHeader.Message["Page"].ToString())
                {
                    case "ScheduledScanSettings":
                        pageSettings = UICoreProcessor.GetScheduleScanSettings();
                        break;

                    case "NotificationSettings":
                        pageSettings = GetNotificationSettings();
                        break;

                    case "PrivacySettings":
                        pageSettings = GetPrivacySettings();
                        break;

                    case "ProxyConnectionSettings":
                        pageSettings = GetProxyConnectionSettings();
                        break;

                    // An unrecognised page is logged and answered with the empty dictionary rather
                    // than treated as an error.
                    default:
                        Logger.Error($"No Setting available for {message.MessageHeader.Message["Page"]}");
                        break;
                }
                // The message dictionary is replaced so that only the page entry is sent. For
                // example, Page=PrivacySettings yields {"PrivacySettings":
                // {"PrivacyNoticeAccepted": …, "HistoryFeature": …}}.
                var response = GetDefaultResponse(message);
                response.MessageHeader.Message = new Dictionary<string, object>();
                response.MessageHeader.Message.Add(message.MessageHeader.Message["Page"].ToString(), pageSettings);
                MessageRouter.SendMessageToExternalClient(response);
                Logger.Info($"Response sent for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing GET SASettings message. Details:" + ex.Message);
                // The error ack is built from the incoming request, not from a response, since the
                // failure may come before the response exists.
                base.SendAckMessageOnErrorToExternalClient(message);
            }

        }
        /// <summary>
        /// Reads two flags and converts each with Convert.ToBoolean. A null value becomes false,
        /// while a stored string other than "true" or "false" (any case) throws FormatException.
        /// </summary>
        private Dictionary<string, object> GetPrivacySettings()
        {
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            Dictionary<string, object> privacySettings = new Dictionary<string, object>();
            privacySettings.Add(EAppSetting.PrivacyNoticeAccepted.ToString(), Convert.ToBoolean(centralDataStore.GetAppSettingsValueAsync(EAppSetting.PrivacyNoticeAccepted).ConfigureAwait(false).GetAwaiter().GetResult()));
            privacySettings.Add(EAppSetting.HistoryFeature.ToString(), Convert.ToBoolean(centralDataStore.GetAppSettingsValueAsync(EAppSetting.HistoryFeature).ConfigureAwait(false).GetAwaiter().GetResult()));
            return privacySettings;
        }
        /// <summary>
        /// Reads six on/off flags and two hour values through the notification manager. Each value
        /// is converted as it is read, so one unconvertible value fails the whole page.
        /// </summary>
        private Dictionary<string, object> GetNotificationSettings()
        {
            INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            Dictionary<string, object> notificationSettings = new Dictionary<string, object>();
            notificationSettings.Add(EAppSetting.ShowNotificationTaskBar.ToString(), Convert.ToBoolean(notificationManager.GetAppSettingsValueAsync(EAppSetting.ShowNotificationTaskBar).ConfigureAwait(false).GetAwaiter().GetResult()));
            notificationSettings.Add(EAppSetting.NotifyRebootWindowsEnabled.ToString(), Convert.ToBoolean(notificationManager.GetAppSettingsValueAsync(EAppSetting.NotifyRebootWindowsEnabled).ConfigureAwait(false).GetAwaiter().GetResult()));
            // The start and end hours are sent as integers. Convert.ToInt32 turns null into 0 and
            // throws on non-numeric text.
            notificationSettings.Add(EAppSetting.SaStartHour.ToString(), Convert.ToInt32(notificationManager.GetAppSettingsValueAsync(EAppSetting.SaStartHour).ConfigureAwait(false).GetAwaiter().GetResult()));
            notificationSettings.Add(EAppSetting.SaEndHour.ToString(), Convert.ToInt32(notificationManager.GetAppSettingsValueAsync(EAppSetting.SaEndHour).ConfigureAwait(false).GetAwaiter().GetResult()));
            notificationSettings.Add(EAppSetting.NotifyAppUpdatesEnabled.ToString(), Convert.ToBoolean(notificationManager.GetAppSettingsValueAsync(EAppSetting.NotifyAppUpdatesEnabled).ConfigureAwait(false).GetAwaiter().GetResult()));
            notificationSettings.Add(EAppSetting.NotifyCriticalDriverUpdatesEnabled.ToString(), Convert.ToBoolean(notificationManager.GetAppSettingsValueAsync(EAppSetting.NotifyCriticalDriverUpdatesEnabled).ConfigureAwait(false).GetAwaiter().GetResult()));
            notificationSettings.Add(EAppSetting.NotifyCriticalFirmwareUpdatesEnabled.ToString(), Convert.ToBoolean(notificationManager.GetAppSettingsValueAsync(EAppSetting.NotifyCriticalFirmwareUpdatesEnabled).ConfigureAwait(false).GetAwaiter().GetResult()));
            notificationSettings.Add(EAppSetting.NotifyRecommendedUpdatesEnabled.ToString(), Convert.ToBoolean(notificationManager.GetAppSettingsValueAsync(EAppSetting.NotifyRecommendedUpdatesEnabled).ConfigureAwait(false).GetAwaiter().GetResult()));
            return notificationSettings;
        }
        /// <summary>
        /// Copies every public property of the stored Proxy into the dictionary by name through
        /// reflection, so new Proxy properties are sent without changing this code. A null Proxy
        /// makes GetType throw.
        /// </summary>
        private Dictionary<string, object> GetProxyConnectionSettings()
        {
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            Dictionary<string, object> proxySettings = new Dictionary<string, object>();

            Proxy proxySettingsResult = centralDataStore.GetProxyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            PropertyInfo[] properties = proxySettingsResult.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                proxySettings.Add(prop.Name, prop.GetValue(proxySettingsResult, null));
            }
            // ModifiedTime is stripped after the copy. Remove does nothing if no such property
            // exists.
            proxySettings.Remove("ModifiedTime");
            return proxySettings;
        }
    }
}
