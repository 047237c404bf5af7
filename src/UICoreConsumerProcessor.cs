using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.AutoUpdateUtilities;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.Processor;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using EAppSetting = Torritix.DordeTor.Client.DomainModel.EAppSetting;
using ILogger = Torritix.DordeTor.Client.Logger.ILogger;
using LogManager = Torritix.DordeTor.Client.Logger.LogManager;
using EWarrantyStatus = Torritix.DordeTor.Client.DomainModel.EWarrantyStatus;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// The attribute marks the class as Windows-only for the platform compatibility analyzer. The
    /// class adds consumer-specific behaviour to UICoreProcessorBase, which supplies the
    /// _pluginResolver, _registryUtility and _serviceWindowLauncher members used throughout. The
    /// purchaseUrl constant is a composite format string: GetPurchaseUrl puts the service tag into
    /// {0} and a commodity into {1}.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class UICoreConsumerProcessor : UICoreProcessorBase, IUICoreProcessor
    {
        /// <summary>
        /// Purchase URl
        /// </summary>
        private const string purchaseUrl = "https://support.example/home/oow-service?serviceTag={0}&device={1}&appName=DordeTor";
        /// <summary>
        /// Handle to AutoUpdate
        /// </summary>
        private readonly IAutoUpdate _autoUpdate;
        /// <summary>
        /// MessageRouter Manager
        /// </summary>
        private readonly IMessageRouterManager _messageRouterManager;
        /// <summary>
        /// Declared volatile so that a value written on one thread is seen by CheckForUpdate
        /// running on another, without a lock.
        /// </summary>
        private volatile bool isInitUiExtnSent = false;
        /// <summary>
        /// CheckForUpdate waits on InitUiExtnAutoReset only while this is false, so once it is set
        /// to true the update prompt is sent without any delay.
        /// </summary>
        public bool IsInitUiExtnSent
        {
            get { return isInitUiExtnSent; }
            set { isInitUiExtnSent = value; }
        }
        /// <summary>
        /// To hold the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UICoreConsumerProcessor));
        /// <summary>
        /// Starts unsignalled. An AutoResetEvent releases a single waiter for each Set and then
        /// resets itself, so a later waiter blocks until the next Set or its timeout. Because the
        /// setter is public the handle can be swapped out, and CheckForUpdate uses ?. so a null
        /// handle simply skips the wait.
        /// </summary>
        public EventWaitHandle InitUiExtnAutoReset { get; set; } = new AutoResetEvent(false);


        /// <summary>
        /// Initializes the consumer processor
        /// </summary>
        /// <param name="registryUtility"></param>
        /// <param name="pluginResolver"></param>
        /// <param name="messageRouterManager"></param>
        /// <param name="autoUpdate"></param>
        /// <param name="serviceWindowLauncher"></param>

        public UICoreConsumerProcessor(IRegistryUtility registryUtility, IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager,
            IAutoUpdate autoUpdate, IServiceWindowLauncher serviceWindowLauncher) : base(registryUtility, serviceWindowLauncher, pluginResolver)
        {
            // Only the router and auto-update handles are kept here; the base constructor stores
            // the registry utility, window launcher and plugin resolver.
            _messageRouterManager = messageRouterManager;
            _autoUpdate = autoUpdate;
        }

        /// <summary>
        /// To get the schedule scan settings 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetScheduleScanSettings()
        {
            // Starts as an empty dictionary, so an empty schedule list or any exception below
            // returns an empty result rather than null.
            Dictionary<string, object> scanSettings = new Dictionary<string, object>();
            try
            {
                //get the result from central datastore
                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var policyProcessor = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;

                var scheduleScanDetails = centralDataStore.GetScheduleScanDetailsAsync().GetAsyncResult();

                var registrationDetails = centralDataStore.GetRegistrationDetailsAsync().GetAsyncResult();
                // Registration counts as valid only if it is not anonymous and the id is not
                // blank. For example, an anonymous registration that has an id gives false, and so
                // does a non-anonymous one whose id is only whitespace.
                bool isValidRegistration = !registrationDetails.IsAnonymousRegistration && !string.IsNullOrWhiteSpace(registrationDetails.RegistrationId);

                // The settings dictionary is built only when the store returns at least one
                // scheduled scan; a null or empty list leaves the empty dictionary from above.
                if (scheduleScanDetails != null && scheduleScanDetails.Count > 0)
                {
                    // From UI, We are not supporting Firmware and CustomSchedule Scans 
                    #region Getting values from central datastore

                    ScheduleScan driverScan = scheduleScanDetails.Find(x => x.ScanName == EScheduleScanName.DriverDetectionScan.ToString());
                    // Find returns null when no entry has that name. The initializer below reads
                    // properties of all three scans, so a missing one makes it throw before
                    // scanSettings is reassigned, and the catch then returns the empty dictionary.
                    ScheduleScan systemScan = scheduleScanDetails.Find(x => x.ScanName == EScheduleScanName.SystemScan.ToString());
                    ScheduleScan hardwareScan = scheduleScanDetails.Find(x => x.ScanName == EScheduleScanName.HardWareDetectionScan.ToString());


                    // These three app settings are stored as strings and turned into booleans with
                    // GetBoolValueFromString in the dictionary below.
                    var driverScanResult = centralDataStore.GetAppSettingsValueAsync(EAppSetting.DriverAndSoftwareAutoInstallSetting).GetAsyncResult();
                    var systemScanResult = centralDataStore.GetAppSettingsValueAsync(EAppSetting.SystemOptimizationAutoApply).GetAsyncResult();
                    var caseCreationResult = centralDataStore.GetAppSettingsValueAsync(EAppSetting.HwAutoCaseCreation).GetAsyncResult();

                    #endregion
                    // The key names make up the payload the UI receives. They match the
                    // ScheduledScanSettings property names that GetScheduleScanList reads back
                    // when the UI saves, including the TestSystemPerfomance spelling, so renaming
                    // a key on one side breaks the round trip.
                    scanSettings = new Dictionary<string, object>
                    {
                        #region Driver Scan Settings
                        { "CheckSoftwareUpdates",driverScan.IsAutoScanEnabled},
                        { "DriverFrequencyTime",driverScan.FrequencyTime},
                        { "DriverFrequencyPeriod",driverScan.FrequencyPeriod},
                        { "DriverFrequencyType",driverScan.FrequencyType},
                        { "AutomaticInstallUpdates",driverScanResult.GetBoolValueFromString(true)},


                        #endregion


                        #region DordeTor Ui Settings
                        { "AutomaticSystemOptimization",systemScanResult.GetBoolValueFromString(true)},
                        { "SystemOptimizationFrequencyPeriod",systemScan.FrequencyPeriod},
                        { "SystemOptimizationFrequencyType",systemScan.FrequencyType},
                        { "SystemOptimizationFrequencyTime",systemScan.FrequencyTime},
                        { "TestSystemPerfomance",systemScan.IsAutoScanEnabled},
                        #endregion

                        #region Hardware Scan Settings
                        { "CheckHardwareIssues",hardwareScan.IsAutoScanEnabled},
                        { "HardwareFrequencyPeriod",hardwareScan.FrequencyPeriod},
                        { "HardwareFrequencyType",hardwareScan.FrequencyType},
                        { "HardwareFrequencyTime",hardwareScan.FrequencyTime},

                        //auto case creation checkbox is depends upon proactive policy
                        //if the proactive policy returns true and customer registered then return true 
                        { "ShowAutoCaseCreationCheckBox",policyProcessor.GetFeatureStateAsync (EFeatureName.ProactiveCaseCreation,ELaunchContext.UI).GetAsyncResult() && isValidRegistration},
                        { "AutoCaseCreation",caseCreationResult.GetBoolValueFromString(false)}
                        #endregion
                    };
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace, and the method still
                // returns whatever scanSettings holds.
                Logger.Error("Exception occurred in while getting schedule scan seetings:" + ex.Message);
            }

            // The result is either the full set of keys or the empty dictionary; there is no
            // partly filled result, because the dictionary is assigned in a single step.
            return scanSettings;
        }

        /// <summary>
        /// To update the scan settings
        /// </summary>
        /// <param name="request"></param>
        public void UpdateScheduleScanSettings(BaseModel request)
        {
            // Requests without the Schedule key are ignored: nothing is saved and no event is
            // raised.
            if (request.MessageHeader.Message.ContainsKey(EDordeTorSettings.Schedule.ToString()))
            {
                // These starting values are overwritten by the out parameters on the next line and
                // never read before that.
                bool automaticInstallUpdates = true, automaticSystemOptimization = true, autoCaseCreation = true;

                // Turns the Schedule payload into exactly three ScheduleScan entries (hardware,
                // driver, system) plus the three auto-apply flags.
                List<ScheduleScan> scheduleScanDetailsList = GetScheduleScanList(request, out automaticInstallUpdates, out automaticSystemOptimization, out autoCaseCreation);

                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var currentScanSettings = centralDataStore.GetScheduleScanDetailsAsync().GetAsyncResult();
                // A stored scan counts as changed when the request holds a scan with the same
                // ScanName but a different ToString() text, so change detection depends on
                // ScheduleScan.ToString reflecting every field that matters. For example, if only
                // the hardware FrequencyPeriod differs, the hardware entries' strings differ and
                // the result is true.
                bool isScheduleScanChanged = currentScanSettings.Any(currentItem =>
                scheduleScanDetailsList.Any(updadatedItem => updadatedItem.ScanName == currentItem.ScanName && updadatedItem.ToString() != currentItem.ToString()));

                // The three flags are written on every call, whether or not the schedule itself
                // changed.
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.DriverAndSoftwareAutoInstallSetting, automaticInstallUpdates.ToString()).GetAsyncResult();
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.SystemOptimizationAutoApply, automaticSystemOptimization.ToString()).GetAsyncResult();
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.HwAutoCaseCreation, autoCaseCreation.ToString()).GetAsyncResult();

                // The count check catches cases the content comparison cannot see. If the store
                // holds two or four scans, the count differs from the three built from the
                // request, so the new list is saved even when every matching entry is identical.
                if (currentScanSettings.Count != scheduleScanDetailsList.Count || isScheduleScanChanged)
                {
                    // The list is saved before the change event is raised, so listeners that read
                    // the store see the new schedule.
                    centralDataStore.SaveScheduleScanDetailsAsync(scheduleScanDetailsList).GetAsyncResult();
                    var uiPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IUIPlugin)) as IUIPlugin;
                    uiPlugin.RaiseScheduleScanSettingsChangedEventAsync(scheduleScanDetailsList);
                }
            }
        }

        /// <summary>
        /// To get the Schedule scan settings details from the request data
        /// </summary>
        /// <param name="request"></param>
        /// <param name="automaticInstallUpdates"></param>
        /// <param name="automaticSystemOptimization"></param>
        /// <param name="autoCaseCreation"></param>
        /// <returns></returns>
        private static List<ScheduleScan> GetScheduleScanList(BaseModel request, out bool automaticInstallUpdates, out bool automaticSystemOptimization, out bool autoCaseCreation)
        {
            // Serializing the stored message value and deserializing it again converts whatever
            // object the message holds (for example a parsed JSON element) into a typed
            // ScheduledScanSettings, matching by property name.
            ScheduledScanSettings? scheduledScanSettingsObj = JsonSerializer.Deserialize<ScheduledScanSettings>(JsonSerializer.Serialize(request.MessageHeader.Message[EDordeTorSettings.Schedule.ToString()])); ;

            // Entries are always added in the order hardware, driver, system, so the list always
            // has three items. UpdateScheduleScanSettings compares counts against that fixed size.
            List<ScheduleScan> scheduleScanDetailsList = new List<ScheduleScan>();
            // The three flags are handed back through out parameters because they are saved as app
            // settings, not as part of the scan list.
            automaticInstallUpdates = scheduledScanSettingsObj.AutomaticInstallUpdates;
            automaticSystemOptimization = scheduledScanSettingsObj.AutomaticSystemOptimization;
            autoCaseCreation = scheduledScanSettingsObj.AutoCaseCreation;

            #region Generating Hardware Scan Details List
            // Each scan's ScanName is set from the same enum names that GetScheduleScanSettings
            // uses in its Find calls, so saved entries are found again on the next read.
            ScheduleScan hardwareScanSettings = new ScheduleScan();
            hardwareScanSettings.ScanName = EScheduleScanName.HardWareDetectionScan.ToString();
            hardwareScanSettings.FrequencyType = scheduledScanSettingsObj.HardwareFrequencyType;
            hardwareScanSettings.FrequencyPeriod = scheduledScanSettingsObj.HardwareFrequencyPeriod;
            hardwareScanSettings.FrequencyTime = scheduledScanSettingsObj.HardwareFrequencyTime;
            hardwareScanSettings.IsAutoScanEnabled = scheduledScanSettingsObj.CheckHardwareIssues;
            scheduleScanDetailsList.Add(hardwareScanSettings);
            #endregion

            #region Driver Scan Settings
            ScheduleScan driverScanSettings = new ScheduleScan();
            driverScanSettings.ScanName = EScheduleScanName.DriverDetectionScan.ToString();
            driverScanSettings.FrequencyType = scheduledScanSettingsObj.DriverFrequencyType;
            driverScanSettings.FrequencyPeriod = scheduledScanSettingsObj.DriverFrequencyPeriod;
            driverScanSettings.FrequencyTime = scheduledScanSettingsObj.DriverFrequencyTime;
            driverScanSettings.IsAutoScanEnabled = scheduledScanSettingsObj.CheckSoftwareUpdates;
            scheduleScanDetailsList.Add(driverScanSettings);
            #endregion

            #region DordeTor Ui Scan
            ScheduleScan systemScanSettings = new ScheduleScan();
            systemScanSettings.ScanName = EScheduleScanName.SystemScan.ToString();
            systemScanSettings.FrequencyType = scheduledScanSettingsObj.SystemOptimizationFrequencyType;
            systemScanSettings.FrequencyPeriod = scheduledScanSettingsObj.SystemOptimizationFrequencyPeriod;
            systemScanSettings.FrequencyTime = scheduledScanSettingsObj.SystemOptimizationFrequencyTime;
            systemScanSettings.IsAutoScanEnabled = scheduledScanSettingsObj.TestSystemPerfomance;
            scheduleScanDetailsList.Add(systemScanSettings);
            #endregion

            // The caller saves this list as a whole when it differs from the store.
            return scheduleScanDetailsList;
        }

        /// <summary>
        /// To get user consent for scan availability
        /// </summary>
        /// <returns></returns>
        public int GetUserConsentAvailability()
        {
            // The result is the int value of EDeepApiAvailability: NotRequired when the
            // UiScanIntentToRun feature is off, and Default otherwise.
            var policyMgr = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            if (!policyMgr.GetFeatureStateAsync(EFeatureName.UiScanIntentToRun, ELaunchContext.UI).GetAsyncResult())
            {
                return (int)EDeepApiAvailability.NotRequired;
            }
            return (int)EDeepApiAvailability.Default;
        }

        /// <summary>
        /// To get Entitlement and AntiVirus Details
        /// </summary>
        /// <returns></returns>
        public int GetAntiVirusAvailability()
        {
            // The initial value comes from GetAniVirusFeatureCheck. The region and warranty rules
            // below can only lower it to AvScanNone, never raise it.
            int avScanVisibility;
            // The country check runs first; when it matches, no device, warranty or policy data is
            // read at all.
            if (!IsChinaCountry())
            {
                avScanVisibility = GetAniVirusFeatureCheck();
                // Device, warranty and warranty list are read once and shared by the upgrade check
                // and both region rules.
                var device = CentralDataStorePlugin.GetDeviceDetailsAsync().GetAsyncResult();
                WarrantyDetails warranty = CentralDataStorePlugin.GetWarrantyAsync().GetAsyncResult();

                var warrantyList = CentralDataStorePlugin.GetWarrantyListAsync().GetAsyncResult();
                bool isUpgradeAvailable = ISAnyUpgradeAvailable(device, warranty, warrantyList);
                // Status of the warranty held before the current one expired. The ?. yields null
                // when that lookup returns nothing, and GetAwaiter().GetResult() blocks this
                // thread until the task completes.
                EWarrantyStatus? expiredWarranty = Warranty.GetWarrantyDetailsBeforeExpiryAsync().ConfigureAwait(true).GetAwaiter().GetResult()?.Status;

                // Visibility becomes AvScanNone in either of two cases: the feature check returned
                // the default visibility and no upgrade is offered, or the EMEA region feature is
                // on and AvScanEMEARegionwarrnaty matches. For example, default visibility with a
                // DSS upgrade available leaves the value unchanged unless the EMEA rule applies.
                if ((avScanVisibility == (int)EWarrantyVisibility.AvScanDefault && !isUpgradeAvailable)
                    || (PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.EMEARegion, ELaunchContext.UI).GetAsyncResult() && AvScanEMEARegionwarrnaty(device.Model, expiredWarranty, warranty.Status)))
                {
                    avScanVisibility = (int)EWarrantyVisibility.AvScanNone;
                }
                // The suppressed-region rule is checked separately and after the EMEA rule, so it
                // can also force AvScanNone whatever the earlier checks decided.
                if (PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.SuppressedRegion, ELaunchContext.UI).GetAsyncResult() && AvScanSuppressedRegionwarranty(device.Model, expiredWarranty, warranty.Status))
                {
                    avScanVisibility = (int)EWarrantyVisibility.AvScanNone;
                }

            }
            else
            {
                Logger.Info("Country is china");
                avScanVisibility = (int)EWarrantyVisibility.AvScanNone;
            }
            return avScanVisibility;
        }

        /// <summary>
        /// To Check For Update on UI Launch
        /// </summary>
        public void CheckForUpdate()
        {
            try
            {
                // Users without admin privileges return here, so they never get an update prompt
                // and the store is not read.
                if (!_serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser())
                {
                    return;
                }
                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

                // The installed version is taken as text from the install details.
                string currentVersion = centralDataStore.GetInstallDetailsAsync().GetAsyncResult().Version.ToString();

                if (!string.IsNullOrEmpty(currentVersion))
                {
                    string[] version = currentVersion.Split('.');
                    version[3] = Convert.ToString((Convert.ToInt32(version[3]) + 1));
                    currentVersion = string.Join(".", version);
                }
                // The response is built before the check, but it is only sent when an update
                // exists and the UI is not busy.
                BaseModel responseForCheckForUpdate = UiPluginHelper.FormBaseModelReponseToUI(UIPluginCommandTable.InstanceRedirect);
                var webProxy = ProxyUtility.ConvertProxyToWebProxy(centralDataStore.GetProxyAsync().GetAsyncResult());
                // The bumped version, the "Consumer" label, the registry Version value and the
                // stored proxy are passed to the auto-update check.
                var isUpdateAvailable = _autoUpdate.CheckForAutoUpdate(currentVersion, "Consumer", _registryUtility.GetPropertyValue("Version"), webProxy);
                var isUIBusy = centralDataStore.IsUIBusyAsync().GetAsyncResult();
                Logger.Debug($"Check for Update UI Launch - IsUpdateAvailable: {isUpdateAvailable}, IsUIBusy: {isUIBusy}");
                if (isUpdateAvailable && !isUIBusy)
                {
                    // If UI initialisation has not been signalled yet, this waits up to 10000 ms
                    // on the event. After a timeout the message is still sent, so the wait only
                    // delays the prompt and never cancels it.
                    if (!IsInitUiExtnSent)
                    {
                        InitUiExtnAutoReset?.WaitOne(10000);
                    }
                    // The message tells the UI to move to the aboutUs page and reports update
                    // availability; IsInternetavailable is always true at this point.
                    responseForCheckForUpdate.MessageHeader.Message.Add(ERedirectToPage.Action.ToString(), "aboutUs");
                    responseForCheckForUpdate.MessageHeader.Message.Add(ERedirectToPage.Source.ToString(), PluginSource.UI.ToString());
                    responseForCheckForUpdate.MessageHeader.Message.Add("IsInternetavailable", true);
                    responseForCheckForUpdate.MessageHeader.Message.Add("IsUpdateAvailable", isUpdateAvailable);


                    // The message is sent only on this branch; in every other case the method ends
                    // without telling the UI anything.
                    _messageRouterManager.SendMessageToExternalClient(responseForCheckForUpdate);

                }
            }
            catch (Exception ex)
            {
                // Every failure, including a failed version parse or store read, is logged here
                // and no response is sent.
                Logger.Error("Exception occurred in while processing CheckForUpdate request while launching UI " + ex.Message);
            }

        }

        /// <summary>
        /// To check entitlement details on UI Launch
        /// </summary>
        public void CheckWarrantyOnUILaunch()
        {
        }

        /// <summary>
        /// UpdateFeaturesBasedOnPrivilege
        /// </summary>
        public void UpdateFeaturesBasedOnPrivilegeBasedOnSiteConfig(FeaturesBasedOnPrivilege featuresBasedOnPrivilege) { }

        /// <summary>
        /// Micro Survey validation
        /// </summary>
        public bool IsMicroSurveyEnabled()
        {
            // There are two waiting periods, measured from the last response-based survey update:
            // 90 days once client growth is completed, 15 days otherwise.
            int clientGrowthPeriod = 90;
            int noThanksPeriod = 15;
            bool microSurveyEnabled = false;
            var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            string isclientGrowthAlreadyCompleted = centralDataStore.GetAppSettingsValueAsync(EAppSetting.ClientGrowthCompleted).GetAsyncResult();
            // A missing setting counts as not completed. Any non-empty value goes through
            // Convert.ToBoolean, which accepts only "True" or "False" text in any letter case and
            // throws on anything else.
            bool clientGrowthCompleted = !string.IsNullOrEmpty(isclientGrowthAlreadyCompleted) ? Convert.ToBoolean(isclientGrowthAlreadyCompleted) : false;
            string lastResponseBasedSurveyUpdatedTimeValue = centralDataStore.GetAppSettingsValueAsync(EAppSetting.MicroSurveyLastResponseBasedSurveyUpdatedTime).GetAsyncResult();
            // The setting holds a Unix timestamp. When it is empty, DateTime.MinValue is used, so
            // either waiting period has already passed and the survey becomes eligible.
            DateTime lastResponseBasedSurveyUpdatedTime = !string.IsNullOrEmpty(lastResponseBasedSurveyUpdatedTimeValue) ? Convert.ToInt64(lastResponseBasedSurveyUpdatedTimeValue).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue;
            // Example: completed, with the last update 100 days ago, gives a date 90 days later
            // that is 10 days in the past, so the survey is enabled; with the last update 60 days
            // ago it stays disabled.
            if (clientGrowthCompleted && lastResponseBasedSurveyUpdatedTime.AddDays(clientGrowthPeriod) <= DateTime.Now)
            {
                microSurveyEnabled = true;
            }
            // 15 days
            if (!clientGrowthCompleted && lastResponseBasedSurveyUpdatedTime.AddDays(noThanksPeriod) <= DateTime.Now)
            {
                // Example: not completed and last update 20 days ago, so 15 days have passed and
                // the survey is enabled; at 10 days it stays disabled.
                microSurveyEnabled = true;
            }

            // The MicroSurvey policy feature must also be on; the time window alone never enables
            // the survey.
            return (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(EFeatureName.MicroSurvey, ELaunchContext.UI).GetAsyncResult() && microSurveyEnabled;
        }

        /// <summary>For Callmee URL in UI response
        /// </summary>
        /// <param name="Response"></param>
        public void AddPurchaseUrlMessageToResponse(BaseModel Response, List<HardwareIssue> HardwareIssues)
        {
            // The current warranty decides whether purchase details are added to the response.
            var centralDataStorePlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var warranty = centralDataStorePlugin.GetWarrantyAsync().GetAsyncResult();
            // CRUOnsite tells the UI whether to show the CRU onsite checkbox; see ShowCRUCheckBox.
            Response.MessageHeader.Message.Add(EHardwareIssue.CRUOnsite.ToString(), ShowCRUCheckBox(centralDataStorePlugin));
            // RedirectToPurchase is true exactly when the warranty is Expired or NoWarranty, the
            // same test that guards the keys below.
            Response.MessageHeader.Message.Add(EHardwareIssue.RedirectToPurchase.ToString(), warranty.Status == EWarrantyStatus.Expired || warranty.Status == EWarrantyStatus.NoWarranty);
            if (warranty.Status == EWarrantyStatus.Expired || warranty.Status == EWarrantyStatus.NoWarranty)
            {
                // Only the first hardware issue is used: its Commodity goes into the purchase URL
                // and its Issue becomes the AlertId. A null list gives an empty commodity and an
                // empty alert id.
                Response.MessageHeader.Message.Add(EHardwareIssue.PurchaseUrl.ToString(), GetPurchaseUrl(HardwareIssues != null ? HardwareIssues.First().Commodity : string.Empty, centralDataStorePlugin));
                Response.MessageHeader.Message.Add(EHardwareIssue.AlertId.ToString(), HardwareIssues != null ? HardwareIssues.First().Issue : string.Empty);
            }
        }

        /// <summary>
        /// Check wether cru checkbox is checked
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool IsCRUOnsiteChecked(BaseModel request)
        {
            // If the key is missing the checkbox counts as unchecked.
            if (request.MessageHeader.Message.ContainsKey(EHardwareIssue.CRUOnsiteChecked.ToString()))
            {
                // The stored value is turned into text and then parsed, so a boolean and a string
                // such as "true" are handled the same way.
                return request.MessageHeader.Message[EHardwareIssue.CRUOnsiteChecked.ToString()].ToString().GetBoolValueFromString();
            }
            return false;
        }

        /// <summary>
        /// Chooses the pair of summary-description keys for the diagnostics result. The out values
        /// default to FRUMailIn false and caseType "DP", and only the SR/INC branch changes
        /// caseType. The checks run in a fixed priority: null data, an INC case id, an existing
        /// SR/INC case, then CRU alerts, then FRU alerts, then the fallback.
        /// </summary>
        public List<CruDetails> GetSummaryDescription(bool cruIsChecked, out bool FRUMailIn, out string caseType, string caseID = "", bool isTakeOver = false)
        {
            var centralDataStorePlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            Logger.Debug($"GetSummaryDescription");
            FRUMailIn = false;
            caseType = "DP";
            List<AlertDetails> alertDetails;
            // With no case id and no takeover, only alerts still to be processed are used;
            // otherwise every alert in DP status is read, to be narrowed to this case later.
            if (caseID == "" && !isTakeOver)
            {
                alertDetails = centralDataStorePlugin.GetAlertDetailsToBeProcessedAsync(false).GetAsyncResult();
            }
            else
            {
                alertDetails = centralDataStorePlugin.GetAllAlertsBasedOnAlertStatusAsync(EAlertStatus.DP).GetAsyncResult();
            }

            //Show Summary Descriptions for Hardware Diagnostics result
            List<CruDetails> cruDetailsList = new List<CruDetails>();

            // A null result from the store gives an empty list, and caseType stays "DP".
            if (alertDetails == null)
            {
                return cruDetailsList;
            }

            // This test is case-sensitive and matches "INC" anywhere in the id. It returns
            // descriptions 11 and 12 and, unlike the next check, leaves caseType as "DP".
            if (caseID.Contains("INC"))
            {
                return GetSummaryDescription("SummaryDescription11", string.Empty, string.Empty, "SummaryDescription12", string.Empty, string.Empty);
            }

            // If any alert already carries a case id starting with SR or INC (any letter case),
            // the case is treated as already opened: caseType becomes "CA" and descriptions 13 and
            // 4 are returned.
            if (alertDetails.Any(a => !string.IsNullOrEmpty(a.CaseId) && (a.CaseId.StartsWith("SR", StringComparison.CurrentCultureIgnoreCase)
                || a.CaseId.StartsWith("INC", StringComparison.CurrentCultureIgnoreCase))))
            {
                caseType = "CA";
                return GetSummaryDescription("SummaryDescription13", "", "", "SummaryDescription4", "", "");
            }
            // Only alerts with a Proceed recommendation remain, restricted to the given case id
            // when one was passed or takeover is set.
            alertDetails = FilterAlertDetailsWithDP(caseID, isTakeOver, alertDetails);
            // Alerts are split by replaceable-unit type. CRU takes priority: if both kinds are
            // present, only the CRU rules apply and FRUMailIn stays false.
            IEnumerable<AlertDetails> cruAlerts = alertDetails.Where(x => x.AlertRecommendations.ReplacebleUnit == EReplacebleUnitType.Cru);
            IEnumerable<AlertDetails> fruAlerts = alertDetails.Where(x => x.AlertRecommendations.ReplacebleUnit == EReplacebleUnitType.Fru);
            if (cruAlerts != null && cruAlerts.Any())
            {
                return GetSummaryDescriptionCRU(cruAlerts, cruIsChecked);
            }
            else if (fruAlerts != null && fruAlerts.Any())
            {
                return GetSummaryDescriptionFRU(fruAlerts, out FRUMailIn);
            }
            // No CRU or FRU alert left after filtering gives the generic descriptions 3 and 4.
            return GetSummaryDescription("SummaryDescription3", "", "", "SummaryDescription4", "", "");
        }

        /// <summary>
        /// The subtitle is required whenever skip is shown, or when recommended CRU/FRU actions are
        /// shown for an alert that is not valid to process. For example, ShowRecommendedActionsFru
        /// with a valid alert and no skip gives false.
        /// </summary>
        public bool IsContactTorritixSubTitleRequred(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess)
        {
            return ((hwStatus == EHardwareStatus.ShowRecommendedActionsCru || hwStatus == EHardwareStatus.ShowRecommendedActionsFru) && !isValidAlertToProcess) || isShowSkip;
        }


        /// <summary>
        /// Filter the Alert with DP Status for 
        /// </summary>
        /// <param name="caseID"></param>
        /// <param name="isTakeOver"></param>
        /// <returns></returns>
        private List<AlertDetails> FilterAlertDetailsWithDP(string caseID, bool isTakeOver, List<AlertDetails> alertDetails)
        {
            Logger.Debug($"FilterAlertDetailsWithDP");
            // The same condition as the caller's choice of alert source, so the case-id filter is
            // applied only to the DP-status list that was read for a case or takeover.
            if (caseID == "" && !isTakeOver)
            {
                // Alerts without recommendations are dropped here, which keeps the later
                // AlertRecommendations reads in the CRU/FRU rules from hitting null.
                alertDetails = alertDetails.Where(x => (x.AlertRecommendations != null && x.AlertRecommendations.RecommendationStatus == ERecommendationStatus.Proceed)).ToList();
            }
            else
            {
                // The case id must match exactly, including letter case.
                alertDetails = alertDetails.Where(x => (x.AlertRecommendations != null && x.AlertRecommendations.RecommendationStatus == ERecommendationStatus.Proceed && x.CaseId == caseID)).ToList();
            }
            return alertDetails;
        }

        /// <summary>
        /// Get Summary Description for CRU parts
        /// </summary>
        public List<CruDetails> GetSummaryDescriptionCRU(IEnumerable<AlertDetails> cruAlerts, bool cruIsChecked)
        {
            // The rules are tried in order and the first match wins, so a set holding alerts of
            // several service types is decided by the earliest matching rule.
            bool isCruCheckBoxChecked = cruIsChecked;
            // OnSite service with MailIn recommended is the only pair that depends on the
            // checkbox: checked gives descriptions 3 and 4, unchecked gives 1 and 2 with link1 and
            // url1. ShowCRUCheckBox shows the checkbox for this same pair.
            if (cruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.OnSite && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn && isCruCheckBoxChecked))
            {
                return GetSummaryDescription("SummaryDescription3", "", "", "SummaryDescription4", "", "");
            }
            if (cruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.OnSite && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn && !isCruCheckBoxChecked))
            {
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            else if (cruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.MailIn && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn))
            {
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            else if (cruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.SelfHealing && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn))
            {
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            else if (cruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.SelfHealing && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.SelfHealing))
            {
                // The self-healing pair is the only CRU result that carries a second link (link2
                // and url2) on the second description.
                return GetSummaryDescription("SummaryDescription5", "link1", "url1", "SummaryDescription6", "link2", "url2");
            }
            else if (cruAlerts.Any(x => (x.AlertRecommendations.ServiceType == EAlertServiceType.PPID || x.AlertRecommendations.ServiceType == EAlertServiceType.ServiceFlash || x.AlertRecommendations.ServiceType == EAlertServiceType.CaseOpen) && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn))
            {
                // PPID, ServiceFlash and CaseOpen services with MailIn recommended share one rule
                // and produce the same 1/2 result as the mail-in pairs above.
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            else if (cruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.Remote && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn))
            {
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            // Any other service combination falls back to descriptions 3 and 4.
            return GetSummaryDescription("SummaryDescription3", "", "", "SummaryDescription4", "", "");
        }


        /// <summary>
        /// Get Summary Descrition For Field Repleace Unit
        /// </summary>
        /// <returns></returns>
        public List<CruDetails> GetSummaryDescriptionFRU(IEnumerable<AlertDetails> fruAlerts, out bool FRUMailIn)
        {
            // FRUMailIn is set false first so that every return path assigns it, and only one
            // branch below turns it on.
            FRUMailIn = false;
            // Onsite service with onsite recommended is checked first and gives descriptions 7 and
            // 8.
            if (fruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.OnSite && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.OnSite))
            {
                return GetSummaryDescription("SummaryDescription7", "", "", "SummaryDescription8", "", "");
            }
            else if (fruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.MailIn && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.OnSite))
            {
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            else if (fruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.SelfHealing && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.OnSite))
            {
                return GetSummaryDescription("SummaryDescription5", "link1", "url1", "SummaryDescription6", "link2", "url2");
            }
            else if (fruAlerts.Any(x => (((x.AlertRecommendations.ServiceType == EAlertServiceType.ServiceFlash && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.ServiceFlash) ||
                (x.AlertRecommendations.ServiceType == EAlertServiceType.PPID && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.PPID))) ||
                    (x.AlertRecommendations.ServiceType == EAlertServiceType.CaseOpen && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.CaseOpen)))
            {
                // FRUMailIn becomes true only when ServiceType and RecommendedServiceType are the
                // same and are ServiceFlash, PPID or CaseOpen; for example, PPID paired with
                // OnSite does not match here.
                FRUMailIn = true;
                return GetSummaryDescription("SummaryDescription9", "", "", "SummaryDescription10", "", "");
            }
            else if (fruAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.Remote && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.OnSite))
            {
                return GetSummaryDescription("SummaryDescription1", "link1", "url1", "SummaryDescription2", "", "");
            }
            // No matching FRU pair gives descriptions 3 and 4.
            return GetSummaryDescription("SummaryDescription3", "", "", "SummaryDescription4", "", "");
        }

        /// <summary>
        /// To save seed value for non admin user in registry
        /// </summary>
        /// <returns></returns>
        public void SaveSeedValueinRegistry()
        {
            // Delegates to the base implementation with nothing added.
            SaveSeedValueForNonAdminUser();
        }

        /// <summary>
        /// To check whether the CRU onsite checkbox is to be shown
        /// </summary>
        /// <returns></returns>
        private static bool ShowCRUCheckBox(ICentralDataStore centralDataStorePlugin)
        {
            // The same source as GetSummaryDescription uses when it has no case id and no
            // takeover.
            List<AlertDetails> alertDetails = centralDataStorePlugin.GetAlertDetailsToBeProcessedAsync(false).GetAsyncResult();

            if (alertDetails == null)
            {
                return false;
            }

            // The same Proceed filter as FilterAlertDetailsWithDP, further limited to CRU alerts.
            IEnumerable<AlertDetails> processedAlerts = alertDetails.Where(x => x.AlertRecommendations != null && x.AlertRecommendations.RecommendationStatus == ERecommendationStatus.Proceed)
                                       .Where(x => x.AlertRecommendations.ReplacebleUnit == EReplacebleUnitType.Cru);

            if (processedAlerts != null && processedAlerts.Any())
            {
                // True only when a CRU alert has OnSite service with MailIn recommended, which is
                // the single case where the checkbox changes the CRU summary.
                if (processedAlerts.Any(x => x.AlertRecommendations.ServiceType == EAlertServiceType.OnSite && x.AlertRecommendations.RecommendedServiceType == EAlertServiceType.MailIn))
                {
                    return true;

                }
            }
            return false;
        }
        /// <summary>
        /// Puts the device's service tag and the commodity into the purchaseUrl format. A failure,
        /// such as the device lookup throwing, is logged and an empty string is returned.
        /// </summary>
        private string GetPurchaseUrl(string commodity, ICentralDataStore centralDataStorePlugin)
        {
            try
            {
                var device = centralDataStorePlugin.GetDeviceDetailsAsync().GetAsyncResult();
                return string.Format(purchaseUrl, device.ServiceTag, commodity);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while creating purchase Url " + exception.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// To get summary description
        /// </summary>
        private List<CruDetails> GetSummaryDescription(string description1, string link1, string url1, string description2, string link2, string url2)
        {
            Logger.Debug($"GetSummaryDescription");
            // Always returns two entries: the first built from description1, link1 and url1, the
            // second from description2, link2 and url2. The strings are passed through unchanged
            // as keys for the UI.
            List<CruDetails> cruDetailsList = new List<CruDetails>();
            var cruDetails = new CruDetails
            {
                Description = description1,
                Link = link1,
                Url = url1
            };
            cruDetailsList.Add(cruDetails);
            cruDetails = new CruDetails
            {
                Description = description2,
                Link = link2,
                Url = url2
            };
            cruDetailsList.Add(cruDetails);
            return cruDetailsList;
        }

        /// <summary>Provides Hovertext as per tile selection</summary>
        /// <returns> Hover text </returns>
        public string GetHardwareTileHoverText(ETileButton eTileButton)
        {
            // Ok maps to text 3, HwFixNow to text 2, and every other button value to text 1.
            if (eTileButton.Equals(ETileButton.Ok))
                return "TileHoverText_3";
            else if (eTileButton.Equals(ETileButton.HwFixNow))
                return "TileHoverText_2";
            else
                return "TileHoverText_1";
        }

        /// <summary>
        /// To segregate OC notifications for Consumer
        /// </summary>
        /// <param name="takeOverNotificationList"></param>
        /// <returns></returns>
        public List<TakeOverNotificationDetails> HandleOpenCaseNotification(List<TakeOverNotificationDetails> takeOverNotificationList)
        {
            // Returns the list it was given, the same instance and unfiltered.
            return takeOverNotificationList;
        }

        /// <summary>
        /// To check if the appropriate feature is enabled/accessible during a temporary admin sessoin
        /// Currently, this method is used to check if SRSAgreement page is loaded during a temporary admin session
        /// </summary>
        /// <param name="featureName">name of the feature</param>
        /// <param name="launchContext">launch context(eg. UI)</param>
        /// <param name="message">base model</param>
        public bool IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName featureName, ELaunchContext launchContext, BaseModel message, TempAdminAccessPasscodePage pageName)
        {
            // The policy state is checked first; the temporary admin session is looked at only
            // when the feature is off. For example, a feature that is on returns true without
            // reading the session.
            bool isFeatureEnabled = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(featureName, launchContext).GetAsyncResult();
            if (!isFeatureEnabled)
            {
                Logger.Info($"IsFeatureEnabledDuringTemporaryAdminSession - checking for temp admin session");
                isFeatureEnabled = UiPluginHelper.IsTempAdminSessionValid(_pluginResolver, message, pageName);
            }

            return isFeatureEnabled;
        }

        /// <summary>
        /// To Check the respective banners display flag
        /// </summary>
        public OfferStoreStatusDetails CheckOfferStoreFeaturesAvailablity(ICentralDataStore centralDataStore, DeviceDetails device, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList,
            IWarranty Warranty, IPolicyManager PolicyProcessor)
        {
            // The returned object is never null. OfferStoreDetailsList is set to an empty
            // OfferDetails before any helper runs, so an exception before the final assignment
            // still leaves a usable, empty list.
            OfferStoreStatusDetails offerStoreStatus = new OfferStoreStatusDetails();
            try
            {
                offerStoreStatus.OfferStoreDetailsList = new OfferDetails();
                OfferDetails offerDetails = new OfferDetails();

                // Each helper writes its own property of offerDetails and catches its own
                // exceptions, so one failing leaves only its tile unset while the others are still
                // filled. The Warranty and PolicyProcessor used here are the parameters passed in.
                GetOfferStoreDetailsForDataMigration(centralDataStore, device, warrantyDetails, warrantyList, Warranty, PolicyProcessor, offerDetails);
                GetOfferStoreDetailsForDSS(device, centralDataStore, warrantyDetails, warrantyList, Warranty, PolicyProcessor, offerDetails);
                GetOfferStoreDetailsForDPP(device, warrantyDetails, warrantyList, Warranty, PolicyProcessor, offerDetails);
                GetOfferStoreDetailsForTorritixPremiumService(centralDataStore, PolicyProcessor, warrantyDetails, warrantyList, Warranty, offerDetails);
                GetOfferStoreDetailsForTorritixTradeIn(PolicyProcessor, offerDetails, Warranty, warrantyDetails, device);
                GetOfferStoreDetailsForPartsAccessories(PolicyProcessor, offerDetails);
                // The filled details replace the empty placeholder only after all six helpers have
                // returned.
                offerStoreStatus.OfferStoreDetailsList = offerDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception has occurred to fetch the details in offer page : " + ex.Message);
            }
            return offerStoreStatus;
        }

        #region Offer Store Details For DataMigration
        private void GetOfferStoreDetailsForDataMigration(ICentralDataStore centralDataStore, DeviceDetails device, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList, IWarranty Warranty,
           IPolicyManager PolicyProcessor, OfferDetails offerDetails)
        {
            try
            {
                // The device's end-of-life value is passed as text for the DSS eligibility check
                // inside the entitlement lookup.
                MigrationEntitlementDetails migrationEntitlementInfo = GetDataMigrationEntitlement(centralDataStore, device.SystemEndOfLife.ToString(), warrantyDetails, warrantyList, Warranty, PolicyProcessor);
                // Maps the entitlement onto the tile: migration feature visibility decides whether
                // the tile shows, and an active, unexpired subscription counts as already
                // purchased.
                OfferStoreDetails dataMigrationDetails = new()
                {
                    ShowServiceOfferTile = migrationEntitlementInfo.ShowDataMigrationFeature,
                    PurchaseDate = migrationEntitlementInfo.PurchaseDate,
                    IsServiceAlreadyPurchased = migrationEntitlementInfo.IsMigrationEnabled,
                    ExpiresOn = migrationEntitlementInfo.ExpiryDate
                };
                offerDetails.TorritixDataMigration = dataMigrationDetails;
                Logger.Info($" Torritix Data Migration expires on {dataMigrationDetails.ExpiresOn}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting Offer Store Details For Data Migration : " + ex.Message);
            }
        }

        /// <summary>
        /// To get the migration entitlement info
        /// </summary>
        ///<param name="centralDataStore"></param>
        /// <param name="endOfLifeTimeStamp"></param>
        /// <param name="warranty"></param>
        /// <param name="warrantyList"></param>
        /// <param name="Warranty"></param>
        /// <param name="PolicyProcessor"></param>
        public MigrationEntitlementDetails GetDataMigrationEntitlement(ICentralDataStore centralDataStore, string endOfLifeTimeStamp, WarrantyDetails warranty, List<WarrantyDetails> warrantyList,
            IWarranty Warranty, IPolicyManager PolicyProcessor)
        {
            Logger.Info("Get Data Migration Entitlement details");
            // Whatever fields were set before an exception are still returned, since the catch
            // does not replace the object.
            MigrationEntitlementDetails entitlementDetails = new();
            try
            {
                bool showDssBanner = false;
                Logger.Debug("Check If Data Migration Feature is available");
                // The DataMigration policy state is stored on the result and also passed on to
                // gate both migration banners.
                bool dataMigrationFeatureVisiblity = PolicyProcessor.GetFeatureStateAsync(EFeatureName.DataMigration, DomainModel.ELaunchContext.UI).GetAsyncResult();
                entitlementDetails.ShowDataMigrationFeature = dataMigrationFeatureVisiblity;
                // Subscription and activity fields come from the CDM lookup; the result is
                // reassigned from its return value.
                entitlementDetails = GetEntitlementDetailsForCDM(entitlementDetails, dataMigrationFeatureVisiblity, centralDataStore, Warranty);
                // TryParse leaves showDssBanner false when the setting is missing or not a valid
                // boolean.
                bool.TryParse(centralDataStore.GetAppSettingsValueAsync(EAppSetting.DssOfferVisibility).GetAsyncResult(), out showDssBanner);
                entitlementDetails.IsDSSUpgradeEligible = Warranty.DSSVisibilityAsync(PolicyProcessor, endOfLifeTimeStamp, warranty, warrantyList).GetAsyncResult();
                // The DSS banner shows only when the device is eligible and the DssOfferVisibility
                // setting is not "true". For example, eligible with the setting "True" gives
                // false, and eligible with the setting missing gives true.
                entitlementDetails.DSSBanner = !showDssBanner && entitlementDetails.IsDSSUpgradeEligible;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading CDM Subscription and activity Details : " + ex.Message);
            }
            return entitlementDetails;
        }
        private MigrationEntitlementDetails GetEntitlementDetailsForCDM(MigrationEntitlementDetails entitlementDetails, bool dataMigrationFeatureVisiblity, ICentralDataStore centralDataStore, IWarranty Warranty)
        {
            // Both the subscription and the activity history are read up front, whether or not
            // they are used later.
            var cdmSubscriptionDetails = Warranty.GetCDMSubscriptionDetailsAsync().GetAsyncResult();
            var cdmActivityDetails = centralDataStore.GetCDMActivityDetailsAsync().GetAsyncResult();

            if (cdmSubscriptionDetails != null)
            {
                // Only dates are compared, so the subscription is still current on its end date
                // and counts as expired from the next day.
                if (DateTime.Now.Date > cdmSubscriptionDetails.EndDate.Date)
                {
                    entitlementDetails.IsExpired = true;
                }
            }

            // A missing or expired subscription returns the object with none of the migration,
            // banner or date fields set.
            if (cdmSubscriptionDetails != null && !entitlementDetails.IsExpired)
            {
                SetMigrationStatus(cdmActivityDetails, ref entitlementDetails);
                // The incomplete-migration banner takes precedence: the new-migration banner is
                // worked out only when the last migration is not shown as failed or cancelled.
                entitlementDetails.IsLastMigrationIncomplete = dataMigrationFeatureVisiblity && ShowLastMigrationCancelledBanner(cdmSubscriptionDetails, cdmActivityDetails, centralDataStore);
                if (!entitlementDetails.IsLastMigrationIncomplete)
                {
                    entitlementDetails.ShowMigrationBanner = dataMigrationFeatureVisiblity && ShowDataMigrationBanner(cdmSubscriptionDetails, centralDataStore);
                }
                // Start and end dates become the tile's purchase and expiry dates, and
                // IsMigrationEnabled marks the service as purchased.
                entitlementDetails.PurchaseDate = cdmSubscriptionDetails.StartDate;
                entitlementDetails.IsMigrationEnabled = true;
                entitlementDetails.ExpiryDate = cdmSubscriptionDetails.EndDate;
            }
            return entitlementDetails;
        }

        private static void SetMigrationStatus(List<CdmDataMigration> cdmActivityDetails, ref MigrationEntitlementDetails migrationEntitlementDetails)
        {
            // A null or empty history leaves every status field unchanged.
            if (cdmActivityDetails != null && cdmActivityDetails.Any())
            {
                // True when any record has the all-components-completed status; the sort has no
                // effect on whether such a record is found.
                if (cdmActivityDetails.OrderByDescending(m => m.EndDate).FirstOrDefault(x => x.MigrationStatus == ECdmReqMsg.StatusAllComponentCompleted) != null)
                {
                    migrationEntitlementDetails.IsMigrationCompleted = true;
                }

                // Set only when at least two migrations completed.
                if (cdmActivityDetails.Count(x => x.MigrationStatus == ECdmReqMsg.StatusAllComponentCompleted) > 1)
                {
                    migrationEntitlementDetails.IsMultipleMigrationCompleted = true;
                }

                // Id of the most recent migration, by EndDate, that finished as completed, failed
                // or cancelled; null when no record has one of those statuses.
                migrationEntitlementDetails.MigrationId = cdmActivityDetails.Where(x => x.MigrationStatus == ECdmReqMsg.StatusAllComponentCompleted || x.MigrationStatus == ECdmReqMsg.StatusFailed || x.MigrationStatus == ECdmReqMsg.MigrationCancelled).OrderByDescending(m => m.EndDate)
                      .FirstOrDefault()?.Id;
            }
        }

        private bool ShowDataMigrationBanner(CdmSubcription cdmSubscriptionDetails, ICentralDataStore centralDataStore)
        {
            try
            {
                bool isNewMigrationBannerDisabled = false;
                bool.TryParse(centralDataStore.GetAppSettingsValueAsync(EAppSetting.DataMigrationNewMigrationDisabled).GetAsyncResult(), out isNewMigrationBannerDisabled);

                // The banner shows while the current time is at or before 28 days after the
                // subscription start and the disable setting is not true. For example, a
                // subscription started 10 days ago shows it, and one started 30 days ago does not.
                return !(DateTime.Now > cdmSubscriptionDetails?.StartDate.AddDays(28) || isNewMigrationBannerDisabled);
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred in New Migration Banner :" + ex.Message);
                return false;
            }
        }

        private bool ShowLastMigrationCancelledBanner(CdmSubcription cdmSubscriptionDetails, List<CdmDataMigration> cdmActivityDetails, ICentralDataStore centralDataStore)
        {
            try
            {
                bool isMigrationCancelledBannerDisabled = false;
                // Looks only at the latest record by EndDate; see
                // IsLastMigrationCancelledOrFailure.
                bool isLastMigrationFailedOrCancelled = IsLastMigrationCancelledOrFailure(cdmActivityDetails);
                bool.TryParse(centralDataStore.GetAppSettingsValueAsync(EAppSetting.DataMigrationMigrationCancelledDisabled).GetAsyncResult(), out isMigrationCancelledBannerDisabled);
                // Hidden once today's date is past the subscription end date or when the cancelled
                // banner is disabled; otherwise it shows exactly when the last migration failed or
                // was cancelled.
                return (DateTime.Now.Date > cdmSubscriptionDetails?.EndDate.Date || isMigrationCancelledBannerDisabled) ? false : isLastMigrationFailedOrCancelled;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred in Last Migration Incomplete Banner :" + ex.Message);
                return false;
            }
        }

        private static bool IsLastMigrationCancelledOrFailure(List<CdmDataMigration> cdmActivityDetails)
        {
            bool isLastMigrationFailedOrCancelled = false;
            if (cdmActivityDetails != null && cdmActivityDetails.Any())
            {
                // The latest record by EndDate is taken whatever its status, so a newer completed
                // run hides an older failure.
                CdmDataMigration? lastmigration = cdmActivityDetails.OrderByDescending(d => d.EndDate).FirstOrDefault();
                isLastMigrationFailedOrCancelled = lastmigration != null && (lastmigration.MigrationStatus == ECdmReqMsg.StatusFailed || lastmigration.MigrationStatus == ECdmReqMsg.MigrationCancelled);
            }
            return isLastMigrationFailedOrCancelled;
        }

        #endregion Offer Store Details For DataMigration


        #region Offer Store Details For DSS
        /// <summary>
        /// For sending Software Support Notification in response
        /// </summary>
        /// <returns></returns>
        private void GetOfferStoreDetailsForDSS(DeviceDetails Device, ICentralDataStore centralDataStore, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList,
            IWarranty Warranty, IPolicyManager PolicyProcessor, OfferDetails offerDetails)
        {
            OfferStoreDetails DSSnotificationDetails = new();
            try
            {
                // The active DSS subscription is read for every model, though only consumer models
                // use it.
                DssSubscription dssDetails = Warranty.GetActiveDSSSubscriptionAsync().GetAsyncResult();
                // Tile visibility is worked out only for consumer models. There, an active
                // subscription forces the tile on and supplies its dates, even when
                // DSSVisibilityCheckForOfferStore returned false. For other models the visibility,
                // purchase date and expiry stay at their initial values.
                if (Device.Model.IsConsumerLob())
                {
                    DSSnotificationDetails.ShowServiceOfferTile = DSSVisibilityCheckForOfferStore(centralDataStore, warrantyList, warrantyDetails, PolicyProcessor);

                    if (dssDetails != null)
                    {
                        DSSnotificationDetails.ShowServiceOfferTile = true;
                        DSSnotificationDetails.PurchaseDate = dssDetails.StartDate;
                        DSSnotificationDetails.ExpiresOn = dssDetails.EndDate;
                        Logger.Info($" DSS expires on {DSSnotificationDetails.ExpiresOn}");
                    }
                }
                // The purchased flag is worked out for every model from the warranty list,
                // separately from the subscription fetched above.
                DSSnotificationDetails.IsServiceAlreadyPurchased = IsFeaturePurchased(EOfferStoreDetails.DSS, warrantyList, warrantyDetails);
                offerDetails.TorritixSoftwareSupport = DSSnotificationDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting Offer Store Details For DSS : " + ex.Message);
            }
        }

        /// <summary>
        /// To check whether the service is purchased or not
        /// </summary>
        /// <param name="eOfferStoreDetails"></param>
        /// <param name="warrantyList"></param>
        /// <param name="warrantyDetails"></param>
        /// <returns></returns>
        private static bool IsFeaturePurchased(EOfferStoreDetails eOfferStoreDetails, List<WarrantyDetails> warrantyList, WarrantyDetails warrantyDetails)
        {
            bool isServiceAlreadyPurchased = false;
            if (eOfferStoreDetails == EOfferStoreDetails.DSS)
            {
                // DSS counts as purchased when the list has a DSS entry that has not expired and
                // whose StatusDescription is "Active" in any letter case. A null list gives false
                // through the ?. operator.
                if (warrantyList?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.DSS.ToString() && x.ExpiryDate >= DateTime.Now && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase)) != null)
                {
                    isServiceAlreadyPurchased = true;
                }
            }
            else if (eOfferStoreDetails == EOfferStoreDetails.TorritixPrivacyProtection)
            {
                isServiceAlreadyPurchased = OfferStoreDetailsForTorritixPrivacyProtection(warrantyList);
            }
            else if (eOfferStoreDetails == EOfferStoreDetails.TorritixPremiumService)
            {
                // Premium service counts as purchased when the current warranty is Active or
                // AboutToExpire; a null warranty gives false.
                if (warrantyDetails != null && (warrantyDetails.Status == EWarrantyStatus.Active || warrantyDetails.Status == EWarrantyStatus.AboutToExpire))
                {
                    isServiceAlreadyPurchased = true;
                }
            }
            else
            {
                // Offer types without a rule of their own always count as not purchased.
                isServiceAlreadyPurchased = false;
            }
            return isServiceAlreadyPurchased;
        }

        /// <summary>
        /// To get Torritix Privacy Protection entitlement information
        /// </summary>
        /// <returns></returns>
        private static bool OfferStoreDetailsForTorritixPrivacyProtection(List<WarrantyDetails> entitlementDetails)
        {
            bool isServiceAlreadyPurchased = false;
            // Each lookup needs the given service level code, an unexpired date and an "Active"
            // status. A null list leaves all three null.
            WarrantyDetails? torritixPrivacyEntitlementTypeDetails = entitlementDetails?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.DEN.ToString() && x.ExpiryDate >= DateTime.Now && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));
            WarrantyDetails? prosupportEntitlementTypeDetails = entitlementDetails?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.GLDSP.ToString() && x.ExpiryDate >= DateTime.Now && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));
            WarrantyDetails? prosupportPlusEntitlementTypeDetails = entitlementDetails?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.PSPPENG.ToString() && x.ExpiryDate >= DateTime.Now && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));

            // Privacy protection counts as purchased with an active DEN entry on its own, or with
            // active GLDSP and PSPPENG entries together; either of those two alone is not enough.
            if (torritixPrivacyEntitlementTypeDetails != null || (prosupportEntitlementTypeDetails != null && prosupportPlusEntitlementTypeDetails != null))
            {
                isServiceAlreadyPurchased = true;
            }
            return isServiceAlreadyPurchased;
        }
        private bool DSSVisibilityCheckForOfferStore(ICentralDataStore centralDataStore, List<WarrantyDetails> warrantyList, WarrantyDetails warrantyDetails, IPolicyManager PolicyProcessor)
        {
            var result = false;
            try
            {
                // An existing active DSS entry shows the tile at once, skipping the region and
                // end-of-life rules.
                if (warrantyList?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.DSS.ToString() && x.ExpiryDate >= DateTime.Now &&
                        x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase)) != null)
                {
                    result = true;
                    return result;
                }

                // Otherwise visibility depends on region, end of life and warranty. An exception
                // in either step is logged and leaves false.
                result = RegionAndModelForNonDSS(centralDataStore, warrantyList, warrantyDetails, PolicyProcessor);
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred while showing DSS Tile in SA Offer Page. Error is:  " + ex.Message);
            }
            return result;
        }

        private static bool RegionAndModelForNonDSS(ICentralDataStore centralDataStore, List<WarrantyDetails> warrantyList, WarrantyDetails warrantyDetails, IPolicyManager PolicyProcessor)
        {
            bool isProSupportOrPrimumSupport = false;
            // Outside the PlusEntitledRegion feature the tile stays hidden for devices without
            // DSS.
            if (PolicyProcessor.GetFeatureStateAsync(EFeatureName.PlusEntitledRegion, ELaunchContext.UI).GetAsyncResult())
            {
                string systemEndOfLife = centralDataStore.GetDeviceDetailsAsync().GetAsyncResult().SystemEndOfLife.ToString();
                // An empty end-of-life value becomes DateTime.MinValue, which CheckDSSTitle treats
                // as unknown and answers with false.
                DateTime dtEOLDate = !string.IsNullOrEmpty(systemEndOfLife) ? Convert.ToInt64(systemEndOfLife).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue;
                isProSupportOrPrimumSupport = CheckDSSTitle(warrantyList, warrantyDetails, dtEOLDate);
            }
            return isProSupportOrPrimumSupport;
        }
        private static bool CheckDSSTitle(List<WarrantyDetails> warrantyList, WarrantyDetails warrantyDetails, DateTime dtEOLDate)
        {
            bool isProSupportOrPrimumSupport = false;
            // The earliest StartDate across the whole warranty list, of any service level, is used
            // as the reference start. An empty or null list gives DateTime.MinValue.
            DateTime dtProsupportOrPlusSupportStartDate = (warrantyList != null && warrantyList.Any()) ? warrantyList.OrderBy(e => Convert.ToDateTime(e.StartDate)).Select(s => Convert.ToDateTime(s.StartDate)).FirstOrDefault() : DateTime.MinValue;
            // From 30 days before end of life onward, the tile shows only if the earliest warranty
            // start is less than 2891 days ago. For example, end of life in 10 days with the
            // earliest start 1000 days ago gives true.
            if (dtEOLDate.Date != DateTime.MinValue.Date && DateTime.Now.Date > dtEOLDate.Date.AddDays(-30))
            {
                if (dtProsupportOrPlusSupportStartDate.Date != DateTime.MinValue.Date && DateTime.Now.Date < dtProsupportOrPlusSupportStartDate.Date.AddDays(2891))
                {
                    isProSupportOrPrimumSupport = true;
                }
            }
            else if (dtEOLDate.Date != DateTime.MinValue.Date && DateTime.Now.Date < dtEOLDate.Date.AddDays(-30)
                && (warrantyDetails?.Status == EWarrantyStatus.NoWarranty || warrantyDetails?.Status == EWarrantyStatus.Expired || warrantyDetails?.Status == EWarrantyStatus.Basic))
            {
                // More than 30 days before end of life, the tile shows when the current warranty
                // is NoWarranty, Expired or Basic. For example, end of life in 100 days with an
                // Expired warranty gives true.
                isProSupportOrPrimumSupport = true;
            }
            else
            {
                // Also reached when today is exactly 30 days before end of life, since neither
                // comparison is strict enough to include that day, and when the end-of-life date
                // is unknown.
                isProSupportOrPrimumSupport = false;
            }
            return isProSupportOrPrimumSupport;
        }

        #endregion Offer Store Details For DSS


        #region Offer Store Details For Torritix Privacy Protection
        /// <summary>
        /// To get offer store details for Torritix privacy protection
        /// </summary>
        /// <returns></returns>
        private void GetOfferStoreDetailsForDPP(DeviceDetails deviceDetails, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList,
            IWarranty Warranty, IPolicyManager PolicyProcessor, OfferDetails offerDetails)
        {
            OfferStoreDetails DPPnotificationDetails = new OfferStoreDetails();
            try
            {
                // Tile visibility is worked out only for consumer models; the dates and purchased
                // flag below are filled for every model.
                if (deviceDetails.Model.IsConsumerLob())
                {
                    DPPnotificationDetails.ShowServiceOfferTile = Warranty.TorritixPrivacyProtectionVisibilityAsync(PolicyProcessor, warrantyList).GetAsyncResult();
                }
                // The purchase date comes from the first active, unexpired DEN, GLDSP or PSPPENG
                // entry, or DateTime.MinValue if none exists.
                DPPnotificationDetails.PurchaseDate = GetWarrantyPurchasedDateForTorritixPrivacyProtection(warrantyList);
                DPPnotificationDetails.IsServiceAlreadyPurchased = IsFeaturePurchased(EOfferStoreDetails.TorritixPrivacyProtection, warrantyList, warrantyDetails);
                DPPnotificationDetails.ExpiresOn = GetWarrantyExpiryDateForTorritixPrivacyProtection(warrantyList);
                offerDetails.TorritixPrivacyProtection = DPPnotificationDetails;
                Logger.Info($" DPP expires on {DPPnotificationDetails.ExpiresOn}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting Offer Store Details For DPP : " + ex.Message);
            }
        }

        /// <summary>
        /// To get the warranty expiry date for Torritix Privacy Protection
        /// </summary>
        /// <param name="warrantyList"></param>
        /// <returns></returns>
        private static DateTime GetWarrantyExpiryDateForTorritixPrivacyProtection(List<WarrantyDetails> warrantyList)
        {
            DateTime expiryDate = DateTime.MinValue;
            // Matches on service level code and "Active" status only. The purchase-date lookup
            // also requires an unexpired ExpiryDate, so the two may pick different entries from
            // the same list.
            WarrantyDetails? warrantyDetails = warrantyList?.FirstOrDefault(x => (x.ServiceLevelCode == EExclusiveEntitlementType.DEN.ToString()
               || x.ServiceLevelCode == EExclusiveEntitlementType.GLDSP.ToString() || x.ServiceLevelCode == EExclusiveEntitlementType.PSPPENG.ToString())
               && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));

            if (warrantyDetails != null)
            {
                expiryDate = warrantyDetails.ExpiryDate;
            }
            return expiryDate;
        }

        /// <summary>
        /// To get the warranty purchase date for Torritix Privacy Protection
        /// </summary>
        /// <param name="warrantyList"></param>
        /// <returns></returns>
        private static DateTime GetWarrantyPurchasedDateForTorritixPrivacyProtection(List<WarrantyDetails> warrantyList)
        {
            DateTime startDate = DateTime.MinValue;
            // The first entry in list order wins when several codes match.
            WarrantyDetails? warrantyDetails = warrantyList?.FirstOrDefault(x => (x.ServiceLevelCode == EExclusiveEntitlementType.DEN.ToString() ||
            x.ServiceLevelCode == EExclusiveEntitlementType.GLDSP.ToString() || x.ServiceLevelCode == EExclusiveEntitlementType.PSPPENG.ToString())
            && x.ExpiryDate >= DateTime.Now && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));

            if (warrantyDetails != null)
            {
                startDate = warrantyDetails.StartDate;
            }
            return startDate;
        }

        #endregion Offer Store Details For Torritix Privacy Protection


        #region Offer Store Details For Torritix Premium Support
        /// <summary>
        /// For sending Torritix Premium Service in response
        /// </summary>
        /// <returns></returns>
        private void GetOfferStoreDetailsForTorritixPremiumService(ICentralDataStore centralDataStore, IPolicyManager PolicyProcessor,
            WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList, IWarranty Warranty, OfferDetails offerDetails)
        {
            OfferStoreDetails DPSnotificationDetails = new();
            try
            {
                // A null warranty leaves the tile flag at its initial value and skips both
                // visibility rules.
                if (warrantyDetails != null)
                {
                    // NoWarranty turns the tile off, but the end-of-life rule right after can turn
                    // it back on.
                    if (warrantyDetails.Status == EWarrantyStatus.NoWarranty)
                    {
                        DPSnotificationDetails.ShowServiceOfferTile = false;
                    }

                    // At least 30 days of remaining system life shows the tile whatever the
                    // warranty status. For example, 45 days left gives 15, which is at least 0, so
                    // the tile shows; with 20 days left the flag keeps its earlier value.
                    if (centralDataStore.GetSystemEndOfLifeRemainingDaysAsync().GetAsyncResult() - 30 >= 0)
                    {
                        DPSnotificationDetails.ShowServiceOfferTile = true;
                    }
                }
                // Purchase and expiry dates are filled only for Active or AboutToExpire
                // warranties; in every other case they are DateTime.MinValue.
                DPSnotificationDetails.PurchaseDate = GetWarrantyPurchasedDateForPlusUser(warrantyDetails);
                DPSnotificationDetails.IsServiceAlreadyPurchased = IsFeaturePurchased(EOfferStoreDetails.TorritixPremiumService, warrantyList, warrantyDetails);
                // Advanced exchange follows the policy feature alone.
                DPSnotificationDetails.AdvancedExchange = PolicyProcessor.GetFeatureStateAsync(EFeatureName.EnableDSSAdvancedExchange, ELaunchContext.UI).GetAsyncResult();
                DPSnotificationDetails.ExpiresOn = GetWarrantyExpiryDateForPlusUser(warrantyDetails);
                // For an expired or absent warranty, the status of the warranty held before expiry
                // is passed as text; it is null when there is none.
                if (warrantyDetails != null && (warrantyDetails.Status == EWarrantyStatus.Expired || warrantyDetails.Status == EWarrantyStatus.NoWarranty))
                {
                    DPSnotificationDetails.ExpiredWarrantyEntitlement = Warranty.GetWarrantyDetailsBeforeExpiryAsync().GetAsyncResult()?.Status.ToString();
                }
                offerDetails.TorritixPremiumService = DPSnotificationDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting Offer Store Details For Torritix Premium service : " + ex.Message);
            }
        }

        /// <summary>
        /// To get the warranty expiry date for Plus user
        /// </summary>
        /// <param name="warrantyDetails"></param>
        /// <returns></returns>
        private static DateTime GetWarrantyExpiryDateForPlusUser(WarrantyDetails warrantyDetails)
        {
            DateTime expiryDate = DateTime.MinValue;
            if (warrantyDetails != null)
            {
                // Statuses other than Active and AboutToExpire, and a null warranty, leave
                // DateTime.MinValue.
                if (warrantyDetails.Status == EWarrantyStatus.Active || warrantyDetails.Status == EWarrantyStatus.AboutToExpire)
                {
                    expiryDate = warrantyDetails.ExpiryDate;
                }
            }
            return expiryDate;
        }

        /// <summary>
        /// To get the warranty purchase date for Plus user
        /// </summary>
        /// <param name="warrantyDetails"></param>
        /// <returns></returns>
        private static DateTime GetWarrantyPurchasedDateForPlusUser(WarrantyDetails warrantyDetails)
        {
            DateTime startDate = DateTime.MinValue;
            if (warrantyDetails != null)
            {
                if (warrantyDetails.Status == EWarrantyStatus.Active || warrantyDetails.Status == EWarrantyStatus.AboutToExpire)
                {
                    startDate = warrantyDetails.StartDate;
                }
            }
            return startDate;
        }

        #endregion Offer Store Details For Torritix Premium Support


        #region Offer Store Details For Torritix Trade In
        /// <summary>
        /// To get Torritix Trade in notification details
        /// </summary>
        /// <param name="PolicyProcessor"></param>
        /// <param name="offerDetails"></param>
        /// <param name="Warranty"></param>
        /// <param name="warrantyDetails"></param>
        /// <param name="device"></param>
        private void GetOfferStoreDetailsForTorritixTradeIn(IPolicyManager PolicyProcessor, OfferDetails offerDetails, IWarranty Warranty, WarrantyDetails warrantyDetails, DeviceDetails device)
        {
            OfferStoreDetails TorritixTradeIndetails = new OfferStoreDetails();
            try
            {
                // Only visibility is set for trade-in; no dates or purchased flag are filled.
                TorritixTradeIndetails.ShowServiceOfferTile = TorritixTradeInNotificationCheck(PolicyProcessor, device, warrantyDetails, Warranty);
                offerDetails.TorritixTradeIn = TorritixTradeIndetails;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting Offer Store Details For DPP : " + ex.Message);
            }
        }

        /// <summary>To check Torritix Trade in Notification</summary>
        /// <returns>the bool value which tells whether to show the Torritix Trade in notification or not</returns>
        private static bool TorritixTradeInNotificationCheck(IPolicyManager PolicyProcessor, DeviceDetails device, WarrantyDetails warrantyDetails, IWarranty Warranty)
        {
            // With the TradeIn feature off, the offer never shows and no device data is read.
            if (!PolicyProcessor.GetFeatureStateAsync(EFeatureName.TradeIn, ELaunchContext.UI).GetAsyncResult())
            {
                return false;
            }
            // SystemAge is read as a Unix timestamp of the deployment date; zero means unknown,
            // and the offer is not shown.
            var systemAge = device.SystemAge;
            if (systemAge == 0)
            {
                return false;
            }
            DateTime deploymentdate = Convert.ToInt64(device.SystemAge).ConvertToSystemDateTimeFromUnixTimeStamp();
            // Age in years is the day count divided by 365.0. For example, 1500 days gives about
            // 4.11, 1200 days about 3.29, and 900 days about 2.47.
            double years = (DateTime.Now.Date - deploymentdate.Date).TotalDays / 365.0;
            if (years > 0)
            {
                // Four years or more always shows the offer, whatever the warranty.
                if (years >= 4)
                {
                    return true;
                }
                else if (years >= 3 && years < 4)
                {
                    // From three up to four years, the offer shows only for an Expired or
                    // NoWarranty status.
                    return warrantyDetails.Status == EWarrantyStatus.Expired || warrantyDetails.Status == EWarrantyStatus.NoWarranty;
                }
                else if (years > 2 && years <= 3)
                {
                    // Above two and up to three years (exactly 3.0 is taken by the rule above), an
                    // Expired or NoWarranty device qualifies only when it has no active DSS
                    // subscription. Two years or less never qualifies.
                    if (warrantyDetails.Status == EWarrantyStatus.Expired || warrantyDetails.Status == EWarrantyStatus.NoWarranty)
                    {
                        return Warranty.GetActiveDSSSubscriptionAsync().GetAsyncResult() == null;
                    }
                }
            }
            return false;

        }



        #endregion Offer Store Details For Torritix Trade In

        #region Offer Store Details For Parts And Accessories

        /// <summary>
        /// To get Parts and Accessories notification details
        /// </summary>
        /// <param name="PolicyProcessor"></param>
        /// <param name="offerDetails"></param>
        private void GetOfferStoreDetailsForPartsAccessories(IPolicyManager PolicyProcessor, OfferDetails offerDetails)
        {
            OfferStoreDetails partsAccessoriesDetails = new OfferStoreDetails();
            try
            {
                // Parts and accessories visibility follows the policy feature alone.
                partsAccessoriesDetails.ShowServiceOfferTile = PolicyProcessor.GetFeatureStateAsync(EFeatureName.PartsAccessories, ELaunchContext.UI).GetAsyncResult();
                offerDetails.TorritixPartsAndAccessories = partsAccessoriesDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting Offer Store Details For PartsAccessories : " + ex.Message);
            }
        }
        #endregion Offer Store Details For Parts And Accessories

        /// <summary>
        /// To Check Offer store marketing Tile Availablity
        /// </summary>
        /// <param name="offerStoreStatusDetails"></param>
        /// <returns></returns>
        public bool CheckOfferStoreMarketingTileAvalibility(OfferStoreStatusDetails offerStoreStatusDetails)
        {
            bool OfferStoreMarketingTileAvailablity = false;
            try
            {
                // A null details list leaves the result false.
                if (offerStoreStatusDetails.OfferStoreDetailsList != null)
                {
                    // True when any of five tiles is shown; parts and accessories is not
                    // considered. If one of these tile objects is null the access throws, and the
                    // catch returns false.
                    if (offerStoreStatusDetails.OfferStoreDetailsList.TorritixDataMigration.ShowServiceOfferTile || offerStoreStatusDetails.OfferStoreDetailsList.TorritixSoftwareSupport.ShowServiceOfferTile ||
                       offerStoreStatusDetails.OfferStoreDetailsList.TorritixPrivacyProtection.ShowServiceOfferTile || offerStoreStatusDetails.OfferStoreDetailsList.TorritixPremiumService.ShowServiceOfferTile ||
                       offerStoreStatusDetails.OfferStoreDetailsList.TorritixTradeIn.ShowServiceOfferTile)
                    {
                        OfferStoreMarketingTileAvailablity = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to check Offer store marketing tile avaliblility: " + ex.Message);
            }
            return OfferStoreMarketingTileAvailablity;
        }

        private bool ISAnyUpgradeAvailable(DeviceDetails device, WarrantyDetails warranty, List<WarrantyDetails> warrantyList)
        {
            bool result = false;
            // The checks are joined with ||, so the later eligibility calls are not made once an
            // earlier one returns true. This method uses the class's Warranty and
            // PolicyManagerPlugin members, not parameters.
            if (Warranty.DSSVisibilityAsync(PolicyManagerPlugin, device.SystemEndOfLife.ToString(), warranty, warrantyList).GetAsyncResult()
                   || Warranty.TorritixPremiumServiceVisibilityAsync(device.Model, warranty).GetAsyncResult()
                   || Warranty.CheckProSupportPlusUpgradeEligibleAsync(device.Model, warranty).GetAsyncResult())
            {
                result = true;
            }
            return result;
        }
        private bool AvScanSuppressedRegionwarranty(string Model, EWarrantyStatus? expiredwarranty, EWarrantyStatus? warranty)
        {
            try
            {
                // For the suppressed region an AboutToExpire warranty never hides the scan.
                // ProSupport, or Basic on a commercial model, hides it; for an Expired or
                // NoWarranty device the status before expiry decides, using the same list plus
                // AboutToExpire.
                if (warranty != EWarrantyStatus.AboutToExpire)
                {
                    var commercailLob = Model.IsCommercailLob();
                    if (warranty == EWarrantyStatus.ProSupport || (commercailLob && warranty == EWarrantyStatus.Basic))
                    {
                        return true;
                    }

                    if (warranty == EWarrantyStatus.Expired || warranty == EWarrantyStatus.NoWarranty)
                    {
                        Logger.Info("AvScan  SuppressedRegion for expired warranty");
                        if (expiredwarranty == EWarrantyStatus.AboutToExpire || expiredwarranty == EWarrantyStatus.ProSupport || (commercailLob && expiredwarranty == EWarrantyStatus.Basic))
                            return true;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting AVSCan value for Suppressed Region warranty : " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// The EMEA rule mirrors the suppressed-region rule: an Active warranty never hides the
        /// scan; PremiumSupport, or Basic on a consumer model, hides it; and for an Expired or
        /// NoWarranty device a prior status of Active, PremiumSupport or consumer Basic hides it.
        /// Any exception, such as one from a null model, is logged and gives false.
        /// </summary>
        private bool AvScanEMEARegionwarrnaty(string Model, EWarrantyStatus? expiredwarranty, EWarrantyStatus? warranty)
        {
            try
            {
                if (warranty != EWarrantyStatus.Active)
                {
                    var isConsumerLob = Model.IsConsumerLob();
                    if (warranty == EWarrantyStatus.PremiumSupport || (isConsumerLob && warranty == EWarrantyStatus.Basic))
                    {
                        return true;
                    }

                    if (warranty == EWarrantyStatus.Expired || warranty == EWarrantyStatus.NoWarranty)
                    {
                        Logger.Info("AvScan  EMEARegion for expired warrnaty");
                        if (expiredwarranty == EWarrantyStatus.Active || expiredwarranty == EWarrantyStatus.PremiumSupport || (isConsumerLob && expiredwarranty == EWarrantyStatus.Basic))
                            return true;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting AVSCan value for EMEA Region warranty : " + ex.Message);
            }

            return false;
        }
    }
}
