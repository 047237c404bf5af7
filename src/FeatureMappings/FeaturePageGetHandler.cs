using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings
{
    /// <summary>
    /// Class that handles the messages related to feature mapping.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class FeaturePageGetHandler : BaseHandler
    {
        #region Private members.
        /// <summary>
        /// Member variable contains the feature mapping helper implementation.
        /// </summary>
        private readonly IFeatureMappingHelper _featureMappingHelper;
        /// <summary>
        /// Member variable containing logger object.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(FeaturePageGetHandler));

        /// <summary>
        /// Constant lists features names for temporary admin security
        /// </summary>
        private readonly string EnableTemporaryAdminSession = EFeatureName.EnableTemporaryAdminSession.ToString();

        /// <summary>
        /// ConstString
        /// </summary>
        private const string TorritixConnect = "TorritixConnect";
        /// <summary>
        /// Key of the feature mapping information in the message.
        /// </summary>
        private const string FeatureMappingInfo = "FeatureMappingInfo";

        /// <summary>
        /// Member that contains the UI core processor.
        /// </summary>
        private readonly IUICoreProcessor _uiCoreProcessor;

        /// <summary>
        /// Member that contains service windows
        /// </summary>
        private readonly IServiceWindowLauncher ServiceWindowLauncher;
        /// <summary>
        /// Member that contains feature access control resolver class.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="featureMappingHelper"></param>
        public FeaturePageGetHandler(IMessageRouterManager messageRouterManager, IFeatureMappingHelper featureMappingHelper
            , IUICoreProcessor uiCoreProcessor, IServiceWindowLauncher serviceWindowLauncher, IPluginResolver pluginResolver)
             : base(messageRouterManager)
        {
            _featureMappingHelper = featureMappingHelper;
            _uiCoreProcessor = uiCoreProcessor;
            ServiceWindowLauncher = serviceWindowLauncher;
            PluginResolver = pluginResolver;
        }
        #endregion

        #region Override Method(s)
        /// <summary>
        /// Invokes the current handler with the given message.
        /// </summary>
        /// <param name="message">Message that has to be processed.</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                // Requests without AckRequired get no response at all.
                if (!message.MetaData.AckRequired)
                {
                    // No acknoledgement, message is just a notification from UI.
                    return;
                }
                var response = GetDefaultResponse(message);
                response.MessageHeader.Message = new Dictionary<string, object>();
                // The "Page" key must be present or the indexer throws and an error ack is sent;
                // names that do not parse as FeaturePage are skipped silently.
                var featurePageList = GetFeaturePageListFromString(message.MessageHeader.Message["Page"].ToString());
                _featureMappingHelper.UpdateFeatureMappingInfo(response, featurePageList);
                // Runs after the generic mapping because it rewrites the GetSupport section that
                // the helper just produced.
                HandleGetSupportFeaturesForTemporaryAdmin(featurePageList, message, ref response);
                this.MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured while running Message: {message.MessageHeader.MessageID} and Command: {message.MessageHeader.Command}. Details: {ex.Message}");
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        /// <summary>
        /// Returns list of feature page names from comma separated string.
        /// </summary>
        /// <param name="commaSeparatedString">Comma separated string containing feature page names.</param>
        private static List<FeaturePage> GetFeaturePageListFromString(string commaSeparatedString)
        {
            List<FeaturePage> featurePages = new List<FeaturePage>();
            if (string.IsNullOrEmpty(commaSeparatedString))
            {
                return featurePages;
            }
            string[] splitedArray = commaSeparatedString.Split(',');
            if (splitedArray.Length == 0)
            {
                return featurePages;
            }
            foreach (var item in splitedArray)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "3"
                // maps to whatever page has that value.
                if (Enum.TryParse(item, out FeaturePage page))
                {
                    featurePages.Add(page);
                }
            }
            return featurePages;
        }
        /// <summary>
        /// Determines the list of supported feature for a standard user in Temporary Admin Session
        /// </summary>
        /// <param name="pageList"></param>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void HandleGetSupportFeaturesForTemporaryAdmin(List<FeaturePage> pageList, BaseModel request, ref BaseModel response)
        {
            Logger.Info($">> {nameof(HandleGetSupportFeaturesForTemporaryAdmin)}");

            // Handle for only Get support page
            if (pageList?.Count == 0)
            {
                return;
            }
            // Only the first requested page is checked, so "GetSupport" must come first in the
            // list for the temporary admin rules to apply.
            if (!(pageList?.FirstOrDefault().Equals(FeaturePage.GetSupport) ?? false))
            {
                return;
            }
            // The cast relies on UpdateFeatureMappingInfo having stored this key; if the helper
            // logged an error instead, the indexer throws and the caller sends an error ack.
            var featureMappingInfo = (FeatureMappingInfo)response?.MessageHeader?.Message[FeatureMappingInfo];
            if (featureMappingInfo == null)
            {
                return;
            }
            // Temp. Admin session. --Supported--
            var isTorritixConectSupported = _uiCoreProcessor.IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName.SupportChatAndCallBack, ELaunchContext.BrowserPlugin, request
                , TempAdminAccessPasscodePage.GetSupport);
            // Check Torritix Connect support in Get support page.
            if (featureMappingInfo.GetSupport?.ContainsKey(TorritixConnect) ?? false)
            {
                featureMappingInfo.GetSupport.Remove(TorritixConnect);
            }
            // Assumes the GetSupport section exists, which holds when the GetSupport page was
            // mapped by the helper.
            featureMappingInfo.GetSupport.Add(TorritixConnect, isTorritixConectSupported);

            // Remove the existing feature mapping information.
            if (response?.MessageHeader?.Message?.ContainsKey(FeatureMappingInfo) ?? false)
            {
                // The entry is removed and re-added at the end so the response carries the edited
                // object under the same key.
                response?.MessageHeader?.Message?.Remove(FeatureMappingInfo);
            }

            // Check Enable temporary session admin  in Get support page.
            var passcode = request.MessageHeader.Message.TryGetValue("PassCode", out object paresscode) ? paresscode : null;
            // A missing passcode is passed as null and treated as empty.
            var enableTempAdminSession = IsEnabledTempAdmin(passcode);
            if (featureMappingInfo.GetSupport?.ContainsKey(EnableTemporaryAdminSession) ?? false)
            {
                featureMappingInfo.GetSupport.Remove(EnableTemporaryAdminSession);
            }
            featureMappingInfo.GetSupport.Add(EnableTemporaryAdminSession, enableTempAdminSession);

            // Adding updated values.
            response?.MessageHeader?.Message?.Add(FeatureMappingInfo, featureMappingInfo);
        }

        /// <summary>
        /// Returns true only when policy allows the feature, the current user is not an admin, and
        /// the passcode is either empty or not valid; an admin user or a valid passcode gives
        /// false.
        /// </summary>
        private bool IsEnabledTempAdmin(object passcode)
        {
            // Check if the feature is disabled in the policy settings.
            if (!(PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(EFeatureName.EnableTemporaryAdminSession).GetAsyncResult(false))
                return false;

            // Check if user has Admin privileges.
            if (ServiceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
            {
                return false;
            }

            // Check if passcode empty
            if (string.IsNullOrWhiteSpace(passcode?.ToString()))
            {
                // With no passcode entered the option is offered so the user can start a session.
                return true;
            }
            return !UiPluginHelper.IsValidPassCode(PluginResolver, passcode);
        }
        #endregion
    }
}
