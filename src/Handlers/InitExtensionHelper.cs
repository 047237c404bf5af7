/*
 * Builds the home-page initialization message for the UI: one BaseModel whose
 * MessageHeader.Message dictionary is filled with hardware-tile titles and buttons, software-scan
 * times and states, driver counts, antivirus counts, privilege-based feature flags,
 * feature-mapping info and the environment build. ConstructInitExtensionMessage first loads policy
 * states for the featureNames list into featuresColletion, then runs the Add* steps in a fixed
 * order. Each step reads from the central data store and policy manager plugins resolved through
 * PluginResolver, blocking on their async calls. The response carries the cached 90-day history
 * summary, or zero defaults, at once, while a background task recomputes that summary, stores it
 * in _historySummary and sends it through the message router as a separate SogSummary message.
 * State kept between calls includes the feature states, the last passcode and the cached history
 * summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings;
using Torritix.DordeTor.Client.Plugin.UICore.History;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// The attribute makes platform-compatibility analysis flag calls from code not marked for
    /// Windows. Each instance keeps feature states, the last passcode and the last history summary
    /// between calls, so one call's results can shape the next.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class InitExtensionHelper : IInitExtensionHelper
    {
        #region Private Members

        private readonly Torritix.DordeTor.Client.Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(typeof(InitExtensionHelper));
        private readonly IPluginResolver PluginResolver;
        private readonly IServiceWindowLauncher ServiceWindowLauncher;
        private readonly Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings.IFeatureMappingHelper _featureMappingHelper;
        private readonly IHistoryDetailsHelper _historyDetailsHelper;
        private readonly IUICoreProcessor _uICoreProcessor;
        private readonly IRegistryUtility _registryUtility;
        /// <summary>
        /// Null until a summary is first needed. AddHistorySummary stores zero defaults here when
        /// it is still null, and every run of Get90DaysHistorySummary replaces it. An init message
        /// therefore carries the summary from an earlier computation, not the one being started
        /// alongside it.
        /// </summary>
        private Torritix.DordeTor.Client.DomainModel.HistorySummary _historySummary = null;
        /// <summary>
        /// Used together with InvariantCulture, so the separators stay '/' whatever the user's
        /// culture; months and days are always two digits and years four.
        /// </summary>
        private const string LastScanTimeFormat = "MM/dd/yyyy";
        /// <summary>
        /// Last passcode seen in a request. GetFeaturesBasedOnPriviliges reuses it when called with
        /// a null request and clears it when a non-null request lacks one.
        /// </summary>
        private string _Passcode = string.Empty;
        /// <summary>
        /// Policy states for featureNames, loaded once per ConstructInitExtensionMessage call.
        /// GetFeatureState reads only from this, so it must be loaded before AddFeatureMappingInfo
        /// runs.
        /// </summary>
        private IEnumerable<Torritix.DordeTor.Client.DomainModel.DordeTorFeatures> featuresColletion { get; set; }
        /// <summary>
        /// Set by AddFeaturesBasedOnPrivilegeDetails and then read by IsAllTilesDisabled, so that
        /// order must hold.
        /// </summary>
        private FeaturesBasedOnPrivilege featuresBasedOnPrivilege { get; set; }
        /// <summary>
        /// Every feature this class passes to GetFeatureState is in this list; a feature missing
        /// here would be looked up in featuresColletion without having been fetched. FixNow,
        /// ManualCase and the registry-gated feature checked in AddMyTorritix are queried from the
        /// policy manager directly instead.
        /// </summary>
        readonly IList<Torritix.DordeTor.Client.DomainModel.EFeatureName> featureNames = new List<Torritix.DordeTor.Client.DomainModel.EFeatureName>()
        {
            Torritix.DordeTor.Client.DomainModel.EFeatureName.Downloads,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.HardwareScan,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.CleanFiles,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.PCTuneUp,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.NetworkOptimization,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.AntivirusScan,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.Help,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.Registration,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.TTI,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.ContactOption,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.TTK,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.Warranty,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.SetupMyPC,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.OpenSupportRequest,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.UploadLogs,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.UploadLogFiles,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.DownloadsSystemSupport,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.Bsod,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.SystemInformation,
            Torritix.DordeTor.Client.DomainModel.EFeatureName.Pendo
        };
        #endregion

        #region Public Members

        public IUIDataAccess DataAccess { get; set; }


        /// <summary>
        /// Only stores the injected services; the data store and policy manager plugins are not
        /// resolved here but looked up on each use through the properties below.
        /// </summary>
        public InitExtensionHelper(IPluginResolver pluginResolver,
            IServiceWindowLauncher serviceWindowLauncher,
            IFeatureMappingHelper featureMappingHelper,
            IHistoryDetailsHelper historyDetailsHelper,
            IUICoreProcessor uICoreProcessor,
            IUIDataAccess dataAccess,
            IRegistryUtility regUtility)
        {
            PluginResolver = pluginResolver;
            ServiceWindowLauncher = serviceWindowLauncher;
            _featureMappingHelper = featureMappingHelper;
            _historyDetailsHelper = historyDetailsHelper;
            _uICoreProcessor = uICoreProcessor;
            DataAccess = dataAccess;
            _registryUtility = regUtility;
        }

        /// <summary>
        /// Resolved again on every access, so each use makes a fresh resolver call; the 'as' cast
        /// yields null if the resolved plugin is not an ICentralDataStore.
        /// </summary>
        private ICentralDataStore CentralDataStorePlugin
        {
            get { return PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore; }
        }

        /// <summary>
        /// Resolved on every access like the data store; the 'as' cast yields null if the resolved
        /// plugin is not an IPolicyManager.
        /// </summary>
        private IPolicyManager PolicyManagerPlugin
        {
            get { return PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager; }
        }

        /// <summary>
        /// Order matters: feature states must be loaded before the privilege flags are built, and
        /// AddTilesDetails must add PrimaryButton before AddFeatureMappingInfo, which may overwrite
        /// it with null. Each key is added with Dictionary.Add, so a key added twice would throw
        /// ArgumentException. flowStatus and isRunAll only shape the hardware tile, while request
        /// supplies the passcode for the temporary admin checks.
        /// </summary>
        public BaseModel ConstructInitExtensionMessage(IMessageRouterManager messageRouter, AlertFlowStatus flowStatus = null, bool isRunAll = false, BaseModel request = null)
        {
            // The Message dictionary starts empty; each Add* step below writes its own keys into
            // it.
            BaseModel response = new BaseModel()
            {
                MessageHeader = new MessageHeader()
                {
                    Message = new Dictionary<string, object>()
                }
            };
            var features = FeatureMappings.FeatureMappingHelper.PrepareRequiredFeaturesList(featureNames);
            // Blocks on the async policy call. ConfigureAwait(false) keeps the continuation off
            // any captured synchronization context, which lowers the risk of a deadlock while
            // waiting synchronously.
            featuresColletion = PolicyManagerPlugin.GetFeatureStateAsync(features).ConfigureAwait(false).GetAwaiter().GetResult();

            // The warranty fetched here is passed on to AddTilesDetails for the hardware subtitle,
            // so it is read once per message.
            var warranty = AddPrivacyAndWarrantySubscriptionDetails(response);

            AddTilesDetails(response, request, warranty, isRunAll, flowStatus);

            AddHWDetails(response);

            AddSREDetails(response);

            AddDriverDetails(response);

            // Sends whatever summary an earlier run cached, or zero defaults, not the one the task
            // below is about to compute.
            AddHistorySummary(response);

            AddFeatureMappingInfo(response, request);

            AddEnvironmentType(response);

            // Fire-and-forget: the task is discarded and the response returns without waiting. The
            // task recomputes the 90-day summary and sends it as its own message. Data-read
            // exceptions are caught inside the summary method, but an exception while building or
            // sending the message stays in the discarded task.
            _ = Task.Run(() =>
            {
                Get90DaysHistorySummary(messageRouter);
            });
            return response;
        }

        private void AddEnvironmentType(BaseModel response)
        {
            // installDetails may be null, in which case EnvironmentType is sent as null.
            var installDetails = CentralDataStorePlugin.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            string environmentType = installDetails?.Build;
            response.MessageHeader.Message.Add("EnvironmentType", environmentType);
        }

        private bool AddMyTorritix()
        {
            try
            {
                string myTorritixInstallVersion = "";

                myTorritixInstallVersion = _registryUtility.GetPropertyValue("InstallVersion", "SOFTWARE\\Torritix\\MyTorritix\\Components");

                // MyTorritix is offered only when policy enables it and the registry holds a
                // non-blank install version. Any exception yields false.
                if (PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.MyTorritix, ELaunchContext.UI, null).ConfigureAwait(false).GetAwaiter().GetResult() && !string.IsNullOrWhiteSpace(myTorritixInstallVersion))
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured in AddMyTorritix : " + ex.Message);
            }

            return false;
        }

        private WarrantyDetails AddPrivacyAndWarrantySubscriptionDetails(BaseModel response)
        {
            // The null-conditional calls give a null warranty and a null setting when the data
            // store cannot be resolved; SubscriptionEnabled is then false.
            var warranty = CentralDataStorePlugin?.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            var telemetryEncryptionStatus = CentralDataStorePlugin?.GetAppSettingsValueAsync(EAppSetting.EnableEncryptTelemetryData)
                                                                   .ConfigureAwait(false).GetAwaiter().GetResult();

            var subscriptionEnabled = warranty != null ? warranty.SubscriptionEnabled : false;

            response.MessageHeader.Message.Add("SubscriptionEnabled", subscriptionEnabled);
            // Privacy is true when the encryption setting is empty or parses to true.
            // Convert.ToBoolean accepts only 'True' or 'False' in any letter case, surrounding
            // spaces allowed, so other text throws FormatException here.
            response.MessageHeader.Message.Add("Privacy", string.IsNullOrEmpty(telemetryEncryptionStatus) || Convert.ToBoolean(telemetryEncryptionStatus));
            return warranty;
        }

        private void AddHistorySummary(BaseModel response)
        {
            // When no summary has been computed yet, zero placeholders are cached, and later calls
            // reuse that object until a computed summary replaces it.
            if (_historySummary == null)
            {
                _historySummary = GetDefaultValuesForSOGSummary();
            }
            response.MessageHeader.Message.Add("HistorySummary", _historySummary);
        }

        private void AddFeatureMappingInfo(BaseModel response, BaseModel request)
        {
            // The privilege flags go into the response before UpdateFeatureMappingInfo runs, so
            // that helper receives a response that already holds them.
            AddFeaturesBasedOnPrivilegeDetails(response, request);
            _featureMappingHelper.UpdateFeatureMappingInfo(response, FeaturePage.Init);
        }

        private void AddFeaturesBasedOnPrivilegeDetails(BaseModel response, BaseModel request)
        {
            // Also updates _Passcode as a side effect; see GetFeaturesBasedOnPriviliges.
            featuresBasedOnPrivilege = GetFeaturesBasedOnPriviliges(request);
            if (IsAllTilesDisabled())
            {
                // Uses the indexer rather than Add because AddTilesDetails already put
                // PrimaryButton in the dictionary; the indexer replaces that value with null.
                response.MessageHeader.Message["PrimaryButton"] = null;
            }
            featuresBasedOnPrivilege.IsCommercial = IsCommercial();

            response.MessageHeader.Message.Add("FeaturesBasedOnPrivilege", featuresBasedOnPrivilege);
        }

        private bool IsAllTilesDisabled()
        {
            try
            {
                // True only when all five tile flags are false and the user is not an admin,
                // either directly or through a temporary admin session. For example, a standard
                // user with every tile disabled by policy gets no primary button, while the same
                // user with CleanFiles enabled keeps it.
                if (!featuresBasedOnPrivilege.GetDriversAndDownloads && !featuresBasedOnPrivilege.CleanFiles && !featuresBasedOnPrivilege.OptimizeNetwork &&
                    !featuresBasedOnPrivilege.TunePerformance && !featuresBasedOnPrivilege.VirusMalware && !featuresBasedOnPrivilege.IsAdmin)
                {
                    Logger.Debug("All tiles are disabled and isNonAdmin so disabling PrimaryButton");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured in isAllTilesDisabled : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Passcode handling has three cases. A request carrying PassCode stores it. A null request
        /// with a stored passcode gets a new request carrying it, so the temporary admin checks
        /// below still see it. Any other request, and a null request with nothing stored, clears
        /// the stored value. Example: call 1 with PassCode 'x' stores it, call 2 with null reuses
        /// it, and call 3 with a request lacking PassCode clears it.
        /// </summary>
        private FeaturesBasedOnPrivilege GetFeaturesBasedOnPriviliges(BaseModel request)
        {
            Logger.Info(">> GetFeaturesBasedOnPriviliges");

            if (request?.MessageHeader?.Message?.ContainsKey("PassCode") == true)
            {
                _Passcode = request == null ? null : request.MessageHeader.Message["PassCode"].ToString();
            }
            else if (!string.IsNullOrEmpty(_Passcode) && request == null)
            {
                request = new BaseModel() { MessageHeader = new MessageHeader() { Message = new Dictionary<string, object>() } };
                request?.MessageHeader?.Message?.TryAdd("PassCode", _Passcode);
            }
            else
            {
                _Passcode = string.Empty;
            }

            // Most flags are plain policy states. Hardware scan, component scan and BSOD also need
            // either a valid temporary admin session for their own page or the IT-admin preference
            // for HardwareScan; when the policy state is false the extra checks are skipped.
            // Several flags reuse another feature's state, for example InternetIssues follows
            // NetworkOptimization and StorageSpace follows CleanFiles. IsAdmin is true for real
            // administrators and otherwise depends on a TakeAdminRights temporary session.
            var featuresBasedOnPrivilege = new FeaturesBasedOnPrivilege()
            {
                GetDriversAndDownloads = GetFeatureState(EFeatureName.Downloads),
                GetDriversAndDownloadsSystemSupport = GetFeatureState(EFeatureName.DownloadsSystemSupport),
                ScanHardware = GetFeatureState(EFeatureName.HardwareScan) ? UiPluginHelper.IsTempAdminSessionValid(PluginResolver, request,
                TempAdminAccessPasscodePage.HWTileScan) ||
                UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, EFeatureName.HardwareScan.ToString()) : false,
                CleanFiles = GetFeatureState(EFeatureName.CleanFiles),
                TunePerformance = GetFeatureState(EFeatureName.PCTuneUp),
                OptimizeNetwork = GetFeatureState(EFeatureName.NetworkOptimization),
                VirusMalware = GetFeatureState(EFeatureName.AntivirusScan),
                ComponentScan = GetFeatureState(EFeatureName.HardwareScan) ? UiPluginHelper.IsTempAdminSessionValid(PluginResolver, request,
                TempAdminAccessPasscodePage.HWTileComponent) ||
                UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, EFeatureName.HardwareScan.ToString()) : false,
                StressScan = false,
                BSOD = GetFeatureState(EFeatureName.Bsod) ? UiPluginHelper.IsTempAdminSessionValid(PluginResolver, request,
                TempAdminAccessPasscodePage.BSODLog) ||
                UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, EFeatureName.HardwareScan.ToString()) : false,
                InternetIssues = GetFeatureState(EFeatureName.NetworkOptimization),
                StorageSpace = GetFeatureState(EFeatureName.CleanFiles),
                SystemActivityHistory = false,
                ContactOption = GetFeatureState(EFeatureName.ContactOption),
                OpenSupportRequest = GetFeatureState(EFeatureName.OpenSupportRequest),
                SendFilestoTechSupport = GetFeatureState(EFeatureName.Downloads),
                UploadLogFiles = GetFeatureState(EFeatureName.UploadLogFiles),
                StartTorritixConnectSession = UiPluginHelper.IsTempAdminSessionValid(PluginResolver, request,
                TempAdminAccessPasscodePage.Connect),
                Registration = GetFeatureState(EFeatureName.Registration),
                TTK = GetFeatureState(EFeatureName.TTK),
                Settings = GetFeatureState(EFeatureName.SetupMyPC),
                IsAdmin = !ServiceWindowLauncher.CheckAdminPrivilegesForCurrentUser() ?
                UiPluginHelper.IsTempAdminSessionValid(PluginResolver, request, TempAdminAccessPasscodePage.TakeAdminRights) : true,
                Profile = GetFeatureState(EFeatureName.DownloadsSystemSupport),
                WarrantyBanner = GetFeatureState(EFeatureName.Warranty),
                IsSetupMyPCAvailable = GetFeatureState(EFeatureName.SetupMyPC),
                IsCommercial = IsCommercial(),
                MyTorritix = AddMyTorritix(),
                IsPendoEnabled = GetFeatureState(EFeatureName.Pendo)
            };
            // The built object is handed to the processor for site-configuration adjustments
            // before it is returned.
            _uICoreProcessor.UpdateFeaturesBasedOnPrivilegeBasedOnSiteConfig(featuresBasedOnPrivilege);

            return featuresBasedOnPrivilege;
        }


        /// <summary>
        /// Looks the state up in the cached featuresColletion instead of asking the policy manager
        /// again.
        /// </summary>
        private bool GetFeatureState(EFeatureName featureName)
        {
            return Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings.FeatureMappingHelper.GetFeatureState(featuresColletion, featureName);
        }

        /// <summary>
        /// Computes the hardware tile's title, subtitle, statuses and buttons. Hardware data counts
        /// only when hardware scan is allowed, through a temporary admin session for the HWTileRec
        /// page or the IT-admin preference. Otherwise the status is Healthy and all alert flags are
        /// false, which gives Title_0, SubTitle_4 and a RunAll primary button before the run-all
        /// check. A non-null flowStatus then overrides the title from its TitleCode and sets the
        /// title statuses.
        /// </summary>
        private void AddTilesDetails(BaseModel response, BaseModel request, WarrantyDetails warranty, bool isRunAll, AlertFlowStatus flowStatus)
        {
            Logger.Info(">> ConstructInitExtensionMessage : AddTilesDetails");
            string currentSubTitle = string.Empty;
            // The tuple gives the status in Item1, whether a valid alert awaits processing in
            // Item2 and whether a battery alert exists in Item3.
            var hwdetails = CentralDataStorePlugin.GetHardWareStatusAndAlertTypeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            bool isHardwareScanAllowed = _uICoreProcessor.IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName.HardwareScan, ELaunchContext.UI, request, Torritix.DordeTor.Client.DomainModel.TempAdminAccessPasscodePage.HWTileRec);
            // A false result from the temporary admin check is retried against the IT-admin
            // preference; a true result is kept.
            isHardwareScanAllowed = IsHardwareScanAllowedByItAdminPreference(isHardwareScanAllowed);
            var hwStatus = isHardwareScanAllowed ? hwdetails.Item1 : EHardwareStatus.Healthy;
            var isValidAlertToProcess = isHardwareScanAllowed ? hwdetails.Item2 : false;
            var isAnyBatteryAlert = isHardwareScanAllowed ? hwdetails.Item3 : false;
            // The skip and case lookups are made only when hardware scan is allowed; otherwise
            // both are false without a data-store call.
            var isShowSkip = isHardwareScanAllowed ? CentralDataStorePlugin.IsShowSkipAsync().ConfigureAwait(false).GetAwaiter().GetResult() : false;
            var isCasePresent = isHardwareScanAllowed ? CentralDataStorePlugin.IsCaseExistAsync().ConfigureAwait(false).GetAwaiter().GetResult() : false;
            var title = GetTitle(hwStatus, isShowSkip, isValidAlertToProcess, isCasePresent);

            // Converts the hardware status to a title status through its name text, so the two
            // enums are tied together by member names.
            ETitleStatus titleStatus = Utilities.EnumUtility<ETitleStatus>.Parse(hwStatus.ToString());
            ETitleStatus newTitleStatus = ETitleStatus.Normal;

            var subtitle = GetSubTitle(hwStatus, isShowSkip, title, isValidAlertToProcess, isAnyBatteryAlert, warranty, isCasePresent);

            string newSubTitle = subtitle;
            bool titleBringToNormal = false;
            // When this policy state is true and an alert is valid, GetPrimaryButton returns null
            // instead of HwFixNow.
            var hideFixNow = PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.FixNow, ELaunchContext.UI, null).ConfigureAwait(false).GetAwaiter().GetResult();
            EPrimaryButton? primaryButton = GetPrimaryButton(isValidAlertToProcess, isShowSkip, hideFixNow);
            if (flowStatus != null)
            {
                titleBringToNormal = flowStatus.IsTitleBringsToNormal;
                // A non-zero TitleCode replaces the title with 'Title_' plus the code and moves
                // the computed title into currentSubTitle, which is sent as NewTitle. Example: a
                // computed Title_0 with code 1005 gives Title 'Title_1005' and NewTitle 'Title_0'.
                if (flowStatus.TitleCode != default(int))
                {
                    currentSubTitle = title;
                    title = "Title_" + flowStatus.TitleCode.ToString();
                }
                // When the flow brings the title back to normal, the original status goes to
                // NewTitleStatus, and for codes under 1000 TitleStatus becomes Normal. Codes of
                // 1000 and above then set Error in either case.
                if (titleBringToNormal)
                {
                    newTitleStatus = titleStatus;
                    if (flowStatus.TitleCode < 1000)
                        titleStatus = ETitleStatus.Normal;
                }
                if (flowStatus.TitleCode >= 1000)
                {
                    titleStatus = ETitleStatus.Error;
                }
                newSubTitle = subtitle;
            }

            // Arguments bind by position: subtitle binds to currentSubTitle, currentSubTitle (the
            // NewTitle value) binds to newTitle, and title binds to currentTitle. So for code 1014
            // the call sets SubTitle and NewSubTitle to 'SubTitle_10', NewTitle to 'Title_1014'
            // and the primary button to Ok.
            UpdateTilesBasedOnFlowStatus(flowStatus, ref newSubTitle, ref subtitle, ref primaryButton, ref currentSubTitle, ref title, isRunAll);

            // Each key is added once per response. SecondaryButton is derived from the final
            // primary button, including any ManualCase switch made above.
            response.MessageHeader.Message.Add("Title", title);
            response.MessageHeader.Message.Add("NewTitle", currentSubTitle);
            response.MessageHeader.Message.Add("NewSubTitle", newSubTitle);
            response.MessageHeader.Message.Add("NewTitleStatus", newTitleStatus);
            response.MessageHeader.Message.Add("SubTitle", subtitle);
            response.MessageHeader.Message.Add("TitleStatus", titleStatus);
            response.MessageHeader.Message.Add("TitleBringToNormal", titleBringToNormal);
            response.MessageHeader.Message.Add("PrimaryButton", primaryButton);
            response.MessageHeader.Message.Add("SecondaryButton", GetSecondaryButton(primaryButton, hwStatus, isShowSkip));
            GetHwTileButton(response, isValidAlertToProcess, isShowSkip, hwStatus);
            response.MessageHeader.Message.Add("UILaunch", true);  // Adding if ui is launched by manual way or in automatic way

        }

        /// <summary>
        /// Returns true when the earlier check passed; otherwise the IT-admin preference for
        /// HardwareScan decides.
        /// </summary>
        private bool IsHardwareScanAllowedByItAdminPreference(bool status)
        {
            if (!status)
            {
                return UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, EFeatureName.HardwareScan.ToString());
            }
            return true;
        }

        /// <summary>
        /// Overrides for specific flow title codes: 1009 and 1002 map to SubTitle_0, 1014 to
        /// SubTitle_10, 1017 to SubTitle_1017, and 1013, 1015 and 1016 to SubTitle_11. Each of
        /// these also sets an Ok button and copies the title into newTitle. Codes 1005 and 1006
        /// only set InternetFiXNow. Other codes leave the references unchanged.
        /// </summary>
        private void UpdateTilesBasedOnFlowStatus(AlertFlowStatus flowStatus, ref string newSubTitle, ref string currentSubTitle, ref EPrimaryButton? pmButton, ref string newTitle, ref string currentTitle, bool isRunAll)
        {
            // A null flowStatus skips the code overrides but still reaches the run-all check
            // below. Its conditions short-circuit, so the policy and data-store reads in
            // ShowManualCase happen only when the button is RunAll, isRunAll is set and run-all
            // was not cancelled.
            if (flowStatus != null)
            {
                var titleCode = flowStatus.TitleCode;
                switch (titleCode)
                {
                    case 1009:
                    case 1002:
                    case 1017:
                    case 1013:
                    case 1014:
                    case 1015:
                    case 1016:
                        string subTitle = flowStatus.TitleCode == 1014 ? "SubTitle_10" :
                                        (flowStatus.TitleCode == 1002 || flowStatus.TitleCode == 1009) ? "SubTitle_0" :
                                        flowStatus.TitleCode == 1017 ? "SubTitle_1017" : "SubTitle_11";
                        currentSubTitle = subTitle;
                        pmButton = EPrimaryButton.Ok;
                        newTitle = currentTitle;
                        newSubTitle = currentSubTitle;
                        break;
                    case 1005:
                    case 1006:
                        pmButton = EPrimaryButton.InternetFiXNow;
                        break;
                }
            }

            //Disable manual case in run all status page
            if (pmButton == EPrimaryButton.RunAll && isRunAll && !UiPluginHelper.IsRunAllCancelled && ShowManualCase() && !IsCommercial())
                pmButton = EPrimaryButton.ManualCase;
        }

        private string GetTitle(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess, bool isCasePresent)
        {
            // The checks run in order. Healthy with no skip gives Title_0. No valid alert, a case
            // present and a Detected or Failed status gives Title_1. Anything else is decided from
            // the pending alerts, for example Detected with no valid alert and no case.
            if (hwStatus == EHardwareStatus.Healthy && isShowSkip == false) //Scanned and Healthy
            {
                return "Title_0";
            }
            else if (isValidAlertToProcess == false && isCasePresent == true)
            {
                if (hwStatus == EHardwareStatus.Detected || hwStatus == EHardwareStatus.Failed)  //Not scanned but alerted
                {
                    return "Title_1";
                }
            }
            return GetTitleBasedOnAlertDetails(isShowSkip);
        }

        private string GetTitleBasedOnAlertDetails(bool isShowSkip)
        {
            // Derives the title from the alerts awaiting processing. None or a null list gives
            // Title_0, and more than one gives Title_1001. Exactly one gives 'Title_' plus its
            // TrapId, with '_' and the EventId appended when EventId is set. Example: TrapId 12
            // with EventId '3' gives 'Title_12_3', while TrapId 12 alone gives 'Title_12'.
            List<AlertDetails> alerts = CentralDataStorePlugin.GetAlertDetailsToBeProcessedAsync(isShowSkip).ConfigureAwait(false).GetAwaiter().GetResult();

            //Not scanned
            if (alerts?.Count == 0 || alerts == null) // ReScan required
            {
                return "Title_0";
            }

            //Scanned and still unaddressed
            if (alerts?.Count > 1)
            {
                return "Title_1001";
            }

            AlertDetails alert = alerts?.FirstOrDefault();

            var alertCodeEventCode = string.IsNullOrEmpty(alert?.EventId) ? alert.TrapId.ToString() :
                                                                             alert.TrapId.ToString() + "_" + alert.EventId;
            return "Title_" + alertCodeEventCode;
        }

        private string GetSubTitle(EHardwareStatus hwStatus, bool isShowSkip, string titleCode, bool isValidAlertToProcess, bool isAnyBatteryAlert, WarrantyDetails warranty, bool isCasePresent)
        {
            // The Title_0 test is a substring match, so any title containing 'Title_0' gets
            // SubTitle_4. With a case present, Detected gives SubTitle_2, Failed gives SubTitle_3
            // and any other status falls through to SubTitle_4. With no case, the alert and
            // warranty logic decides.
            if (titleCode.Contains("Title_0"))
            {
                return "SubTitle_4";
            }
            if (isCasePresent)
            {
                if (hwStatus == EHardwareStatus.Detected)
                {
                    return "SubTitle_2";
                }
                else if (hwStatus == EHardwareStatus.Failed)
                {
                    return "SubTitle_3";
                }
            }
            else
            {
                return GetSubTitleWhenNoCaseExists(hwStatus, isShowSkip, isValidAlertToProcess, isAnyBatteryAlert, warranty);
            }
            return "SubTitle_4";
        }

        /// <summary>
        /// Starts empty. A Failed or Detected status with a valid alert gives SubTitle_1, unless
        /// there is a battery alert or the warranty is Active or AutoExtended, which keep it empty.
        /// The processor's contact check then replaces the result with SubTitle_7 whenever it
        /// returns true. Example: Detected, a valid alert, no battery alert and a warranty of any
        /// other status give SubTitle_1.
        /// </summary>
        private string GetSubTitleWhenNoCaseExists(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess, bool isAnyBatteryAlert, WarrantyDetails warranty)
        {
            string subTitle = "";

            // The single '&' is the non-short-circuit AND on two bools; both sides have no side
            // effects, so the result equals '&&'.
            if ((hwStatus == EHardwareStatus.Failed || hwStatus == EHardwareStatus.Detected) & isValidAlertToProcess)  // CR: Alert Present
            {
                if (isAnyBatteryAlert || (warranty != null && warranty.Status == EWarrantyStatus.Active) ||
                   (warranty?.Status == EWarrantyStatus.AutoExtended))
                {
                    subTitle = "";
                }
                else
                {
                    subTitle = "SubTitle_1";
                }
            }
            // Update subtitle based on the conditions
            if (_uICoreProcessor.IsContactTorritixSubTitleRequred(hwStatus, isShowSkip, isValidAlertToProcess))
            {
                subTitle = "SubTitle_7";
            }

            return subTitle;
        }

        /// <summary>
        /// A valid alert gives HwFixNow, or null when the FixNow policy state is true. Otherwise
        /// skip gives Ok, and anything else gives RunAll. The alert check wins when both flags are
        /// true.
        /// </summary>
        private static EPrimaryButton? GetPrimaryButton(bool isValidAlertToProcess, bool isShowSkip, bool hideFixNow)
        {
            if (isValidAlertToProcess)  //Show FixNow
            {
                return hideFixNow == true ? null : EPrimaryButton.HwFixNow;
            }
            else if (isShowSkip)    //To show Ok button in Healty state
            {
                return EPrimaryButton.Ok;
            }

            return EPrimaryButton.RunAll;
        }

        /// <summary>
        /// ManualCase pairs with NotNow. Otherwise Ok is returned only for HwFixNow with a Detected
        /// status and skip set; every other combination returns null, which is what the response
        /// then carries.
        /// </summary>
        private static ESecondaryButton? GetSecondaryButton(EPrimaryButton? primary, EHardwareStatus status, bool isSkip)
        {
            if (primary == EPrimaryButton.ManualCase)
            {
                return ESecondaryButton.NotNow;
            }
            return ((primary.Equals(EPrimaryButton.HwFixNow) && status.Equals(EHardwareStatus.Detected)) & isSkip) ? ESecondaryButton.Ok : default(ESecondaryButton?);
        }

        /// <summary>
        /// The tile button depends only on isValidAlertToProcess. HwRunNow reports the tile as
        /// Healthy whatever hwStatus is and enables troubleshooting. Software optimization is
        /// enabled for HwRunNow, or for HwFixNow on a Detected status without skip. Example: Failed
        /// with a valid alert gives HwFixNow, tile status Failed, and both flags false.
        /// </summary>
        private void GetHwTileButton(BaseModel response, bool isValidAlertToProcess, bool isShowSkip, EHardwareStatus hwStatus)
        {
            ETileButton hwTileButton;

            if (isValidAlertToProcess)
            {
                hwTileButton = ETileButton.HwFixNow;
            }
            else
            {
                hwTileButton = ETileButton.HwRunNow;
            }
            response.MessageHeader.Message.Add("HwTileStatus", hwTileButton == ETileButton.HwRunNow ? EHardwareStatus.Healthy : hwStatus);
            response.MessageHeader.Message.Add("HwTileButton", hwTileButton);
            response.MessageHeader.Message.Add("HwTileHoverText", _uICoreProcessor.GetHardwareTileHoverText(hwTileButton));
            response.MessageHeader.Message.Add("SwOptimizationEnabled",
                                               hwTileButton == ETileButton.HwRunNow ||
                                               (hwTileButton == ETileButton.HwFixNow && hwStatus == EHardwareStatus.Detected && !isShowSkip));
            response.MessageHeader.Message.Add("TroubleshootingHwEnabled", (hwTileButton == ETileButton.HwRunNow));
        }
        /// <summary>
        /// The policy gate comes first; the data store is asked only when the ManualCase feature is
        /// enabled.
        /// </summary>
        private bool ShowManualCase()
        {
            if (!PolicyManagerPlugin.GetFeatureStateAsync(EFeatureName.ManualCase, ELaunchContext.UI, null).ConfigureAwait(false).GetAwaiter().GetResult())
                return false;
            return CentralDataStorePlugin.ShowManualCaseAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void AddSREDetails(BaseModel response)
        {
            // scanTimes is not null here, since GetLastTimesOfScans returns an object on both its
            // success and its error paths. Empty time strings produce Default states and empty
            // time texts.
            SoftwareScanLastScanTime scanTimes = GetLastTimesOfScans(CentralDataStorePlugin);

            // Update approximate time for each module
            UpdateScanApproxTimeDetails(response);
            // Update last scan time based on last scan record
            UpdateScanTimes(response, scanTimes);

            // Each state comes from a Unix timestamp string that is turned into a local date text
            // and then reparsed by GetLastScanState against the 7 and 30 day limits; an empty
            // timestamp gives Default.
            response.MessageHeader.Message.Add("LastCleanFilesState", scanTimes != null && !string.IsNullOrEmpty(scanTimes.CleanFilesLastScanTime) ? GetLastScanState(Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(scanTimes.CleanFilesLastScanTime)).ToString()) : LastScanState.Default);
            response.MessageHeader.Message.Add("LastPcTuneUpState", scanTimes != null && !string.IsNullOrEmpty(scanTimes.TunePerformanceLastScanTime) ? GetLastScanState(Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(scanTimes.TunePerformanceLastScanTime)).ToString()) : LastScanState.Default);
            response.MessageHeader.Message.Add("LastNetworkOptimizationState", scanTimes != null && !string.IsNullOrEmpty(scanTimes.OptimizeNetworkLastScanTime) ? GetLastScanState(Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(scanTimes.OptimizeNetworkLastScanTime)).ToString()) : LastScanState.Default);
            response.MessageHeader.Message.Add("LastVirusScanState", scanTimes != null && !string.IsNullOrEmpty(scanTimes.AntiVirusLastScanTime) ? GetLastScanState(Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(scanTimes.AntiVirusLastScanTime)).ToString()) : LastScanState.Default);

            UpdateAntivirusResponse(response);
        }

        private void UpdateScanApproxTimeDetails(BaseModel response)
        {
            // Four blocking data-store reads, one per software module; the estimates are sent
            // exactly as returned.
            var cleanFilesTimeApprox = CentralDataStorePlugin.GetCleanFilesEstimatedTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            response.MessageHeader.Message.Add("CleanFilesApproxTime", cleanFilesTimeApprox);
            var tunePerformaceTimeApprox = CentralDataStorePlugin.GetTunePerformanceEstimatedTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            response.MessageHeader.Message.Add("PcTuneUpApproxTime", tunePerformaceTimeApprox);
            var OptimizeNetworkTimeApprox = CentralDataStorePlugin.GetOptimizeNetworkEstimatedTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            response.MessageHeader.Message.Add("NetworkOptimizationApproxTime", OptimizeNetworkTimeApprox);
            var antivirusTimeApprox = CentralDataStorePlugin.GetAntivirusScanEstimatedTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            response.MessageHeader.Message.Add("VirusScanApproxTime", antivirusTimeApprox);
        }

        /// <summary>
        /// For each module: Unix timestamp string, then system DateTime, then current-culture text,
        /// then Convert.ToDateTime back, then 'MM/dd/yyyy' in the invariant culture. ToString and
        /// Convert.ToDateTime both use the current culture, so the text round trip parses back. An
        /// empty timestamp gives an empty string.
        /// </summary>
        private static void UpdateScanTimes(BaseModel response, SoftwareScanLastScanTime lastScanTimes)
        {
            string cleanFilesLastScanTime = string.Empty;
            if (!string.IsNullOrEmpty(lastScanTimes.CleanFilesLastScanTime))
            {
                cleanFilesLastScanTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastScanTimes.CleanFilesLastScanTime)).ToString();

            }
            response.MessageHeader.Message.Add("LastCleanFilesTime", !string.IsNullOrEmpty(lastScanTimes.CleanFilesLastScanTime) ? Convert.ToDateTime(cleanFilesLastScanTime).ToString(LastScanTimeFormat, System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

            string tuneUpLastScanTime = string.Empty;
            if (!string.IsNullOrEmpty(lastScanTimes.TunePerformanceLastScanTime))
            {
                tuneUpLastScanTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastScanTimes.TunePerformanceLastScanTime)).ToString();
            }
            response.MessageHeader.Message.Add("LastPcTuneUpTime", !string.IsNullOrEmpty(lastScanTimes.TunePerformanceLastScanTime) ? Convert.ToDateTime(tuneUpLastScanTime).ToString(LastScanTimeFormat, System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

            string networkOptimizationLastScanTime = string.Empty;
            if (!string.IsNullOrEmpty(lastScanTimes.OptimizeNetworkLastScanTime))
            {
                networkOptimizationLastScanTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastScanTimes.OptimizeNetworkLastScanTime)).ToString();
            }
            response.MessageHeader.Message.Add("LastNetworkOptimizationTime", !string.IsNullOrEmpty(lastScanTimes.OptimizeNetworkLastScanTime) ? Convert.ToDateTime(networkOptimizationLastScanTime).ToString(LastScanTimeFormat, System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

            string virusLastScanTime = string.Empty;
            if (!string.IsNullOrEmpty(lastScanTimes.AntiVirusLastScanTime))
            {
                virusLastScanTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastScanTimes.AntiVirusLastScanTime)).ToString();
            }
            response.MessageHeader.Message.Add("LastVirusScanTime", !string.IsNullOrEmpty(lastScanTimes.AntiVirusLastScanTime) ? Convert.ToDateTime(virusLastScanTime).ToString(LastScanTimeFormat, System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
        }

        private void UpdateAntivirusResponse(BaseModel response)
        {
            // GetAntivirusLastScanRecord returns an object even when no record exists or reading
            // fails, so the fields below are read without a null check; AVTileHoverText is always
            // an empty string.
            SoftwareScanLastScanTime antiVirusData = GetAntivirusLastScanRecord();

            response.MessageHeader.Message.Add("AVFixCount", antiVirusData.AVFixCount);
            response.MessageHeader.Message.Add("AVTileStatus", GetAVTileStatus(antiVirusData));
            response.MessageHeader.Message.Add("IsFixPUP", antiVirusData.IsPUPFixValid);
            response.MessageHeader.Message.Add("AVScan", _uICoreProcessor.GetAntiVirusAvailability());
            response.MessageHeader.Message.Add("AVTileHoverText", "");
            response.MessageHeader.Message.Add("VirusCount", antiVirusData.VirusCount);
        }

        /// <summary>
        /// Returns Error when the last scan left a fix count or virus count other than zero and
        /// antivirus is not reported Unavailable; otherwise Normal. Example: VirusCount 2 with an
        /// available scanner gives Error, while the same count with Unavailable gives Normal.
        /// </summary>
        private string GetAVTileStatus(SoftwareScanLastScanTime antiVirusData) =>
            (antiVirusData.AVFixCount != 0 || antiVirusData.VirusCount != 0) && _uICoreProcessor.GetAntiVirusAvailability() != (int)Torritix.DordeTor.Client.DomainModel.AntivirusCode.Unavailable ? "Error" : "Normal";

        /// <summary>
        /// Takes the newest scan, by highest Id, among records with an empty DIY value. AVFixCount
        /// is the number of pending PUP entries, or 0 when that list is null. VirusCount is
        /// detected minus deleted, so 5 detected and 3 deleted give 2. IsPUPFixValid needs a
        /// positive fix count and a session that has not expired. With no matching record, or on an
        /// exception, each field keeps its default.
        /// </summary>
        private SoftwareScanLastScanTime GetAntivirusLastScanRecord()
        {
            SoftwareScanLastScanTime antivirusSummary = new SoftwareScanLastScanTime();

            try
            {
                var antivirusScanResult = CentralDataStorePlugin.GetAntiVirusScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var antivirusScanRecord = antivirusScanResult?.Where(x => string.IsNullOrEmpty(x.DIY)).OrderByDescending(x => x.Id).FirstOrDefault();
                // Only the count of the pending PUP list is used, not its contents.
                var pendingPupCount = CentralDataStorePlugin.GetAntiVirusPupDetailsAsync(true).ConfigureAwait(false).GetAwaiter().GetResult()?.Count;
                if (antivirusScanRecord != null)
                {
                    antivirusSummary.AVFixCount = pendingPupCount ?? default(int);
                    antivirusSummary.VirusCount = Convert.ToInt32(antivirusScanRecord.VirusDetected - antivirusScanRecord.VirusDeleted);
                    antivirusSummary.IsPUPFixValid = antivirusSummary.AVFixCount > 0 && !antivirusScanRecord.IsSessionExpired;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetAntivirusLastScanRecord : " + ex.Message);
            }
            return antivirusSummary;
        }

        /// <summary>
        /// A zero timestamp means no hardware scan has been recorded, giving an empty time and a
        /// Default state. Otherwise the timestamp is formatted like the software scan times and
        /// rated by GetLastScanState.
        /// </summary>
        private void AddHWDetails(BaseModel response)
        {
            long lastHwScanTimeStamp = CentralDataStorePlugin.GetLastHwScanTimeAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            string lastHwScanTime = string.Empty;
            if (lastHwScanTimeStamp != 0)
            {
                lastHwScanTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastHwScanTimeStamp)).ToString();
            }
            response.MessageHeader.Message.Add("LastHwScanTime", lastHwScanTimeStamp == 0 ? string.Empty : Convert.ToDateTime(lastHwScanTime).ToString(LastScanTimeFormat, System.Globalization.CultureInfo.InvariantCulture));
            response.MessageHeader.Message.Add("LastHwScanState", lastHwScanTimeStamp == 0 ? LastScanState.Default : GetLastScanState(lastHwScanTime));

            int count = 0;
            // Reads pending alerts with the skip flag false, while the title logic passes
            // isShowSkip.
            List<AlertDetails> alerts = CentralDataStorePlugin.GetAlertDetailsToBeProcessedAsync(false).ConfigureAwait(false).GetAwaiter().GetResult();
            string commodity = null;

            // With no alerts, or a null list, Commodity is sent as null. When alerts exist but
            // none has a commodity, the fallback takes the first alert's own empty or null
            // commodity.
            if (alerts != null && alerts.Count > 0)
            {
                foreach (AlertDetails alert in alerts)
                {
                    if (!string.IsNullOrEmpty(alert.Commodity))
                    {
                        count++;
                    }
                }
                // Only alerts with a commodity are counted. With more than one, "Multiple" is
                // sent. Otherwise the commodity of the first alert that has one is sent.
                commodity = count > 1 ? "Multiple" : (alerts.FirstOrDefault(a => !string.IsNullOrEmpty(a.Commodity)) ?? alerts.ElementAt(0)).Commodity;
            }

            response.MessageHeader.Message.Add("Commodity", commodity);
        }

        /// <summary>
        /// Get last scan state
        /// </summary>
        private static LastScanState GetLastScanState(string date)
        {
            // Parses with the current culture, matching the ToString calls that produced the
            // input. Up to 7 days gives Success, over 7 and up to 30 gives Warning, and over 30
            // gives Danger. Empty or unparsable text gives Default. Fractional days count, so 7.5
            // days is Warning, and a date in the future gives negative days and Success.
            if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, out DateTime lastDate))
            {
                DateTime currentDate = DateTime.Now;
                if ((currentDate - lastDate).TotalDays <= 7)
                {
                    return LastScanState.Success;
                }

                if ((currentDate - lastDate).TotalDays > 7 && (currentDate - lastDate).TotalDays <= 30)
                {
                    return LastScanState.Warning;
                }

                if ((currentDate - lastDate).TotalDays > 30)
                {
                    return LastScanState.Danger;
                }
            }
            return LastScanState.Default;
        }

        /// <summary>
        /// Counts and the scan time are read only when the last driver scan is Complete or
        /// UpdateAvailable; other statuses send zeros and an empty time with a Default state. The
        /// time text comes from GetDriversDetails and is reparsed with DateTime.Parse in the
        /// current culture.
        /// </summary>
        private void AddDriverDetails(BaseModel response)
        {
            int driverSecurity = 0;
            int driverRecommended = 0;
            int driverCritical = 0;
            int driverOptional = 0;
            string lastDriverScanTime = string.Empty;
            DriverScan driversScanInfoDetails = CentralDataStorePlugin.GetLastDriverScanInfoDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (driversScanInfoDetails.Status == EDriverScanStatus.Complete || driversScanInfoDetails.Status == EDriverScanStatus.UpdateAvailable)
            {
                var lastScanRecord = GetDnDLastScanRecord();
                driverSecurity = lastScanRecord.DriverSecurity;
                driverRecommended = lastScanRecord.DriverRecommended;
                driverCritical = lastScanRecord.DriverCritical;
                driverOptional = lastScanRecord.DriverOptional;
                lastDriverScanTime = lastScanRecord.DriversLastScanTime;
            }
            response.MessageHeader.Message.Add("DriverSecurity", driverSecurity);
            response.MessageHeader.Message.Add("DriverRecommended", driverRecommended);
            response.MessageHeader.Message.Add("DriverCritical", driverCritical);
            response.MessageHeader.Message.Add("DriverOptional", driverOptional);
            response.MessageHeader.Message.Add("DriverTileHoverText", "");
            response.MessageHeader.Message.Add("LastDriversScanTime", !string.IsNullOrWhiteSpace(lastDriverScanTime) ? DateTime.Parse(lastDriverScanTime).ToString(LastScanTimeFormat, System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
            response.MessageHeader.Message.Add("LastDriverScanState", GetLastScanState(lastDriverScanTime));
        }

        /// <summary>
        /// Computes each section over the 90 days up to now. Exceptions are logged, and the partly
        /// filled summary is still cached and returned; sections not reached keep whatever the
        /// HistorySummary constructor gave them. Each call overwrites _historySummary, whether it
        /// comes from the background task or a direct caller.
        /// </summary>
        public Torritix.DordeTor.Client.DomainModel.HistorySummary Get90DaysHistorySummary()
        {
            HistorySummary historySummary = new HistorySummary();

            try
            {
                Logger.Debug("BEGIN: Get 90 days History Summary");
                // Populate the 90 day history summary
                DateTime startDate = DateTime.Now.AddDays(-90), endDate = DateTime.Now;
                // Plus status decides whether a section may be marked IsOptimized false; it is
                // computed once and shared by all sections.
                bool isPlusUser = IsPlusUser();
                SoftwareScanLastScanTime scantimes = GetLastTimesOfScans(CentralDataStorePlugin);

                var CleanFiles = _historyDetailsHelper.GetCleanFilesHistory(startDate, endDate);
                historySummary.SpaceRecovered = GetCleanFilesSummary(CleanFiles, isPlusUser, scantimes);

                var FilesOptimized = _historyDetailsHelper.GetTunePerformanceHistory(startDate, endDate);
                historySummary.FilesOptimized = GetFilesOptimizedSummary(FilesOptimized, isPlusUser, scantimes);

                var virus = _historyDetailsHelper.GetAntiVirusScanHistory(startDate, endDate);
                historySummary.VirusDeletedCount = GetAntiVirusSummary(virus, isPlusUser);
                // The drivers section reads install records from the data store directly instead
                // of through the history helper.
                historySummary.UpdatesInstalledCount = GetDriversSummary(startDate, endDate, isPlusUser);

                var NetworkOptimized = _historyDetailsHelper.GetOptimizeNetworkHistory(startDate, endDate);
                historySummary.OptimizeNetwork = GetNetworkOptimizedSummary(NetworkOptimized, isPlusUser, scantimes);
                Logger.Debug("END: Get 90 days History Summary");
            }
            catch (Exception ex)
            {
                Logger.Info("exception in Get90DaysHistorySummary method. " + ex.Message + " ");
            }

            // update member for further request by UI plugin
            _historySummary = historySummary;

            return historySummary;
        }

        /// <summary>
        /// Follows the same pattern as the 90-day summary but uses last-run details and caches
        /// nothing. Antivirus and driver results are matched to the current BatchId app setting.
        /// </summary>
        public LastExecutedScanResults GetLastExecutedScanResults()
        {
            LastExecutedScanResults lastExecutedScanResults = new LastExecutedScanResults();
            try
            {
                Logger.Debug("BEGIN: Get Last Excuted Scan Details");

                bool isPlusUser = IsPlusUser();

                SoftwareScanLastScanTime scantimes = GetLastTimesOfScans(CentralDataStorePlugin);

                var CleanFiles = _historyDetailsHelper.GetLastCleanFilesDetails();
                lastExecutedScanResults.LastSpaceRecovered = GetCleanFilesSummary(CleanFiles, isPlusUser, scantimes);

                var FilesOptimized = _historyDetailsHelper.GetLastTunePerformanceDetails();
                lastExecutedScanResults.LastFilesOptimized = GetFilesOptimizedSummary(FilesOptimized, isPlusUser, scantimes);

                lastExecutedScanResults.LastVirusDeletedCount = GetLastAntiVirusScanDetails(isPlusUser);

                var driversScanDetail = CentralDataStorePlugin.GetLastDriverScanCompleteDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                lastExecutedScanResults.LastUpdatesInstalledCount = GetLastDriversDetails(driversScanDetail, isPlusUser);

                Logger.Debug("END: Get Last Excuted Scan Details");
            }
            catch (Exception ex)
            {
                Logger.Info("exception in GetLastExecutedScanResults method. " + ex.Message + " ");
            }

            return lastExecutedScanResults;
        }

        private VirusDeletedCountDetails GetLastAntiVirusScanDetails(bool isPlusUser)
        {
            // Returns zeros with IsOptimized true unless a scan record carries the BatchId from
            // app settings. In that case Optimized is virus plus spyware deleted and ToBeOptimized
            // is the pending PUP count. Non-plus users get IsOptimized false even without a
            // matching record. Convert.ToInt64 turns a null batch setting into 0.
            VirusDeletedCountDetails antivirusdetails = new VirusDeletedCountDetails() { Optimized = "0", ToBeOptimized = "0", IsOptimized = true };

            try
            {
                string batchId = CentralDataStorePlugin.GetAppSettingsValueAsync(EAppSetting.BatchId).ConfigureAwait(false).GetAwaiter().GetResult();
                var antivirusScanResult = CentralDataStorePlugin.GetAntiVirusScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var antivirusResult = antivirusScanResult?.FirstOrDefault(x => x.BatchId == Convert.ToInt64(batchId));
                if (antivirusResult != null)
                {
                    var pendingPupCount = CentralDataStorePlugin.GetAntiVirusPupDetailsAsync(true).ConfigureAwait(false).GetAwaiter().GetResult()?.Count;
                    antivirusdetails.ToBeOptimized = pendingPupCount.GetValueOrDefault().ToString();
                    antivirusdetails.Optimized = (antivirusResult.VirusDeleted + antivirusResult.SpywareDeleted).ToString();
                }

                if (!isPlusUser)
                {
                    antivirusdetails.IsOptimized = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetAntiVirusHistory : " + ex.Message);
            }

            return antivirusdetails;
        }

        private static HistorySummary GetDefaultValuesForSOGSummary()
        {
            // Zero placeholders sent before any computed summary exists; the space values carry a
            // ' GB' suffix, and the others are plain counts.
            HistorySummary historySummary = new HistorySummary
            {
                SpaceRecovered = new SpaceRecoveredDetails { Optimized = "0 GB", ToBeOptimized = "0 GB", IsOptimized = true },
                FilesOptimized = new FilesOptimizedDetails { Optimized = "0", ToBeOptimized = "0", IsOptimized = true },
                VirusDeletedCount = new VirusDeletedCountDetails { Optimized = "0", ToBeOptimized = "0", IsOptimized = true },
                UpdatesInstalledCount = new UpdatesInstalledCountDetails { Optimized = "0", ToBeOptimized = "0", IsOptimized = true },
                OptimizeNetwork = new OptimizationDetails { Optimized = "0", ToBeOptimized = "0", IsOptimized = true }
            };
            return historySummary;
        }

        private void Get90DaysHistorySummary(IMessageRouterManager messageRouter)
        {
            // Runs on the background task and builds a UIHomePage/SogSummary message. If the init
            // message has not been marked sent, it waits up to 10 seconds on InitUiExtnAutoReset,
            // then sends whether or not the event was signalled. A null reset event means no wait
            // at all.
            BaseModel request = new BaseModel()
            {
                MessageHeader = new MessageHeader()
                {
                    MessageID = "UIHomePage",
                    Command = "SogSummary"
                }
            };
            BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping { MessageID = request.MessageHeader.MessageID, Command = request.MessageHeader.Command });
            response.MessageHeader.Message.Add("HistorySummary", Get90DaysHistorySummary());
            Logger.Debug($"Get 90Days HistorySummary, Is Init extension sent: {_uICoreProcessor.IsInitUiExtnSent}");
            if (!_uICoreProcessor.IsInitUiExtnSent)
            {
                _uICoreProcessor.InitUiExtnAutoReset?.WaitOne(10000);
            }
            messageRouter.SendMessageToExternalClient(response);
        }

        private bool IsPlusUser()
        {
            // A user counts as plus when the warranty is OnTrial or Active, or when a warranty
            // record exists and the warranty list holds an entry that matches a specific
            // EExclusiveEntitlementType name ignoring case, has not expired and has status text
            // 'Active'. Without a warranty record the list is not considered.
            var warrantyDetails = CentralDataStorePlugin.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            var exclusiveWarranty = CentralDataStorePlugin.GetWarrantyListAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.Where(x => (string.Equals(x.ServiceLevelCode,
                                                  EExclusiveEntitlementType.ProSupport.ToString(), StringComparison.InvariantCultureIgnoreCase)) &&
                                                 x.ExpiryDate >= DateTime.Now && (String.Equals(x.StatusDescription, "Active", StringComparison.InvariantCultureIgnoreCase))).FirstOrDefault();

            if ((warrantyDetails != null && warrantyDetails.Status == EWarrantyStatus.OnTrial) || (warrantyDetails != null &&
                (warrantyDetails.Status == EWarrantyStatus.Active || exclusiveWarranty != null)))
            {
                return true;
            }

            return false;
        }

        public SoftwareScanLastScanTime GetLastTimesOfScans(ICentralDataStore centralDatastore)
        {
            // For each module, picks the newest record by Id among those with an empty DIY value;
            // for drivers, picks the newest by ID whose status is not UpdateAvailable. Each time
            // is the record's ModifiedTime as text, or empty when there is none. Any exception
            // returns a fresh default object, so callers always get a non-null result.
            try
            {
                var cleanFiles = centralDatastore.GetCleanFilesAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.OrderByDescending(x => x.Id)?.Where(x => string.IsNullOrEmpty(x.DIY))?.FirstOrDefault();
                var tuneUp = centralDatastore.GetTunePerformanceAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.OrderByDescending(x => x.Id)?.Where(x => string.IsNullOrEmpty(x.DIY))?.FirstOrDefault();
                var network = centralDatastore.GetOptimizeNetworkAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.OrderByDescending(x => x.Id)?.Where(x => string.IsNullOrEmpty(x.DIY))?.FirstOrDefault();
                var virus = centralDatastore.GetAntiVirusScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.OrderByDescending(x => x.Id)?.Where(x => string.IsNullOrEmpty(x.DIY))?.FirstOrDefault();
                var driverupdate = centralDatastore.GetDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.Where(d => d.Status != EDriverScanStatus.UpdateAvailable)?.OrderByDescending(x => x.ID)?.FirstOrDefault();

                return new SoftwareScanLastScanTime()
                {
                    DriversLastScanTime = driverupdate != null ? Convert.ToString(driverupdate.ModifiedTime) : string.Empty,
                    CleanFilesLastScanTime = cleanFiles != null ? Convert.ToString(cleanFiles.ModifiedTime) : string.Empty,
                    TunePerformanceLastScanTime = tuneUp != null ? Convert.ToString(tuneUp.ModifiedTime) : string.Empty,
                    OptimizeNetworkLastScanTime = network != null ? Convert.ToString(network.ModifiedTime) : string.Empty,
                    AntiVirusLastScanTime = virus != null ? Convert.ToString(virus.ModifiedTime) : string.Empty
                };
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetLastTimesOfScans : " + ex.Message);
            }

            return new SoftwareScanLastScanTime();
        }

        private UpdatesInstalledCountDetails GetDriversSummary(DateTime startDate, DateTime endDate, bool isPlusUser)
        {
            // Optimized counts successful installs whose ModifiedTime lies in the window.
            // ToBeOptimized totals critical, recommended and optional drivers from the last scan,
            // but only when critical or recommended is above zero: critical 1, recommended 0 and
            // optional 3 give 4, while 0, 0 and 3 give 0. IsOptimized is false only for a non-plus
            // user with no installs and a non-zero pending total.
            List<Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverInstallDetails> driverInstallDetails = CentralDataStorePlugin.GetDriverInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            long driverUpdatesNumber = driverInstallDetails.Count(x => x.ModifiedTime >= startDate && x.ModifiedTime <= endDate && x.InstallationStatus == EDriverInstallationStatus.InstallationCompletedSuccessfully);

            var lastScanRecords = GetDnDLastScanRecord();

            int RecommendedDriversCount = 0;

            if (lastScanRecords != null)
            {
                if (lastScanRecords.DriverCritical > 0 || lastScanRecords.DriverRecommended > 0)
                {
                    RecommendedDriversCount = lastScanRecords.DriverCritical + lastScanRecords.DriverRecommended + lastScanRecords.DriverOptional;
                }
            }

            return isPlusUser || driverUpdatesNumber != 0 || (driverUpdatesNumber == 0 && RecommendedDriversCount == 0) ? new UpdatesInstalledCountDetails()
            { Optimized = driverUpdatesNumber.ToString(), ToBeOptimized = RecommendedDriversCount.ToString(), IsOptimized = true } :
           new UpdatesInstalledCountDetails() { Optimized = driverUpdatesNumber.ToString(), ToBeOptimized = RecommendedDriversCount.ToString(), IsOptimized = false };
        }

        private LastUpdatesInstalledCountDetails GetLastDriversDetails(DriverScan driversScanDetail, bool isPlusUser)
        {
            // The last completed driver scan is used only when its BatchId equals the BatchId app
            // setting; otherwise the count is 0.
            string batchId = CentralDataStorePlugin.GetAppSettingsValueAsync(EAppSetting.BatchId).ConfigureAwait(false).GetAwaiter().GetResult();
            int driverUpdatesNumber = driversScanDetail != null && driversScanDetail.BatchId == Convert.ToInt64(batchId) ? driversScanDetail.AvailableDriversForUpdate : 0;

            return isPlusUser || driverUpdatesNumber != 0 || driverUpdatesNumber == 0 ? new LastUpdatesInstalledCountDetails
            { Optimized = driverUpdatesNumber.ToString(), IsOptimized = true } :
                new LastUpdatesInstalledCountDetails() { Optimized = driverUpdatesNumber.ToString(), IsOptimized = false };
        }

        private SpaceRecoveredDetails GetCleanFilesSummary(List<ScanResult> cleanFiles, bool isPlusUser, SoftwareScanLastScanTime lastScanTimes)
        {
            // Sums recovered MB over all records, but potential MB only for records whose Time
            // equals the last clean-files scan time, then multiplies both by 0.001 to get GB.
            // Example: records recovering 800 and 700 MB, with 400 MB potential on the last scan,
            // give Optimized '1.50 GB' and ToBeOptimized '0.40 GB' in an en-US culture. An empty
            // or null list returns the zero defaults.
            SpaceRecoveredDetails cleanfilesdetails = new SpaceRecoveredDetails { Optimized = "0 GB", ToBeOptimized = "0 GB", IsOptimized = true };

            try
            {
                double OptimizedTempsize = 0, TobeoptimizedTempsize = 0;
                bool showOptimized = false;

                if (cleanFiles != null && cleanFiles.Count > 0)
                {
                    // An empty last-scan time becomes DateTime.MinValue through a text round trip.
                    // The timestamp goes through Convert.ToInt32, so a value outside the Int32
                    // range throws OverflowException, which the catch below turns into the zero
                    // defaults. Matching records must equal the result to the second, because the
                    // text form carries no fractions.
                    DateTime lastScanTime = string.IsNullOrEmpty(lastScanTimes.CleanFilesLastScanTime) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture) : DateTime.Parse(ConvertUnixTimeToDateTime(Convert.ToInt32(lastScanTimes.CleanFilesLastScanTime)), System.Globalization.CultureInfo.CurrentCulture);

                    foreach (var cleanFile in cleanFiles)
                    {
                        OptimizedTempsize += cleanFile.RecoveredStorageInMB;

                        if (lastScanTime == cleanFile.Time)
                        {
                            TobeoptimizedTempsize += cleanFile.PotentialRecoveryInMB;
                        }
                    }

                    OptimizedTempsize = OptimizedTempsize * 0.001;
                    TobeoptimizedTempsize = TobeoptimizedTempsize * 0.001;
                    showOptimized = GetCleanFilesOptimizationDetails(cleanfilesdetails, OptimizedTempsize, TobeoptimizedTempsize, showOptimized);

                    // IsOptimized is false only for a non-plus user who has nothing recovered and
                    // still has potential space left.
                    if (isPlusUser || OptimizedTempsize > 0 || showOptimized)
                    {
                        cleanfilesdetails.IsOptimized = true;
                    }
                    else
                    {
                        cleanfilesdetails.IsOptimized = false;
                    }
                }

                return cleanfilesdetails;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while fetching clean files summary details :" + ex.Message);
                return cleanfilesdetails;
            }
        }

        /// <summary>
        /// Formats both sizes with two decimals in the site culture and replaces '0.00 GB' with '0
        /// GB'. showOptimized becomes true only when both round to zero, for example 0.004 GB and
        /// 0.001 GB; otherwise the value passed in is returned unchanged.
        /// </summary>
        private bool GetCleanFilesOptimizationDetails(SpaceRecoveredDetails cleanFilesSummary, double recoveredTempSize, double potentialTempSize, bool showOptimized)
        {
            var culture = GetCurrentCulture();
            var recoveredspace = Math.Round(recoveredTempSize, 2).ToString("F2", culture) + " GB";
            var pontentialspace = Math.Round(potentialTempSize, 2).ToString("F2", culture) + " GB";

            if (recoveredspace == "0.00 GB" || recoveredspace == "0 GB")
            {
                if (pontentialspace == "0.00 GB" || pontentialspace == "0 GB")
                {
                    showOptimized = true;
                }
            }
            cleanFilesSummary.Optimized = recoveredspace == "0.00 GB" ? "0 GB" : recoveredspace;
            cleanFilesSummary.ToBeOptimized = pontentialspace == "0.00 GB" ? "0 GB" : pontentialspace;
            return showOptimized;
        }

        private static VirusDeletedCountDetails GetAntiVirusSummary(List<ScanResult> antiVirus, bool isPlusUser)
        {
            // Sums deleted and detected virus and spyware counts over all records. Example:
            // records (2 virus and 1 spyware deleted, 4 and 1 detected) and (0 and 0 deleted, 1
            // and 0 detected) give Optimized '3' and ToBeOptimized '6'. Non-plus users get
            // IsOptimized false when any record exists, while an empty list keeps zeros and true.
            VirusDeletedCountDetails antivirusdetails = new VirusDeletedCountDetails() { Optimized = "0", ToBeOptimized = "0", IsOptimized = true };

            long virusDeleted = 0, virusDetected = 0;

            if (antiVirus != null && antiVirus.Count > 0)
            {
                foreach (var antivirus in antiVirus)
                {
                    virusDeleted += antivirus.VirusDeleted + antivirus.SpywareDeleted;
                    virusDetected += antivirus.VirusDetected + antivirus.SpywareDetected;
                }

                antivirusdetails.Optimized = virusDeleted.ToString();
                antivirusdetails.ToBeOptimized = virusDetected.ToString();

                if (!isPlusUser)
                {
                    antivirusdetails.IsOptimized = false;
                }
            }

            return antivirusdetails;
        }

        private FilesOptimizedDetails GetFilesOptimizedSummary(List<ScanResult> filesOptimized, bool isPlusUser, SoftwareScanLastScanTime lastScanTimes)
        {
            // Optimized sums OptimizationsDone across all records; ToBeOptimized sums
            // OptimizationsAvailable only for records whose Time equals the last tune-up scan
            // time. IsOptimized is false only for a non-plus user with nothing done and something
            // pending: 0 done with 5 pending gives false, and 2 done with 5 pending gives true.
            FilesOptimizedDetails fileoptimizeddetails = new FilesOptimizedDetails { Optimized = "0", ToBeOptimized = "0", IsOptimized = true };

            try
            {
                long OptimizedCount = 0, TobeOptimizedCount = 0;
                if (filesOptimized != null && filesOptimized.Count > 0)
                {
                    // The last-scan time is built the same way as in the clean-files summary,
                    // including the Int32 conversion and the exact match to the second.
                    var lastScanTime = string.IsNullOrEmpty(lastScanTimes.TunePerformanceLastScanTime) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture) : DateTime.Parse(ConvertUnixTimeToDateTime(Convert.ToInt32(lastScanTimes.TunePerformanceLastScanTime)), System.Globalization.CultureInfo.CurrentCulture);
                    foreach (var file in filesOptimized)
                    {
                        OptimizedCount += file.OptimizationsDone;

                        if (lastScanTime == file.Time)
                        {
                            TobeOptimizedCount += file.OptimizationsAvailable;
                        }
                    }

                    fileoptimizeddetails.Optimized = OptimizedCount.ToString();
                    fileoptimizeddetails.ToBeOptimized = TobeOptimizedCount.ToString();

                    if (isPlusUser || OptimizedCount > 0 || (OptimizedCount == 0 && TobeOptimizedCount == 0))
                    {
                        fileoptimizeddetails.IsOptimized = true;
                    }
                    else
                    {
                        fileoptimizeddetails.IsOptimized = false;
                    }
                }

                return fileoptimizeddetails;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred due to fetching optimized summary details: " + ex.Message);
                return fileoptimizeddetails;
            }
        }

        private OptimizationDetails GetNetworkOptimizedSummary(List<ScanResult> networkResults, bool isPlusUser, SoftwareScanLastScanTime lastScanTimes)
        {
            // Follows the same rules as the tune-up summary, but uses the network optimization
            // scan time.
            OptimizationDetails networkoptimizeddetails = new OptimizationDetails { Optimized = "0", ToBeOptimized = "0", IsOptimized = true };

            try
            {
                long OptimizedCount = 0, TobeOptimizedCount = 0;
                if (networkResults != null && networkResults.Count > 0)
                {
                    var lastScanTime = string.IsNullOrEmpty(lastScanTimes.OptimizeNetworkLastScanTime) ? DateTime.Parse(DateTime.MinValue.ToString(), System.Globalization.CultureInfo.CurrentCulture) : DateTime.Parse(ConvertUnixTimeToDateTime(Convert.ToInt32(lastScanTimes.OptimizeNetworkLastScanTime)), System.Globalization.CultureInfo.CurrentCulture);
                    foreach (var file in networkResults)
                    {
                        OptimizedCount += file.OptimizationsDone;

                        if (lastScanTime == file.Time)
                        {
                            TobeOptimizedCount += file.OptimizationsAvailable;
                        }
                    }

                    networkoptimizeddetails.Optimized = OptimizedCount.ToString();
                    networkoptimizeddetails.ToBeOptimized = TobeOptimizedCount.ToString();

                    if (isPlusUser || OptimizedCount > 0 || (OptimizedCount == 0 && TobeOptimizedCount == 0))
                    {
                        networkoptimizeddetails.IsOptimized = true;
                    }
                    else
                    {
                        networkoptimizeddetails.IsOptimized = false;
                    }
                }

                return networkoptimizeddetails;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred due to fetching network optimized summary details: " + ex.Message);
                return networkoptimizeddetails;
            }
        }

        private SoftwareScanLastScanTime GetDnDLastScanRecord()
        {
            try
            {
                // A null driver list makes ToList throw ArgumentNullException; that is caught
                // below and a default-constructed record is returned.
                var driversDetails = CentralDataStorePlugin.GetLastScanDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToList();
                var driversScanDetail = CentralDataStorePlugin.GetLastDriverScanCompleteDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return GetDriversDetails(IsCommercial(), driversScanDetail, driversDetails);
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetDnDLastScanRecord : " + ex.Message);
            }

            return new SoftwareScanLastScanTime();
        }

        private SoftwareScanLastScanTime GetDriversDetails(bool isCommercial, DriverScan driversScanDetail, List<DriverScanDetails> driversDetails)
        {
            // For commercial clients a non-empty list is first filtered by the history helper. The
            // counts compare DriverImportanceLevel text with the enum member names using ordinal
            // equality, so letter case must match. The scan time is empty unless the completed
            // scan has a positive ModifiedTime.
            if (isCommercial && driversDetails?.Count > 0)
            {
                driversDetails = _historyDetailsHelper.CommercialDriverList(driversDetails);
            }

            var securityDriver = driversDetails != null ? driversDetails.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.SecurityCritical.ToString()) : null;
            var recommendedDriver = driversDetails != null ? driversDetails.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.Recommended.ToString()) : null;
            var optionalDriver = driversDetails != null ? driversDetails.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.Optional.ToString()) : null;
            var criticalDriver = driversDetails != null ? driversDetails.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.Critical.ToString()) : null;

            return new SoftwareScanLastScanTime()
            {
                DriversLastScanTime = driversScanDetail != null && driversScanDetail.ModifiedTime > 0 ? Extension.ConvertToSystemDateTimeFromUnixTimeStamp(driversScanDetail.ModifiedTime).ToString() :
                String.Empty,
                DriverRecommended = recommendedDriver?.Count() ?? 0,
                DriverCritical = criticalDriver?.Count() ?? 0,
                DriverOptional = optionalDriver?.Count() ?? 0,
                DriverSecurity = securityDriver?.Count() ?? 0
            };
        }

        private System.Globalization.CultureInfo GetCurrentCulture()
        {
            // Culture priority: the DefaultCultureInfo app setting, then the current culture's
            // name, then the thread's culture name. The choice must appear in DefaultCultureLookup
            // as language and region parts split at '-', so 'de-DE' checks language 'de' with
            // culture 'DE'; anything not listed becomes en-US.
            var siteLanguage = CentralDataStorePlugin.GetAppSettingsValueAsync(EAppSetting.DefaultCultureInfo).ConfigureAwait(false).GetAwaiter().GetResult();
            string language = !string.IsNullOrEmpty(siteLanguage) ? siteLanguage : System.Globalization.CultureInfo.CurrentCulture.Name;

            if (string.IsNullOrEmpty(language))
            {
                language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }

            if (!ApplicationConstants.DefaultCultureLookup.Where(x => x.Language.Equals(language.Split('-')[0]) && x.Culture.Equals(language.Split('-')[1])).Any())
            {
                language = "en-US";
            }

            return new System.Globalization.CultureInfo(language);
        }

        private static string ConvertUnixTimeToDateTime(long unixTime)
        {
            // Adds the seconds to the Unix epoch. The epoch DateTime has Unspecified kind, which
            // ToLocalTime treats as UTC, so the result is local time. The value is returned as
            // current-culture text; for example, 86400 gives midnight UTC one day after the epoch,
            // shown in local time.
            DateTime dateTime = new DateTime(1970, 1, 1);
            dateTime = dateTime.AddSeconds(unixTime);
            dateTime = dateTime.ToLocalTime();
            return dateTime.ToString();
        }

        public bool IsCommercial()
        {
            // Commercial means the sub-client type equals one specific EProjectType value; any
            // exception is logged and gives false.
            try
            {
                var prjType = CentralDataStorePlugin.GetSubClientTypeAsync().GetAsyncResult(false);
                return prjType == EProjectType.TechDirect;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception at IsCommercial : " + ex.Message);
            }

            return false;
        }
        #endregion
    }
}
