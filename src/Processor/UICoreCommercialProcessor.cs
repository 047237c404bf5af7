using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.DriverProcessor;

namespace Torritix.DordeTor.Client.Plugin.UICore.Processor
{
    /// <summary>
    /// Class for UICore Processor.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UICoreCommercialProcessor : UICoreProcessorBase, IUICoreProcessor
    {
        #region Private members
        /// <summary>
        /// Logger scoped to this type so commercial-specific entries can be told apart from those
        /// of the shared base class.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UICoreCommercialProcessor));
        #endregion

        #region Public members
        /// <summary>
        /// Auto-reset: each Set releases a single waiting thread and then returns to non-signalled,
        /// so a second waiter blocks until the next Set.
        /// </summary>
        public EventWaitHandle InitUiExtnAutoReset { get; set; } = new AutoResetEvent(false);
        /// <summary>
        /// Volatile so a write from one thread is seen by readers on other threads without a lock;
        /// it only guarantees visibility, not an atomic check-then-set.
        /// </summary>
        private volatile bool isInitUiExtnSent = false;
        #endregion

        public bool IsInitUiExtnSent
        {
            get
            {
                return isInitUiExtnSent;
            }
            set
            {
                isInitUiExtnSent = value;
            }
        }

        /// <summary>
        /// Constructor to initialize registry utility, central datastore and controller framework objects
        /// </summary>
        public UICoreCommercialProcessor(IPluginResolver pluginResolver, IRegistryUtility registryUtility, IServiceWindowLauncher serviceWindowLauncher)
            : base(registryUtility, serviceWindowLauncher, pluginResolver)
        {

        }

        /// <summary>
        /// Used to get schedule scan details
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetScheduleScanSettings()
        { 
            // Starts empty so callers get an empty dictionary, never null, when no settings are
            // stored or the read throws.
            Dictionary<string, object> ScheduleScanSetting = new Dictionary<string, object>();
            try
            {
               // Blocks on the async store call; ConfigureAwait(false) keeps the continuation off
               // a captured context, which avoids a deadlock when this is called from a UI thread.
               List<ScheduleScan> scanSetting =  CentralDataStorePlugin.GetScheduleScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Only the first stored entry is used; any further entries are ignored.
                if (scanSetting != null && scanSetting.Count !=0)
                {
                    // Keys are the property names via nameof, so renaming a ScheduleScan property
                    // also renames the key the UI receives.
                    ScheduleScanSetting = new Dictionary<string, object>()
                    {
                        {nameof(ScheduleScan.IsAutoScanEnabled),scanSetting[0].IsAutoScanEnabled},
                        {nameof(ScheduleScan.FrequencyType),scanSetting[0].FrequencyType},
                        {nameof(ScheduleScan.FrequencyPeriod),scanSetting[0].FrequencyPeriod},
                        {nameof(ScheduleScan.FrequencyTime),scanSetting[0].FrequencyTime},
                        {nameof(ScheduleScan.ModifiedTime),scanSetting[0].ModifiedTime},
                        {nameof(ScheduleScan.StartTime),scanSetting[0].StartTime},
                        {nameof(ScheduleScan.EndTime),scanSetting[0].EndTime}
                    };
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed; the caller sees an empty dictionary, the same
                // as when nothing is stored.
                Logger.Error("Exception occurred in while getting schedule scan seetings:" + ex.Message);
            }
            return ScheduleScanSetting;
        }

        /// <summary>
        /// Update features based on privilege for commercial.
        /// </summary>
        /// <param name="featuresBasedOnPrivilege">Object of features based on privilege.</param>
        public void UpdateFeaturesBasedOnPrivilegeBasedOnSiteConfig(FeaturesBasedOnPrivilege featuresBasedOnPrivilege)
        {
            // Each flag can only be narrowed: a feature already off by privilege stays off, and
            // one that is on is kept only if the site preference also allows it.
            if (featuresBasedOnPrivilege.CleanFiles)
            {
                featuresBasedOnPrivilege.CleanFiles = GetPreferenceValue(EPreference.JunkFilesScannerEnabled);
            }
            if (featuresBasedOnPrivilege.OptimizeNetwork)
            {
                featuresBasedOnPrivilege.OptimizeNetwork = GetPreferenceValue(EPreference.InternetConnectionCheckerEnabled);
            }
            if (featuresBasedOnPrivilege.TunePerformance)
            {
                featuresBasedOnPrivilege.TunePerformance = GetPreferenceValue(EPreference.PerformanceAdvisorEnabled);
            }
            if (featuresBasedOnPrivilege.VirusMalware)
            {
                featuresBasedOnPrivilege.VirusMalware = GetPreferenceValue(EPreference.SecureAvEnabled);
            }
            if (featuresBasedOnPrivilege.GetDriversAndDownloads)
            {
                featuresBasedOnPrivilege.GetDriversAndDownloads = GetPreferenceValue(EPreference.DriverScanEnabled);
            }
            // Set unconditionally, unlike the flags above, so it reflects the preference even when
            // the privilege already turned GetDriversAndDownloads off.
            featuresBasedOnPrivilege.IsDriverScanAllowedByPreference = GetPreferenceValue(EPreference.DriverScanEnabled);
        }

        /// <summary>
        /// Used to update schedule scan details
        /// </summary>
        /// <param name="request"></param>

        public void UpdateScheduleScanSettings(BaseModel request)
        {
            // Requests without the schedule scan key are ignored, and nothing is saved or raised.
            if (request.MessageHeader.Message.ContainsKey(EDordeTorSettings.ScheduleScanSettings.ToString()))
            {
                // Round-trips the untyped message value through JSON to turn it into typed
                // ScheduleScan objects. An empty list makes the indexing below throw, and no catch
                // here stops it.
                List<ScheduleScan> scheduleScanData = JsonSerializer.Deserialize<List<ScheduleScan>>(JsonSerializer.Serialize(request.MessageHeader.Message[EDordeTorSettings.ScheduleScanSettings.ToString()]), JsonSerializerOptionsUtility.JsonSerializeOverLoadedConverterOptions());
                // Rebuilds a single entry from the first element, so only one schedule is ever
                // saved, and ModifiedTime is always stamped by this machine rather than taken from
                // the request.
                scheduleScanData = new List<ScheduleScan>()
                {
                    new ScheduleScan()
                    {
                        IsAutoScanEnabled = scheduleScanData[0].IsAutoScanEnabled,
                        FrequencyType=scheduleScanData[0].FrequencyType,
                        FrequencyPeriod=scheduleScanData[0].FrequencyPeriod,
                        FrequencyTime=scheduleScanData[0].FrequencyTime,
                        ModifiedTime = DateTime.Now.Ticks,
                        StartTime= scheduleScanData[0].StartTime,
                        EndTime=scheduleScanData[0].EndTime
                    }
                };
                // Saved first and the change event raised afterwards, so listeners reading the
                // store see the new values.
                CentralDataStorePlugin.SaveScheduleScanDetailsAsync(scheduleScanData).ConfigureAwait(false).GetAwaiter().GetResult();
                ((_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IUIPlugin)) as IUIPlugin)).RaiseScheduleScanSettingsChangedEventAsync(scheduleScanData);
            }
        }

        /// <summary>
        /// User consent option is not available in commercial.
        /// </summary>
        /// <returns></returns>
        public int GetUserConsentAvailability()
        {
            return (int)EAvailabilityFeature.NotApplicable;
        }

        /// <summary>
        /// Anti virus settings check is required for page load in commercial.
        /// </summary>
        /// <returns></returns>
        public int GetAntiVirusAvailability()
        {
            Logger.Info("Check for anti-virus");
            // China is checked first; there the feature is reported as not applicable without
            // looking at warranty or policy.
            if (!IsChinaCountry())
            {
                // An elevated account with a valid warranty gets the feature disabled before any
                // policy check.
                if (ValidationUtility.IsElevatedAccountWithValidWarranty(CentralDataStorePlugin.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult()))
                {
                    return (int)EAvailabilityFeature.Disabled;
                }
                return GetAniVirusFeatureCheck();
            }
            return (int)EAvailabilityFeature.NotApplicable;
        }

        /// <summary>
        /// Method to check for DordeTor updates.
        /// </summary>
        public void CheckForUpdate()
        {
            // Do nothing for commercial
        }

        /// <summary>
        /// Method to check warranty on UI launch.
        /// </summary>
        public void CheckWarrantyOnUILaunch()
        {
            // Do nothing for commercial
        }

        /// <summary>
        /// This function shall return false always in commercial clients
        /// </summary>
        /// <returns></returns>
        public bool IsMicroSurveyEnabled()
        { 
            return false;
        }

        /// <summary>
        /// This is specific to consumer call to action. This method is not applicable to commercial call to action.
        /// Adds the onsite flag as false to the response.
        /// </summary>
        public void AddPurchaseUrlMessageToResponse(BaseModel Response, List<HardwareIssue> HardwareIssues)
        {
            // Add throws if the key is already present, so a response must not pass through this
            // twice.
            Response.MessageHeader.Message.Add(EHardwareIssue.CRUOnsite.ToString(), false);
        }

        /// <summary>
        /// This is specific to consumer onsite message. This method is not applicable to commercial call to action.
        ///  Checks if onsite call to action is applicable.
        /// </summary>
        /// <returns>Always returns false.</returns>
        public bool IsCRUOnsiteChecked(BaseModel request)
        {
            return false;
        }

        /// <summary>
        /// Gets the HW status sub title description
        /// </summary>
        /// <param name="cruIsChecked"></param>
        /// <param name="FRUMailIn"></param>
        /// <param name="caseType"></param>
        /// <param name="caseID"></param>
        /// <param name="isTakeOver"></param>
        /// <returns></returns>
        public List<CruDetails> GetSummaryDescription(bool cruIsChecked, out bool FRUMailIn, out string caseType, string caseID = "", bool isTakeOver = false)
        {
            FRUMailIn = false;
            // Always reports case type "DP" and no mail-in, whatever the inputs.
            caseType = "DP";
            List<CruDetails> summaryDescription = new List<CruDetails>();
            CruDetails cruDetail = new CruDetails() { Description = nameof(UICoreCommercialResource.SummaryDescription15), Link = string.Empty, Url = string.Empty };
            summaryDescription.Add(cruDetail);
            return summaryDescription;
        }

        /// <summary>
        /// Returns if contact to torritix line to be shown or not.
        /// </summary>
        /// <param name="hwStatus"></param>
        /// <param name="isShowSkip"></param>
        /// <param name="isValidAlertToProcess"></param>
        /// <returns></returns>
        public bool IsContactTorritixSubTitleRequred(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess)
        {
            return false;
        }

        /// <summary>
        /// Return boolean value for a given preference.
        /// </summary>
        /// <param name="preference"></param>
        /// <returns></returns>
        public bool GetPreferenceValue(EPreference preference)
        {
            // Unlike the other blocking calls here, this uses ConfigureAwait(true), so the
            // continuation returns to the captured context; blocking on it from a thread that owns
            // that context can deadlock.
            return CentralDataStorePlugin.GetPreferenceValueAsync(preference).ConfigureAwait(true).GetAwaiter().GetResult().ToBoolean();
        }

        /// <summary>
        /// Returns the Hardware scan summary hover text based on the button clicked
        /// </summary> 
        public string GetHardwareTileHoverText(ETileButton eTileButton)
        {
            switch (eTileButton)
            {
                case ETileButton.TakeOver: return nameof(UICoreCommercialResource.TileHoverText_1);
                case ETileButton.HwFixNow: return nameof(UICoreCommercialResource.TileHoverText_2);
                case ETileButton.Ok: return nameof(UICoreCommercialResource.TileHoverText_4);
                // Unlisted buttons fall back to the same text as TakeOver.
                default: return nameof(UICoreCommercialResource.TileHoverText_1);
            }
        }

        /// <summary>
        /// Method to handle open case notification in UI.
        /// </summary>
        /// <param name="takeOverNotificationList">List of TakeOverNotificationDetails.</param>
        /// <returns>take over notification list with consumer notification removed if any.</returns>
        public List<TakeOverNotificationDetails> HandleOpenCaseNotification(List<TakeOverNotificationDetails> takeOverNotificationList)
        {
            // A null list gives an empty list, never null; consumer entitlement notifications are
            // always dropped.
            return takeOverNotificationList?.Where(x => x.Category != ETakeOverNotification.ConsumerEntitlement)?.ToList() ?? new List<TakeOverNotificationDetails>();
        }

        /// <summary>
        /// To save seed value in registry for non admin user.
        /// </summary>
        public void SaveSeedValueinRegistry()
        {
            SaveSeedValueForNonAdminUser();
        }

        /// <summary>
        /// Check whether feature enabled or not.
        /// </summary>
        /// <param name="featureName">Feature name for which status to be checked.</param>
        /// <param name="launchContext">Launch context for which the feature status needs to be checked.</param>
        /// <param name="message">Message which contains UI parameters.</param>
        /// <param name="pageName">Current page name where the feature status is checked.</param>
        /// <returns>True if the feature is enabled, else false.</returns>
        public bool IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName featureName, ELaunchContext launchContext, BaseModel message, TempAdminAccessPasscodePage pageName)
        {
            return IsFeatureValidTemporaryAdminSession(featureName, launchContext, message, pageName);
        }

        /// <summary>
        /// OfferStore feature  is not applicable to Commercial
        /// </summary>
        /// <param name="centralDataStore">ICentralDataStore</param>
        /// <param name="device">DeviceDetails</param>
        /// <param name="warrantyDetails">warrantyDetails</param>
        /// <param name="warrantyList">warrantyList</param>
        /// <param name="Warranty">Warranty</param>
        /// <param name="PolicyProcessor">PolicyProcessor</param>
        /// <returns></returns>
        public OfferStoreStatusDetails CheckOfferStoreFeaturesAvailablity(ICentralDataStore centralDataStore, DeviceDetails device, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList, IWarranty Warranty, IPolicyManager PolicyProcessor)
        {
            Logger.Info("Offer Store Details is not Supported in Commercial");
            return new OfferStoreStatusDetails();
        }

        /// <summary>
        /// CheckOfferStoreMarketingTileAvalibility  is not applicable to Commercial
        /// </summary>
        /// <param name="offerStoreStatusDetails">offerStoreStatusDetails</param>
        /// <returns></returns>
        public bool CheckOfferStoreMarketingTileAvalibility(OfferStoreStatusDetails offerStoreStatusDetails)
        {
            Logger.Info("Data Migration is not Supported in Commercial");
            return false;
        }

        /// <summary>
        /// GetDataMigrationEntitlement  is not applicable to Commercial
        /// </summary>
        /// <param name="centralDataStore">ICentralDataStore</param>
        /// <param name="endOfLifeTimeStamp">endOfLifeTimeStamp</param>
        /// <param name="warranty">warranty</param>
        /// <param name="warrantyList">warrantyList</param>
        /// <param name="Warranty">Warranty</param>
        /// <param name="PolicyProcessor">PolicyProcessor</param>
        /// <returns></returns>
        public MigrationEntitlementDetails GetDataMigrationEntitlement(ICentralDataStore centralDataStore, string endOfLifeTimeStamp, WarrantyDetails warranty, List<WarrantyDetails> warrantyList, IWarranty Warranty, IPolicyManager PolicyProcessor)
        {
            Logger.Info("Data Migration Entitlement is not Supported in Commercial");
            return new MigrationEntitlementDetails();
        }
    }
}
