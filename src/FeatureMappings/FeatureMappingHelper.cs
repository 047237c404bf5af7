/*
 * Builds the per-page feature availability map that the UI receives in a message header.
 * GetFeatureListForPages walks the requested FeaturePage values in order. For each page it asks
 * the policy manager, resolved through the plugin resolver, for the states of the features that
 * page needs, and fills the matching dictionary on one FeatureMappingInfo.
 * UpdateFeatureMappingInfo then stores that object under the "FeatureMappingInfo" key of the
 * message header, replacing any earlier entry. Policy calls are awaited synchronously, so the
 * caller's thread blocks until every requested page has been evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings
{
    /// <summary>
    /// Class that contains methods related to feature mapping information for the UI.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class FeatureMappingHelper : IFeatureMappingHelper
    {
        #region Private Members
        /// <summary>
        /// Member variable containing logger object.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(FeatureMappingHelper));
        /// <summary>
        /// Member variable containing feature mapping information string.
        /// </summary>
        private const string FeatureMappingInfoString = "FeatureMappingInfo";
        /// <summary>
        /// Member variable containing os recovery service processor.
        /// </summary>
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        /// <summary>
        /// Member that contains feature access control resolver class.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="osRecoveryProcessor"></param>
        /// <param name="pluginResolver"></param>
        public FeatureMappingHelper(IOsRecoveryProcessor osRecoveryProcessor, IPluginResolver pluginResolver)
        {
            // The OS recovery processor supplies the OsRecoveryTool value for the TroubleShooting
            // and Settings pages instead of policy.
            OsRecoveryProcessor = osRecoveryProcessor;
            // The resolver is asked for the policy manager on every GetFeatureListForPages call
            // rather than once here.
            PluginResolver = pluginResolver;
        }
        #endregion

        #region IFeatureMappingHelper methods
        /// <summary>
        /// Method that returns the feature mapping information for the given feature pages.
        /// </summary>
        /// <param name="featurePageList">Feature pages defined in the UI</param>
        public FeatureMappingInfo GetFeatureMappingInfo(List<FeaturePage> featurePageList)
        {
            // featurePageList must not be null, since it is enumerated directly; an empty list
            // returns a FeatureMappingInfo on which no page dictionary has been set.
            return GetFeatureListForPages(featurePageList);
        }

        /// <summary>
        /// Updates the given message with feature mapping information.
        /// </summary>
        /// <param name="message">The message for which the feature mapping information has to be updated.</param>
        public void UpdateFeatureMappingInfo(BaseModel message, List<FeaturePage> featurePageList)
        {
            try
            {
                // The header and its dictionary are created when absent so the Add below always
                // has a target.
                message.MessageHeader ??= new MessageHeader();
                message.MessageHeader.Message ??= new Dictionary<string, object>();
                // Dictionary.Add throws on a duplicate key, so the old entry is removed first and
                // repeated calls replace it; Remove on a missing key just returns false.
                message.MessageHeader.Message.Remove(FeatureMappingInfoString);
                // The mapping is computed after the Remove, so if computing it throws, the message
                // ends up with no FeatureMappingInfo entry at all.
                message.MessageHeader.Message.Add(FeatureMappingInfoString, GetFeatureMappingInfo(featurePageList));
            }
            catch (Exception ex)
            {
                // Exceptions from policy lookup or mapping are logged and swallowed, so callers
                // get no signal and the message is left without the key.
                Logger.Error($"Exception occured while updating feature mapping information for the message. Details: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates the given message with feature mapping information.
        /// </summary>
        /// <param name="message">The message for which the feature mapping information has to be updated.</param>
        public void UpdateFeatureMappingInfo(BaseModel message, FeaturePage featurePage)
        {
            // Wraps the single page in a one-element list so both overloads share the same path.
            UpdateFeatureMappingInfo(message, new List<FeaturePage> { featurePage });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method that returns list of feature list for the given page list.
        /// </summary>
        /// <param name="featurePageList">List of feature pages for which the feature mapping has to be done.</param>
        private FeatureMappingInfo GetFeatureListForPages(List<FeaturePage> featurePageList)
        {
            // Only the dictionaries for requested pages are assigned; the rest stay as the
            // FeatureMappingInfo constructor leaves them.
            FeatureMappingInfo featureMapping = new FeatureMappingInfo();
            // One policy manager serves every page in this call; if the resolved plugin is not an
            // IPolicyManager, the cast yields null and the first page lookup throws.
            var policyManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            // Pages are handled in list order, and a repeated page rebuilds and replaces its
            // dictionary.
            foreach (var featurePage in featurePageList)
            {
                switch (featurePage)
                {
                    case FeaturePage.Init:
                        featureMapping.TabSettings = new Dictionary<string, object>();
                        // Both tab features are queried in one request, and their states are then
                        // picked out by name.
                        var initRequiredFeatures = new List<EFeatureName> { EFeatureName.OneClickPCCheckupAndFixIssues, EFeatureName.ComponentFailureAlert };
                        var results = policyManager.GetFeatureStateAsync(PrepareRequiredFeaturesList(initRequiredFeatures)).ConfigureAwait(false).GetAwaiter().GetResult();
                        // Tab keys are FeaturePage names, so this key is "TroubleShooting" and
                        // carries the state of OneClickPCCheckupAndFixIssues.
                        featureMapping.TabSettings.Add(Enum.GetName(typeof(FeaturePage), FeaturePage.TroubleShooting), GetFeatureState(results, EFeatureName.OneClickPCCheckupAndFixIssues));
                        // The SreOptimization tab is always reported as enabled, without any
                        // policy lookup.
                        featureMapping.TabSettings.Add(Enum.GetName(typeof(FeaturePage), FeaturePage.SreOptimization), true);
                        featureMapping.TabSettings.Add(Enum.GetName(typeof(FeaturePage), FeaturePage.GetSupport), GetFeatureState(results, EFeatureName.ComponentFailureAlert));
                        break;
                    case FeaturePage.TroubleShooting:
                        List<EFeatureName> troubleShootingFeatures = new List<EFeatureName>() { EFeatureName.OneClickPCCheckupAndFixIssues };
                        var troubleShooting = policyManager.GetFeatureStateAsync(PrepareRequiredFeaturesList(troubleShootingFeatures)).ConfigureAwait(false).GetAwaiter().GetResult();
                        // TabSettings is reassigned here as well, so when Init and TroubleShooting
                        // are both requested, whichever comes later decides TabSettings; after
                        // TroubleShooting it holds only the TroubleShooting entry.
                        featureMapping.TabSettings = new Dictionary<string, object>();
                        //Obtain os recovery status.
                        featureMapping.TroubleShooting = new Dictionary<string, object>();
                        featureMapping.TabSettings.Add(Enum.GetName(typeof(FeaturePage), FeaturePage.TroubleShooting), GetFeatureState(troubleShooting, EFeatureName.OneClickPCCheckupAndFixIssues));
                        // The key is the EFeatureName text "OsRecoveryTool", and its value comes
                        // from the OS recovery processor.
                        featureMapping.TroubleShooting.Add(EFeatureName.OsRecoveryTool.ToString(), OsRecoveryProcessor.IsOsRecoverySupported());
                        break;
                    case FeaturePage.History:
                        List<EFeatureName> historyFeatures = new List<EFeatureName>() { EFeatureName.HistoryList, EFeatureName.ViewHistoryDetails };
                        var history = policyManager.GetFeatureStateAsync(PrepareRequiredFeaturesList(historyFeatures)).ConfigureAwait(false).GetAwaiter().GetResult();
                        featureMapping.History = new Dictionary<string, object>
                        {
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.HistoryList), GetFeatureState(history, EFeatureName.HistoryList) },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.ViewHistoryDetails), GetFeatureState(history, EFeatureName.ViewHistoryDetails) }
                        };
                        break;
                    case FeaturePage.Settings:
                        List<EFeatureName> settingsFeatures = new List<EFeatureName>()
                        {
                                EFeatureName.SettingNotificationDisplayLocation,
                                EFeatureName.SettingShowSystemNotification,
                                EFeatureName.SettingMinimizeNotification,
                                EFeatureName.SettingDisplayAlert,
                                EFeatureName.SystemOptimizationHistory,
                                EFeatureName.AutomatedSystemClean
                        };
                        // All six settings features are fetched in one call, but the
                        // OsRecoveryTool entry below comes from the OS recovery processor.
                        var settings = policyManager.GetFeatureStateAsync(PrepareRequiredFeaturesList(settingsFeatures)).ConfigureAwait(false).GetAwaiter().GetResult();
                        featureMapping.Settings = new Dictionary<string, object>
                        {
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.SettingNotificationDisplayLocation), GetFeatureState(settings, EFeatureName.SettingNotificationDisplayLocation) },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.SettingShowSystemNotification), GetFeatureState(settings, EFeatureName.SettingShowSystemNotification) },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.SettingMinimizeNotification), GetFeatureState(settings, EFeatureName.SettingMinimizeNotification) },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.SettingDisplayAlert), GetFeatureState(settings, EFeatureName.SettingDisplayAlert) },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.OsRecoveryTool), OsRecoveryProcessor.IsOsRecoverySupported() },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.SettingSystemOptimizationHistory), GetFeatureState(settings, EFeatureName.SystemOptimizationHistory) },
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.SettingAutomatedSystemClean), GetFeatureState(settings, EFeatureName.AutomatedSystemClean) }
                        };
                        break;
                    case FeaturePage.GetSupport:
                        // GetSupport and About use the single-feature overload, which returns the
                        // state directly instead of a list to search.
                        var supportChatAndCallBack = policyManager.GetFeatureStateAsync(EFeatureName.SupportChatAndCallBack).ConfigureAwait(false).GetAwaiter().GetResult();
                        featureMapping.GetSupport = new Dictionary<string, object>
                        {
                            { Enum.GetName(typeof(EFeatureName), EFeatureName.SupportChatAndCallBack), supportChatAndCallBack },
                            { Enum.GetName(typeof(EFeatureName), EFeatureName.EnableTemporaryAdminSession), policyManager.GetFeatureStateAsync(EFeatureName.EnableTemporaryAdminSession).GetAsyncResult(false) }
                        };
                        break;
                    case FeaturePage.About:
                        var aboutCurrentVersion = policyManager.GetFeatureStateAsync(EFeatureName.AboutCurrentVersion).ConfigureAwait(false).GetAwaiter().GetResult();
                        featureMapping.About = new Dictionary<string, object>
                        {
                            {Enum.GetName(typeof(EFeatureName), EFeatureName.AboutCurrentVersion), aboutCurrentVersion }
                        };
                        break;
                    // Pages with no case here, such as SreOptimization, add nothing to the
                    // mapping.
                    default:
                        break;
                }
            }
            return featureMapping;
        }

        /// <summary>
        /// To return feature state
        /// </summary>
        /// <param name="list"></param>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public static bool GetFeatureState(IEnumerable<DordeTorFeatures> list, EFeatureName featureName)
        {
            // Takes the State of the first entry whose FeatureName matches, or false when none
            // does. For example, if the results hold only OneClickPCCheckupAndFixIssues = true,
            // asking for ComponentFailureAlert returns false.
            return list.Where(a => a.FeatureName == featureName).Select(a => a.State).FirstOrDefault();

        }

        /// <summary>
        /// Prepare the list of features need to be checked for restricted access
        /// </summary>
        /// <param name="featureNames"></param>
        /// <returns></returns>
        public static List<DordeTorFeatures> PrepareRequiredFeaturesList(IList<EFeatureName> featureNames)
        {
            // Each requested name is wrapped with the BrowserPlugin launch context in input order;
            // an empty input gives an empty list.
            var requiredFeaturesList = new List<DordeTorFeatures>();
            foreach (var featureName in featureNames)
            {
                requiredFeaturesList.Add(
                    new DordeTorFeatures()
                    {
                        FeatureName = featureName,
                        Context = ELaunchContext.BrowserPlugin
                    });
            }
            return requiredFeaturesList;
        }
        #endregion
    }
}
