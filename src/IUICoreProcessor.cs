using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.DomainModel.Notification;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using System.Collections.Generic;
using System.Threading;

#pragma warning disable CS0067
#pragma warning disable CS0219
namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// UI Core interface definition
    /// </summary>
    public interface IUICoreProcessor
    {
        /// <summary>
        /// Gets or sets whether the init extension message was sent
        /// </summary>
        bool IsInitUiExtnSent { get; set; }

        /// <summary>
        /// Gets or sets the event wait for which will be triggered when init extension completed
        /// </summary>
        EventWaitHandle InitUiExtnAutoReset { get; set; }

        /// <summary>
        /// Returns whether the connected UI can take up a new session
        /// </summary>
        /// <returns>Integer representing availability status</returns>
        int GetUserConsentAvailability();

        /// <summary>
        /// To get the Get Schedule Scan Settings.
        /// </summary>
        /// <returns></returns>
        Dictionary<string, object> GetScheduleScanSettings();

        /// <summary>
        /// To set update Schedule Scan Settings .
        /// </summary>
        /// <returns></returns>
        void UpdateScheduleScanSettings(BaseModel request);

        /// <summary>
        /// Whatherthe anti virus feature is enabled or not.
        /// </summary>
        /// <returns>Anti virus availability</returns>
        int GetAntiVirusAvailability();

        /// <summary>
        /// To check for update when TorritixUpdate is installed
        /// </summary>
        void CheckForUpdate();

        /// <summary>
        /// To fetch warranty details on UI launch
        /// </summary>
        void CheckWarrantyOnUILaunch();

        /// <summary>
        /// Whether the micro survey is enabled or not.
        /// </summary>
        /// <returns>Boolean</returns>
        bool IsMicroSurveyEnabled();

        /// <summary>
        /// Adds additional messages mapped with HardwareTest page to response, if REST API is disabled.
        /// </summary>
        /// <param name="Response">Response content</param>
        /// <param name="HardwareIssues">List of hardware issues</param>
        void AddPurchaseUrlMessageToResponse(BaseModel Response, List<HardwareIssue> HardwareIssues);

        /// <summary>
        /// Get the CRUOnsite checkbox validation in hardware test page 
        /// </summary>
        /// <param name="request">Request</param>
        bool IsCRUOnsiteChecked(BaseModel request);

        /// <summary>
        /// To Get the CRU details in hardware test page 
        /// </summary>
        /// <param name="cruIsChecked">Whether CRU onsite is checked</param>
        List<CruDetails> GetSummaryDescription(bool cruIsChecked, out bool FRUMailIn, out string caseType, string caseID = "", bool isTakeOver = false);

        /// <summary>
        /// To handle the feature mapping info based on privilege
        /// </summary>
        /// <param name="featuresBasedOnPrivilege">Features based on privilege</param>
        void UpdateFeaturesBasedOnPrivilegeBasedOnSiteConfig(FeaturesBasedOnPrivilege featuresBasedOnPrivilege);

        /// <summary>
        /// To check either FRUonSite is Available to Home
        /// </summary>
        string GetHardwareTileHoverText(ETileButton eTileButton);

        /// <summary>
        /// To get the case open Notification List.
        /// </summary>
        /// <param name="takeOverNotificationList">existing notificaiton list</param>
        /// <returns></returns>
        List<TakeOverNotificationDetails> HandleOpenCaseNotification(List<TakeOverNotificationDetails> takeOverNotificationList);

        /// <summary>
        /// Conatct torritix required to show in alert detection and both CRU onsite option enabled.
        /// </summary>  
        /// <returns></returns>
        bool IsContactTorritixSubTitleRequred(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess);

        /// <summary>
        /// To Check whether backend process should attempt to proceed further or to terminate, when running in admin session launched by user in restricted environment.
        /// </summary>
        /// <param name="featureName">feature name which user launched temp access</param>
        /// <param name="launchContext">admin session launch context on UI for the feature</param>
        /// <param name="message">request message from UI</param>
        bool IsFeatureEnabledDuringTemporaryAdminSession(EFeatureName featureName, ELaunchContext launchContext, BaseModel message, TempAdminAccessPasscodePage pageName);

        /// <summary>
        /// Check for offer Store Features Available.
        /// </summary>
        /// <param name="centralDataStore"></param>
        /// <param name="device"></param>
        /// <param name="warrantyDetails"></param>
        /// <param name="warrantyList"></param>
        /// <param name="Warranty"></param>
        /// <param name="PolicyProcessor"></param>
        /// <returns></returns>
        OfferStoreStatusDetails CheckOfferStoreFeaturesAvailablity(ICentralDataStore centralDataStore, DeviceDetails device, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList, IWarranty Warranty, IPolicyManager PolicyProcessor);

        /// <summary>
        /// To check offer store Tile Availability for UI
        /// </summary>
        /// <param name="offerStoreStatusDetails"></param>
        /// <returns></returns>
        bool CheckOfferStoreMarketingTileAvalibility(OfferStoreStatusDetails offerStoreStatusDetails);
        /// <summary>
        /// To Get the Data Migration Entitlement level from Entitlement Framework
        /// </summary>
        /// <param name="centralDataStore"></param>
        /// <param name="endOfLifeTimeStamp"></param>
        /// <param name="warranty"></param>
        /// <param name="warrantyList"></param>
        /// <param name="Warranty"></param>
        /// <param name="PolicyProcessor"></param>
        /// <returns></returns>
        MigrationEntitlementDetails GetDataMigrationEntitlement(ICentralDataStore centralDataStore, string endOfLifeTimeStamp, WarrantyDetails warranty, List<WarrantyDetails> warrantyList, IWarranty Warranty, IPolicyManager PolicyProcessor);

        /// <summary>
        /// to save the seed value in plugin invokes
        /// </summary>
        /// <returns></returns>
        void SaveSeedValueinRegistry();
    }
}
