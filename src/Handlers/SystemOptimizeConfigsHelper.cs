/*
 * Builds the two final messages sent to the UI when a system optimization scan completes or is
 * cancelled. One is a GetConfigs response with a header status code, per-area scan details
 * (drivers, hardware, boost performance, network, virus) and feature availability; the other is a
 * scan-results response with counts from the latest batch. SendFinalMessageToUI is the entry point
 * and first stores the scan source and scan error count in fields, which the status-code methods
 * read later. A passcode is kept in a field across calls, put back on the next response while it
 * stays valid, and removed before sending. After both sends, the current scan list is cleared and
 * the scan source is reset.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.CDM;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;
using Extension = Torritix.DordeTor.Client.Utilities.Extension;
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    public class SystemOptimizeConfigsHelper : ISystemOptimizeConfigsHelper
    {
        /// <summary>
        /// Services come from the constructor. The policy manager, warranty and data store are
        /// resolved from the plugin resolver on each property access.
        /// </summary>
        private readonly ILogger Logs = LogManager.GetLogger(typeof(SystemOptimizeConfigsHelper));
        private readonly IPluginResolver PluginResolver;
        private readonly IRunAllScanHelper RunAllScanHelper;
        private readonly IInitExtensionHelper InitExtensionHelper;
        /// <summary>
        /// Set at the start of SendFinalMessageToUI and reset to NotSet by FlushStateCode.
        /// GetHardwareScanStatusCode reads it, so HardwareNotConfigured can only result while a
        /// RunAll source is stored here.
        /// </summary>
        private EScanSource _scanSource;
        /// <summary>
        /// Number of entries in the scan error dictionary, taken when SendFinalMessageToUI starts.
        /// Any value of 1 or more makes the driver and virus status checks return
        /// ScanFailuresDetected, whatever the scan list holds.
        /// </summary>
        private int scanerrorcount;
        /// <summary>
        /// Passcode held across calls. GetFeaturesAvailable sets it from a response that carries
        /// one; RestoreValidPassCode clears it once it no longer validates.
        /// </summary>
        private object passcode;
        public SystemOptimizeConfigsHelper(IPluginResolver pluginResolver, IRunAllScanHelper runAllScanHelper, IInitExtensionHelper initExtensionHelper)
        {
            PluginResolver = pluginResolver;
            RunAllScanHelper = runAllScanHelper;
            InitExtensionHelper = initExtensionHelper;
        }

        /// <summary>
        /// The "as" cast gives null when the resolved object does not implement the interface.
        /// Every access calls the resolver again.
        /// </summary>
        public IPolicyManager PolicyManager =>
          PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;

        public IWarranty Warranty =>
          PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;

        public ICentralDataStore CentralDataStore =>
          PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
        public void SendFinalMessageToUI(IMessageRouterManager messageRouter, EScanSource scanSource)
        {
            // Step order matters: the error count and scan source must be stored before the header
            // is built, and the passcode must be on the response before the feature checks read
            // it.
            try
            {
                _scanSource = scanSource;
                // Snapshot of the error count. The per-area methods query the error dictionary
                // again, but the status-code checks use only this number.
                scanerrorcount = RunAllScanHelper.GetScanErrorCode().Count;
                BaseModel getConfigsResponse = CreateGetConfigsResponseAfterScan();

                // The response now carries the passcode, if it is still valid, so the temp admin
                // session checks in GetFeatureValue and GetPreferenceValue can see it.
                RestoreValidPassCode(getConfigsResponse);

                Logs.Info("Started processing SystemOptimization ScanResults request");
                EStatusCode scanStatusCode;
                // Header goes first because its out value, the overall status code, decides which
                // branch GetFeaturesAvailable takes two steps later.
                getConfigsResponse.MessageHeader.Message.Add("Header", GetHeaderDetails(out scanStatusCode));
                getConfigsResponse.MessageHeader.Message.Add("DriversUpdate", GetDriversScanDetails());
                getConfigsResponse.MessageHeader.Message.Add("Hardware", GetHardwareScanDetails());
                getConfigsResponse.MessageHeader.Message.Add("BoostPerformance", GetBoostPerformanceScanDetails());
                getConfigsResponse.MessageHeader.Message.Add("OptimizeNetwork", GetOptimizeNetworkScanDetails());
                getConfigsResponse.MessageHeader.Message.Add("VirusMalware", GetVirusMalwareScanDetails());
                getConfigsResponse.MessageHeader.Message.Add("FeaturesAvailable", GetFeaturesAvailable(scanStatusCode, getConfigsResponse));
                BaseModel viewSystemOptimizeScanResults = CreateResponseForScanResults();
                viewSystemOptimizeScanResults.MessageHeader.Message.Add("ScanResults", GetLastScanResultDtls());
                // The passcode is stripped only after every section is built, so the outgoing
                // GetConfigs response does not carry it. The field still holds it for the next
                // call.
                RemovePassCode(getConfigsResponse);
                messageRouter.SendMessageToExternalClient(getConfigsResponse);
                messageRouter.SendMessageToExternalClient(viewSystemOptimizeScanResults);
                Logs.Info("Sending Final Message to UI has Scan Completed/Cancelled");
                // Reached only after both messages are sent. If an exception ends the try block,
                // the scan list and scan source are left as they were.
                FlushStateCode();
            }
            catch (Exception ex)
            {
                // On any exception, only a scan-results message with Status set to false is sent.
                // The GetConfigs response is not sent.
                BaseModel viewSystemOptimizeScanResults = CreateResponseForScanResults();
                viewSystemOptimizeScanResults.MessageHeader.Status = false;
                messageRouter.SendMessageToExternalClient(viewSystemOptimizeScanResults);
                Logs.Error("Exception occured while processing SystemOptimization ScanResults:  " + ex.Message);
            }
        }

        /// <summary>
        /// Puts the stored passcode on the response only if it still validates. An invalid one is
        /// dropped from memory, so later calls neither add it nor validate it again.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void RestoreValidPassCode(BaseModel getConfigsResponse)
        {
            if (passcode != null)
            {
                Logs.Info("PassCode is present in the Memory..");
                if (UiPluginHelper.IsValidPassCode(PluginResolver, passcode))
                {
                    getConfigsResponse.MessageHeader.Message.Add("PassCode", passcode);
                    
                }
                else
                {
                    passcode = null;
                }
            }
            
        }

        [ExcludeFromCodeCoverage]
        private static void RemovePassCode(BaseModel getConfigsResponse)
        {
            // Null-conditional checks let a response without a header or message dictionary pass
            // through unchanged.
            if (getConfigsResponse?.MessageHeader?.Message?.ContainsKey("PassCode")==true)
            {
                getConfigsResponse.MessageHeader.Message.Remove("PassCode");
            }
        }

        /// <summary>
        /// Each helper adds its key only when the batch id in the DotNetIterator app setting
        /// matches the latest batch of its own scan type, so a key is missing when it does not
        /// match. The four lookups must run before the setting is cleared below.
        /// </summary>
        public Dictionary<string, object> GetLastScanResultDtls()
        {
            Logs.Info("Getting Last scan executed list");
            Dictionary<string, object> scans = new Dictionary<string, object>();
            DndLastScanId(scans);
            CleanfilesLastScanId(scans);
            FilesOptimizedLastScanId(scans);
            AntivirusLastScanId(scans);
            // Saves null into the DotNetIterator setting after the four comparisons, so the
            // setting no longer holds the batch id they matched against.
            CentralDataStore.SaveAppSettingValueAsync(EAppSetting.DotNetIterator, null, false).GetAsyncResult(false);
            return scans;
        }
        /// <summary>
        /// A cancelled run-all overrides everything: the header then reads ScanCancelled, and the
        /// scans are not checked. Otherwise the code comes from StatusCodeOfScansExecuted, and the
        /// same value goes back through the out parameter.
        /// </summary>
        public Dictionary<string, object> GetHeaderDetails(out EStatusCode scanStatusCode)
        {
            Logs.Info("Fetching the header details");
            Dictionary<string, object> header = new Dictionary<string, object>();
            if (!UiPluginHelper.IsRunAllCancelled)
            {
                scanStatusCode = StatusCodeOfScansExecuted();
                header.Add("StatusCode", scanStatusCode.ToString());

            }
            else
            {   
                header.Add("StatusCode", EStatusCode.ScanCancelled.ToString());
                scanStatusCode = EStatusCode.ScanCancelled;
            }
            return header;
        }
        public Dictionary<string, object> GetDriversScanDetails()
        {
            Logs.Info("Fetching the driver scan details");
            List<DriverScan> driverScans = CentralDataStore.GetDriverDetailsAsync().GetAsyncResult(false);
            // Latest driver scan by highest ID, skipping failed ones. A null list or no non-failed
            // entry leaves driverScan null and the date empty.
            DriverScan driverScan = driverScans?.Where(d => d.Status != EDriverScanStatus.Failed).OrderByDescending(x => x.ID).FirstOrDefault(); ;
            // ModifiedTime is read as a Unix timestamp and formatted as month/day/year, e.g.
            // 03/07/2024. The same conversion is used for every section in this class.
            string lastScanDate = driverScan != null ? Convert.ToInt64(driverScan.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy") : string.Empty;
            long driverScanEstimatedTimeValue = CentralDataStore.GetDriverScanEstimatedTimeAsync().GetAsyncResult(false);
            Dictionary<string, object> driverScanInfo = new Dictionary<string, object>();
            driverScanInfo.Add("LastScanDate", lastScanDate);
            driverScanInfo.Add("AverageScanTime", driverScanEstimatedTimeValue);
            Dictionary<string, string> errorkeyvalues = RunAllScanHelper.GetScanErrorCode();
            Dictionary<string, object> driverfailure = new Dictionary<string, object>();
            // Failure is a dictionary with the error text under "Type" when the error dictionary
            // has a DriversUpdate entry. Otherwise Failure is present with a null value.
            if (errorkeyvalues.ContainsKey(EOperationType.DriversUpdate.ToString()))
            {
                driverfailure.Add("Type", errorkeyvalues[EOperationType.DriversUpdate.ToString()]);
                driverScanInfo.Add("Failure", driverfailure);
            }
            else
            {
                driverScanInfo.Add("Failure", null);
            }
            return driverScanInfo;
        }
        /// <summary>
        /// Hardware failure type: with alerts enabled and a scheduled status, Warning gives
        /// "WARNING" and any other status gives "CRITICAL". Otherwise it is the HardwareCheck error
        /// text, or null when there is none.
        /// </summary>
        private string GetHardwareStatus()
        {
            Logs.Info("Getting Hardware alert type details");
            var hwStatus = CentralDataStore.GetHardWareStatusAndAlertTypeAsync().GetAsyncResult(false);
            bool isAlertEnabled = hwStatus.Item2;
            EHardwareStatus currentStatus = hwStatus.Item1;
            string HWLatestStatus = null;
            Dictionary<string, string> errorkeyvalues = RunAllScanHelper.GetScanErrorCode();
            if (isAlertEnabled && currentStatus != EHardwareStatus.NotScheduled)
            {
                HWLatestStatus = currentStatus == EHardwareStatus.Warning ? "WARNING" : "CRITICAL";
            }
            else
            {
                HWLatestStatus = errorkeyvalues.ContainsKey(EOperationType.HardwareCheck.ToString()) ? errorkeyvalues[EOperationType.HardwareCheck.ToString()] : null;
            }
            return HWLatestStatus;
        }
        public string GetCommodity()
        {
            Logs.Info("Fetching the commodity details");
            List<AlertDetails> alerts = CentralDataStore.GetAlertDetailsToBeProcessedAsync(false).GetAsyncResult(false);
            int commodityAlertCount = 0;
            string commodity = null;

            // A null or empty alert list gives null. If no alert has a commodity, the first alert
            // is used and its empty or null commodity is returned. For commodities "", "A", "B"
            // the count is 2, giving "Multiple"; for "", "A" it is 1, giving "A".
            if (alerts != null && alerts.Count > 0)
            {
                foreach (AlertDetails alert in alerts)
                {
                    if (!string.IsNullOrEmpty(alert.Commodity))
                    {
                        commodityAlertCount++;
                    }
                }
                // Two or more alerts that have a commodity give "Multiple". Otherwise the first
                // alert that has a commodity gives it.
                commodity = commodityAlertCount > 1 ? "Multiple" : (alerts.FirstOrDefault(a => !string.IsNullOrEmpty(a.Commodity)) ?? alerts.ElementAt(0)).Commodity;
            }
            return commodity;
        }
        public Dictionary<string, object> GetHardwareScanDetails()
        {
            Logs.Info("Fetching the hardware scan details");
            Dictionary<string, object> scanDetails = new Dictionary<string, object>();
            // Latest hardware diagnostic by highest Id. No entries leave the date as an empty
            // string.
            HardwareDiagResults hardwareDiagResult = CentralDataStore.GetHardwareDiagsAsync().GetAsyncResult(false).OrderByDescending(x => x.Id).FirstOrDefault();
            string lastScanDate = hardwareDiagResult != null ? Convert.ToInt64(hardwareDiagResult.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy") : string.Empty;
            long hwEstimatedTimeValue = CentralDataStore.GetHardwareScanEstimatedTimeAsync().GetAsyncResult(false);
            scanDetails.Add("LastScanDate", lastScanDate);
            scanDetails.Add("AverageScanTime", hwEstimatedTimeValue);
            // Unlike the other sections, Failure here is always a dictionary, and its Type and
            // Commodity values may be null.
            Dictionary<string, object> failure = new Dictionary<string, object>()
            {
                {
                    "Type",
                    GetHardwareStatus()
                },
                {
                    "Commodity",
                    GetCommodity()
                }
            };
            scanDetails.Add("Failure", failure);
            return scanDetails;
        }
        public Dictionary<string, object> GetBoostPerformanceScanDetails()
        {
            Logs.Info("Fetching the boost performance scan details");
            // Both lookups take the newest entry by Id whose DIY is null or empty. A null list
            // gives null through the null-conditional operator.
            CleanFile cleanFile = CentralDataStore.GetCleanFilesAsync().GetAsyncResult(false)?.OrderByDescending(x => x.Id).FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));
            TunePerformance tunePerformance = CentralDataStore.
                GetTunePerformanceAsync().GetAsyncResult(false)?.
                OrderByDescending(x => x.Id).
                FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));
            string lastScanDate = string.Empty;
            long averageScanTime;
            // Without a clean-file entry, the date comes from tune performance, and the average is
            // the tune estimate, or 2 when there is no tune entry either. With a clean-file entry,
            // the two estimates are averaged using integer division: 5 and 8 give 13 / 2 = 6.
            if (cleanFile == null)
            {
                lastScanDate = tunePerformance != null ? Convert.ToInt64(tunePerformance.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy") : string.Empty;
                averageScanTime = tunePerformance != null ? CentralDataStore.GetTunePerformanceEstimatedTimeAsync().GetAsyncResult(false) : 2L;
            }
            else
            {
                lastScanDate = Convert.ToInt64(cleanFile.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy");
                averageScanTime = (CentralDataStore.GetCleanFilesEstimatedTimeAsync().GetAsyncResult(false) + CentralDataStore.GetTunePerformanceEstimatedTimeAsync().GetAsyncResult(false)) / 2L;
            }
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("LastScanDate", lastScanDate);
            dictionary.Add("AverageScanTime", averageScanTime);
            Dictionary<string, string> errorkeyvalues = RunAllScanHelper.GetScanErrorCode();
            Dictionary<string, object> boostFailure = new Dictionary<string, object>();
            // The boost failure is keyed by the Boost software scan type name, not by an operation
            // type.
            if (errorkeyvalues.ContainsKey(ESoftwareScanType.Boost.ToString()))
            {
                boostFailure.Add("Type", errorkeyvalues[ESoftwareScanType.Boost.ToString()]);
                dictionary.Add("Failure", boostFailure);
            }
            else
            {
                dictionary.Add("Failure", null);
            }
            return dictionary;
        }
        public Dictionary<string, object> GetOptimizeNetworkScanDetails()
        {
            Logs.Info("Fetching the optimize network scan details");
            // Newest network optimization entry with an empty DIY by Id. The average time is read
            // from the store even when no entry exists.
            OptimizeNetwork optimizeNetwork = CentralDataStore.GetOptimizeNetworkAsync().GetAsyncResult(false)?.OrderByDescending(x => x.Id).FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));
            string lastScanDate = optimizeNetwork != null ? Convert.ToInt64(optimizeNetwork.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy") : string.Empty;
            long averageScanTime = CentralDataStore.GetOptimizeNetworkEstimatedTimeAsync().GetAsyncResult(false);
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("LastScanDate", lastScanDate);
            dictionary.Add("AverageScanTime", averageScanTime);
            Dictionary<string, object> networkFailure = new Dictionary<string, object>();
            Dictionary<string, string> errorkeyvalues = RunAllScanHelper.GetScanErrorCode();
            // Failure type comes from the error entry named after the Network software scan type.
            // Without that entry, Failure is null.
            if (errorkeyvalues.ContainsKey(ESoftwareScanType.Network.ToString()))
            {
                networkFailure.Add("Type", errorkeyvalues[ESoftwareScanType.Network.ToString()]);
                dictionary.Add("Failure", networkFailure);
            }
            else
            {
                dictionary.Add("Failure", null);
            }
            
            return dictionary;
        }
        public Dictionary<string, object> GetVirusMalwareScanDetails()
        {
            Logs.Info("Fetching the virus malware scan details");
            List<AntiVirus> antiViruses = CentralDataStore.GetAntiVirusScanDetailsAsync().GetAsyncResult(false);
            // Newest antivirus scan with an empty DIY by Id. A null list leaves the date empty.
            AntiVirus localAntivirus = antiViruses?.OrderByDescending(x => x.Id).FirstOrDefault(x => string.IsNullOrEmpty(x.DIY)); ;
            string lastScanDate = localAntivirus != null ? Convert.ToInt64(localAntivirus.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy") : string.Empty;
            long antivirusEstimatedTimeValue = CentralDataStore.GetAntivirusScanEstimatedTimeAsync().GetAsyncResult(false);
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("LastScanDate", lastScanDate);
            dictionary.Add("AverageScanTime", antivirusEstimatedTimeValue);
            Dictionary<string, object> virusFailure = new Dictionary<string, object>();
            // The virus failure is looked up under the literal key "Security", not under an enum
            // name.
            if(RunAllScanHelper.GetScanErrorCode().TryGetValue("Security", out string securityType))
            {
                virusFailure.Add("Type", securityType);
                dictionary.Add("Failure", virusFailure);
            }
            else
            {
                dictionary.Add("Failure", null);
            }
            return dictionary;
        }
        public Dictionary<string, object> GetFeaturesAvailable(EStatusCode scanstatuscode, BaseModel getConfigsResponse)
        {
            // Captures the passcode from the response into memory. RestoreValidPassCode then puts it
            // back on the next call.
            if (getConfigsResponse?.MessageHeader?.Message?.ContainsKey("PassCode") == true)
            {
                Logs.Info("PassCode is present in the Header, Hence Storing in Memory...");
                passcode = getConfigsResponse.MessageHeader.Message["PassCode"];
            }
            Logs.Info("Fetching the features available");
            Dictionary<string, object> availabilityDetails = new Dictionary<string, object>();
            // A hardware failure status passes true for all five areas, which forces
            // EntitlementEnabled to false, including for VirusMalware. Otherwise VirusMalware is
            // built by GetAntiVirusState instead of GetFeatureValue.
            if (scanstatuscode == EStatusCode.HardwareFailureDetected)
            {
                availabilityDetails.Add("DriversUpdate", GetFeatureValue(EFeatureName.DriverUpdate, EPreference.EnableScheduledAutomaticDriversUpdate, getConfigsResponse, true));
                availabilityDetails.Add("Hardware", GetFeatureValue(EFeatureName.Hardware, EPreference.EnableScheduledHardwareMonitoring, getConfigsResponse, true));
                availabilityDetails.Add("BoostPerformance", GetFeatureValue(EFeatureName.DiskOptimizer, EPreference.BoostPerformance, getConfigsResponse, true));
                availabilityDetails.Add("OptimizeNetwork", GetFeatureValue(EFeatureName.DataUsageUtility, EPreference.OptimizeSystemNetworkPerformance, getConfigsResponse, true));
                availabilityDetails.Add("VirusMalware", GetFeatureValue(EFeatureName.AntiVirusDetection, EPreference.DetectViruses, getConfigsResponse, true));
            }
            else
            {
                availabilityDetails.Add("DriversUpdate", GetFeatureValue(EFeatureName.DriverUpdate, EPreference.EnableScheduledAutomaticDriversUpdate, getConfigsResponse, false));
                availabilityDetails.Add("Hardware", GetFeatureValue(EFeatureName.Hardware, EPreference.EnableScheduledHardwareMonitoring, getConfigsResponse, false));
                availabilityDetails.Add("BoostPerformance", GetFeatureValue(EFeatureName.DiskOptimizer, EPreference.BoostPerformance, getConfigsResponse, false));
                availabilityDetails.Add("OptimizeNetwork", GetFeatureValue(EFeatureName.DataUsageUtility, EPreference.OptimizeSystemNetworkPerformance, getConfigsResponse, false));
                availabilityDetails.Add("VirusMalware", GetAntiVirusState());
            }

            return availabilityDetails;

        }

        /// <summary>
        /// Antivirus availability for the normal path. A null response is passed, so any temp admin
        /// session check inside GetPreferenceValue receives null.
        /// </summary>
        private Dictionary<string, object> GetAntiVirusState()
        {
            Dictionary<string, object> value = new Dictionary<string, object>()
            {
                {
                    "EntitlementEnabled",
                    IsAntiVirusEnabled()
                },
                {
                    "ITAdminEnabled",
                    GetPreferenceValue(EPreference.DetectViruses, null)
                }
            };
            return value;
        }

        /// <summary>
        /// Builds EntitlementEnabled and ITAdminEnabled for one area. When isFailureDetected is
        /// true, EntitlementEnabled is false. Otherwise it is true if the policy feature state is
        /// true; for DriverUpdate or Hardware only, a valid temp admin session or an IT admin
        /// allowance on the feature name also makes it true.
        /// </summary>
        private Dictionary<string, object> GetFeatureValue(EFeatureName eFeatureName, EPreference ePreference, BaseModel getConfigsResponse, bool isFailureDetected = false)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>()
            {
                {
                    "EntitlementEnabled",
                    isFailureDetected ? !isFailureDetected : (PolicyManager.GetFeatureStateAsync(eFeatureName).GetAsyncResult(false) || ((eFeatureName.Equals(EFeatureName.DriverUpdate) || eFeatureName.Equals(EFeatureName.Hardware))
                    && (UiPluginHelper.IsTempAdminSessionValid(PluginResolver, getConfigsResponse, TempAdminAccessPasscodePage.SystemOptimization)
                    || UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, eFeatureName.ToString()))))
                },
                {
                    "ITAdminEnabled",
                    GetPreferenceValue(ePreference, getConfigsResponse)
                }
            };
            return dictionary;
        }
        private bool GetPreferenceValue(EPreference preference, BaseModel getConfigsResponse)
        {
            // The sub-client type decides which rule sets the value. Only Consumer and XMode have
            // special rules; every other type reads the stored preference.
            EProjectType subClientType = CentralDataStore.GetSubClientTypeAsync().GetAsyncResult(false);
            if (subClientType.Equals(EProjectType.Consumer))
            {
                // Consumer: every preference is true except scheduled hardware monitoring, which
                // needs a valid temp admin session on the system optimization page.
                return preference != EPreference.EnableScheduledHardwareMonitoring || UiPluginHelper.IsTempAdminSessionValid(PluginResolver, getConfigsResponse, TempAdminAccessPasscodePage.SystemOptimization);
            }
            else if (subClientType.Equals(EProjectType.XMode) && preference == EPreference.EnableScheduledHardwareMonitoring)
            {
                // XMode applies this rule only to scheduled hardware monitoring: a temp admin
                // session or an IT admin allowance on the preference name. Other XMode preferences
                // fall through to the stored value.
                return UiPluginHelper.IsTempAdminSessionValid(PluginResolver, getConfigsResponse, TempAdminAccessPasscodePage.SystemOptimization) || UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, preference.ToString());
            }
            else
            {
                return Extension.ToBoolean(CentralDataStore.GetPreferenceValueAsync(preference).GetAsyncResult(false));
            }
        }
        /// <summary>
        /// Without "Hardware" in the list, the result is NotScanned. The two checks below exclude
        /// each other, since the first needs a status other than NotScheduled. So the result is
        /// HardwareFailureDetected, HardwareNotConfigured (only when the stored scan source is
        /// RunAll), or NotScanned.
        /// </summary>
        public EStatusCode GetHardwareScanStatusCode(List<string> componnetsScanList)
        {
            EStatusCode statuscode = EStatusCode.NotScanned;
            if (componnetsScanList.Contains("Hardware"))
            {
                var hwStatus = CentralDataStore.GetHardWareStatusAndAlertTypeAsync().GetAsyncResult(false);
                bool isAlertEnabled = hwStatus.Item2;
                EHardwareStatus currentStatus = hwStatus.Item1;
                
                if (isAlertEnabled && currentStatus != EHardwareStatus.NotScheduled)
                {
                    statuscode = EStatusCode.HardwareFailureDetected;
                }

                if (currentStatus == EHardwareStatus.NotScheduled && _scanSource == EScanSource.RunAll)
                {
                    statuscode = EStatusCode.HardwareNotConfigured;
                }
                
            }
            return statuscode;
        }

        public bool IsAntiVirusEnabled()
        {
            IUICoreProcessor uiCoreProcessor = UIPlugin.DependencyContainer.GetService<IUICoreProcessor>();
            // Antivirus counts as allowed when the policy feature state is false, which is the
            // reverse of how GetFeatureValue reads feature states.
            bool isAntivirusAllowed = !PolicyManager.GetFeatureStateAsync(EFeatureName.AntiVirusDetection).GetAsyncResult(false);
            int antiVirusAvailability = UIEntitlementUtilityHelper.CheckAntiVirusAvalibility(CentralDataStore, uiCoreProcessor);
            // True only when allowed and the availability helper returns exactly 2.
            return isAntivirusAllowed && antiVirusAvailability == 2;
        }

        private void CleanfilesLastScanId(Dictionary<string, object> scan)
        {
            // The stored batch id is compared as a string with the newest clean-file BatchId, so
            // they must have the same text form to match.
            var lastbatchid = CentralDataStore?.GetAppSettingsValueAsync(EAppSetting.DotNetIterator).GetAsyncResult(false);
            // Newest clean-file batch by BatchId. FirstOrDefault(x => true) matches any element,
            // so it is the first element after sorting.
            var latestbatchId = CentralDataStore.GetCleanFilesAsync().GetAsyncResult(false).OrderByDescending(x => x.BatchId).FirstOrDefault(x => true)?.BatchId;
            if (lastbatchid == latestbatchId.ToString())
            {
                LastExecutedScanResults results = InitExtensionHelper.GetLastExecutedScanResults();
                // Adds the optimized space-recovered value from the last executed scan results.
                scan.Add("SpaceRecovered", results.LastSpaceRecovered.Optimized);
            }
        }

        private void AntivirusLastScanId(Dictionary<string, object> scan)
        {
            var lastbatchid = CentralDataStore?.GetAppSettingsValueAsync(EAppSetting.DotNetIterator).GetAsyncResult(false);
            // Unlike the other three lookups, antivirus scans are ordered by Id, and that entry's
            // BatchId is compared.
            var latestbatchId = CentralDataStore.GetAntiVirusScanDetailsAsync().GetAsyncResult(false)
                .OrderByDescending(x => x.Id).FirstOrDefault(x => true)?.BatchId;
            if (lastbatchid == latestbatchId.ToString())
            {
                LastExecutedScanResults results = InitExtensionHelper.GetLastExecutedScanResults();
                // The value reported as VirusDetectedCount is read from the ToBeOptimized part of
                // LastVirusDeletedCount.
                scan.Add("VirusDetectedCount", results.LastVirusDeletedCount.ToBeOptimized);
            }
        }

        private void DndLastScanId(Dictionary<string, object> scan)
        {
            var lastbatchid = CentralDataStore?.GetAppSettingsValueAsync(EAppSetting.DotNetIterator).GetAsyncResult(false);
            // Newest driver batch by BatchId, compared with the stored batch id.
            var latestbatchId = CentralDataStore.GetDriverDetailsAsync().GetAsyncResult(false).OrderByDescending(x => x.BatchId).FirstOrDefault(x => true)?.BatchId;
                if (lastbatchid == latestbatchId.ToString())
                {
                // UpdatesAvailable is the count of entries from the last driver scan, sent as
                // text, e.g. "4".
                var driverScanDetails = CentralDataStore.GetLastScanDriverDetailsAsync().GetAsyncResult(false);
                int availableUpdateCount = driverScanDetails.Count;
                scan.Add("UpdatesAvailable", availableUpdateCount.ToString());
            }
        }
        private void FilesOptimizedLastScanId(Dictionary<string, object> scan)
        {
            
            var lastbatchid = CentralDataStore?.GetAppSettingsValueAsync(EAppSetting.DotNetIterator).GetAsyncResult(false);
            // Newest tune-performance batch by BatchId. A match adds the optimized file count.
            var latestbatchId = CentralDataStore.GetTunePerformanceAsync().GetAsyncResult(false).OrderByDescending(x => x.BatchId).FirstOrDefault(x => true)?.BatchId;

            if (lastbatchid == latestbatchId.ToString())
            {
                LastExecutedScanResults results = InitExtensionHelper.GetLastExecutedScanResults();
                scan.Add("FilesOptimized", results.LastFilesOptimized.Optimized);
            }
        }
        /// <summary>
        /// Priority: a hardware failure wins, then a driver code, then a virus code, and then the
        /// hardware code, or UnKnownError when that code is NotScanned too. Because driver and
        /// virus checks return ScanFailuresDetected whenever errors were recorded, errors outrank
        /// everything but a hardware failure.
        /// </summary>
        private EStatusCode StatusCodeOfScansExecuted()
        {
            List<string> componnetsScanList = RunAllScanHelper.GetCurrentScanList();
        EStatusCode scanStatusCode;
            EStatusCode hardwarescancode = GetHardwareScanStatusCode(componnetsScanList);
            if (hardwarescancode != EStatusCode.HardwareFailureDetected)
            {
                EStatusCode driverscancode = DriversScanStatusCode(componnetsScanList);
                if (driverscancode == EStatusCode.NotScanned)
                {
                    EStatusCode virusscancode = VirusScanStatusCode(componnetsScanList);
                    if (virusscancode == EStatusCode.NotScanned)
                    {
                        // Reached when neither drivers nor virus produced a code. For example, a
                        // list with "Hardware" and "VirusMalware" and no errors makes both
                        // single-scan checks NotScanned, so the hardware code is used, or
                        // UnKnownError when it is also NotScanned.
                        scanStatusCode = hardwarescancode == EStatusCode.NotScanned ? EStatusCode.UnKnownError : hardwarescancode;
                    }
                    else
                    {
                        scanStatusCode = virusscancode;
                    }
                }
                else
                {
                    // For example, a list with only "DriversUpdate", no errors and an installed
                    // count of "3" gives UpdateAvailable here.
                    scanStatusCode = driverscancode;
                }
            }
            else
            {
                scanStatusCode = hardwarescancode;
            }
            return scanStatusCode;
        }
        private EStatusCode VirusScanStatusCode(List<string> componnetsScanList)
        {
            EStatusCode statuscode = EStatusCode.NotScanned;
            // The virus result is computed only when this run recorded no errors and the list
            // holds only "VirusMalware". A multi-component run stays NotScanned.
            if (scanerrorcount < 1)
            {
                if (componnetsScanList.Count == 1 && componnetsScanList.Contains("VirusMalware"))
                {
                    // The check is whether the count text equals "0". Any other count, such as
                    // "10", counts as threats found.
                    if (InitExtensionHelper.GetLastExecutedScanResults().LastVirusDeletedCount.ToBeOptimized != "0")
                    {
                        statuscode = EStatusCode.ThreatsFound;
                    }
                    else
                    {
                        statuscode = EStatusCode.NoCriticalHealthIssue;
                    }
                }
            }
            else
            {
                statuscode = EStatusCode.ScanFailuresDetected;
            }
            return statuscode;
        }
        private EStatusCode DriversScanStatusCode(List<string> componnetsScanList)
        {
            EStatusCode statuscode = EStatusCode.NotScanned;
            // The driver result follows the same rule, but needs a list holding only
            // "DriversUpdate". Recorded errors give ScanFailuresDetected.
            if (scanerrorcount < 1)
            {
                if (componnetsScanList.Count == 1 && componnetsScanList.Contains("DriversUpdate"))
                {
                    // Same test as the virus check: only a count of "0" counts as no critical
                    // update.
                    if (InitExtensionHelper.GetLastExecutedScanResults().LastUpdatesInstalledCount.Optimized != "0")
                    {
                        statuscode = EStatusCode.UpdateAvailable;
                    }
                    else
                    {
                        statuscode = EStatusCode.NoCriticalUpdate;
                    }
                }
            }
            else
            {
                statuscode = EStatusCode.ScanFailuresDetected;
            }
            return statuscode;
        }

        /// <summary>
        /// The scan-results message uses the ViewSystemOptimizeScanResultsHandler message id and
        /// command. It is built both on success and in the exception path.
        /// </summary>
        private static BaseModel CreateResponseForScanResults()
        {
            return UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping()
            {
                MessageID = UIAgentCommandMapping.ViewSystemOptimizeScanResultsHandler.MessageID,
                Command = UIAgentCommandMapping.ViewSystemOptimizeScanResultsHandler.Command
            });
        }

        /// <summary>
        /// The final configs message uses fixed "SystemOptimization" and "GetConfigs" values, and
        /// its sections are added by SendFinalMessageToUI.
        /// </summary>
        private static BaseModel CreateGetConfigsResponseAfterScan()
        {
            BaseModel baseModel = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping()
            {
                MessageID = "SystemOptimization",
                Command = "GetConfigs"
            });
            return baseModel;
        }

        private void FlushStateCode()
        {
            // Clears the list that GetCurrentScanList returns and resets the scan source. Until
            // both are set again, the status checks see an empty scan list, and
            // HardwareNotConfigured cannot result.
            RunAllScanHelper.GetCurrentScanList().Clear();
            _scanSource = EScanSource.NotSet;
        }
    }
}
