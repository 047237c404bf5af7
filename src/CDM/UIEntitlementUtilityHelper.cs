using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DataMigration;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.OsRecovery;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.CDM
{
    /// <summary>
    /// Helper class for entitlement check of CDM , Offerstore and Hardware failure banner
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class UIEntitlementUtilityHelper
    {
        /// <summary>
        /// Logger instance
        /// </summary> 
        static readonly ILogger Logger = LogManager.GetLogger(typeof(UIEntitlementUtilityHelper));

        /// <summary>
        /// Creates data migration banner response
        /// </summary>
        /// <param name="response">Base model for UI</param>
        /// <param name="centralDataStore">Instance of ICentralDataStore interface to request central store information</param>
        /// <param name="uICoreProcessor">Instance of IUICoreProcessor interface to request UI core process information</param> 
        /// <param name="Warranty">Instance of IWarranty interface to request Warranty related information</param> 
        /// <param name="PolicyProcessor">Instance of IPolicyManager interface to request PolicyProcessor related information</param>
        /// <param name="isCdmWarrantyChange">To check whether status change is due to warranty change event.</param>
        public static void BannerDetailsResponse(BaseModel response, ICentralDataStore centralDataStore, IUICoreProcessor uICoreProcessor, IWarranty Warranty, IPolicyManager PolicyProcessor,bool isCdmWarrantyChange = false)
        {
            // These calls block on async work, so this method runs synchronously on the caller's
            // thread.
            var warranty = centralDataStore.GetWarrantyAsync().GetAsyncResult();
            var warrantyList = centralDataStore.GetWarrantyListAsync().GetAsyncResult();
            var device = centralDataStore.GetDeviceDetailsAsync().GetAsyncResult();

            OsRecoveryBannerDetails osRecovery = new()
            {
                OSRecoveryViewProgress = OsRecoveryUtilities.IsOSRecoveryViewProgress
            };

            ManualUpgradeBannerDetails upgradeBannerDetails = new()
            {
                IsUpdateComplete = false,
                ShowBanner = false
            };

            // An unreadable setting falls back to NotStarted. A Complete state is reset before the
            // banner is shown, so the upgrade banner appears only once per completion.
            if (EnumUtility<EManualUpgradeState>.TryParse(centralDataStore.GetAppSettingsValueAsync(EAppSetting.ManualUpgradeDetailedStatus).GetAsyncResult(), EManualUpgradeState.NotStarted) == EManualUpgradeState.Complete)
            {
                _ = centralDataStore.SaveAppSettingValueAsync(EAppSetting.ManualUpgradeDetailedStatus, EManualUpgradeState.NotStarted.ToString()).GetAsyncResult();

                upgradeBannerDetails.IsUpdateComplete = true;
                upgradeBannerDetails.ShowBanner = true;
            }

            //To prevent Migration banner from showing up when OS recovery is active
            MigrationEntitlementDetails entitlement = new();
            // While an OS recovery is in progress the entitlement is left as a default object and
            // never queried.
            if (!osRecovery.OSRecoveryViewProgress)
            {               
                entitlement = uICoreProcessor.GetDataMigrationEntitlement(centralDataStore, device.SystemEndOfLife.ToString(), warranty, warrantyList, Warranty, PolicyProcessor);
                // A warranty change event forces the migration banner on, even when the
                // entitlement itself would hide it.
                if (entitlement is not null && isCdmWarrantyChange && !entitlement.ShowMigrationBanner)
                {
                    entitlement.ShowMigrationBanner = true;
                }
            }

            OfferStoreStatusDetails offerStoreStatus = uICoreProcessor.CheckOfferStoreFeaturesAvailablity(centralDataStore, device, warranty, warrantyList, Warranty, PolicyProcessor);
            bool offerstoreMarketingTileAvalibility = uICoreProcessor.CheckOfferStoreMarketingTileAvalibility(offerStoreStatus);

            var hardwarefailureBanner = new Dictionary<string, object>
                        {
                            {"Type", GetHardwareStatus(centralDataStore)},
                            {"Commodity", GetCommodity(centralDataStore)}
                        };

            // The hardware banner is sent as null whenever there is no alert type, even if a
            // commodity was found.
            response.MessageHeader.Message.Add("HardwareFailureBanner", hardwarefailureBanner["Type"] == null ? null : hardwarefailureBanner);
            response.MessageHeader.Message.Add("Migration", entitlement);
            response.MessageHeader.Message.Add("OSRecovery", osRecovery);
            response.MessageHeader.Message.Add("IsOfferStoreAvailable", offerstoreMarketingTileAvalibility);
            response.MessageHeader.Message.Add("ManualUpgrade", upgradeBannerDetails);
            //Marketing Tile Parameters
            MarketingTilesForWarranty(response, device, warranty, Warranty);

            // Calling this also stores the antivirus value in the app settings.
            response.MessageHeader.Message.Add("AVScan", CheckAntiVirusAvalibility(centralDataStore, uICoreProcessor));
            response.MessageHeader.Message.Add("WarrantyBanner", CheckForWarrantyBanner(centralDataStore, warranty));
            Logger.Info("Entitlement details sent from Core to UI");
        }

        /// <summary>
        /// Returns Hardware alert status
        /// </summary>
        /// <param name="centralDataStore">Instance of ICentralDataStore interface to request central store information</param> 
        /// <returns>Hardware Status</returns>
        private static string GetHardwareStatus(ICentralDataStore centralDataStore)
        {
            (EHardwareStatus hardwareStatus, bool serverAlert, bool clientAlert) = centralDataStore.GetHardWareStatusAndAlertTypeAsync().GetAsyncResult();

            string type = null;
            // A type is produced only for a server-side alert with a status other than None. Every
            // non-Warning status is reported as "CRITICAL".
            if (serverAlert && hardwareStatus != EHardwareStatus.None)
            {
                type = hardwareStatus == EHardwareStatus.Warning ? "WARNING" : "CRITICAL";
            }
            return type;
        }

        /// <summary>
        /// Returns Commodity of hardware alert
        /// </summary>
        private static string GetCommodity(ICentralDataStore centralDataStore)
        {
            // Only alerts with a non-empty commodity are counted, and the single-alert case reads
            // the first alert that has a non-empty commodity.
            var hardwareAlerts = centralDataStore.GetAlertDetailsToBeProcessedAsync(false).GetAsyncResult();
            var alertCount = 0;
            string commodity = null;
            if (hardwareAlerts != null && hardwareAlerts.Count > 0)
            {
                foreach (AlertDetails alert in hardwareAlerts)
                {
                    if (!string.IsNullOrEmpty(alert.Commodity))
                    {
                        alertCount++;
                    }
                }
                // Example: alerts with commodities "Battery" and "Fan" give "Multiple"; a single
                // alert with "Battery" gives "Battery".
                commodity = alertCount > 1 ? "Multiple" : (hardwareAlerts.FirstOrDefault(a => !string.IsNullOrEmpty(a.Commodity)) ?? hardwareAlerts.ElementAt(0)).Commodity;
            }
            return commodity;
        }

        /// <summary>
        /// Method to send parameter related to marketing tiles
        /// </summary>
        /// <param name="response">Response object</param>
        /// <param name="device">Device details</param>
        /// <param name="warranty">Warranty details</param>
        /// <param name="Warranty">Instance of IWarranty</param> 
        private static void MarketingTilesForWarranty(BaseModel response, DeviceDetails device, WarrantyDetails warranty, IWarranty Warranty)
        {
            // Sending parameters status for marketing tile UI update
            response.MessageHeader.Message.Add("IsProSupportPlusUpgradeEligible", Warranty.CheckProSupportPlusUpgradeEligibleAsync(device.Model, warranty).GetAsyncResult());
            // The premium visibility check is always called with null warranty details.
            response.MessageHeader.Message.Add("IsPremiumSupportPlusUpgradeEligible", Warranty.TorritixPremiumServiceVisibilityAsync(device.Model, null).GetAsyncResult());
        }

        /// <summary>
        /// Get anti virus availability details
        /// </summary>
        /// <param name="centralDataStore">Instance of ICentralDataStore interface to request central store information</param> 
        /// <param name="uICoreProcessor">Instance of IUICoreProcessor interface to request UI core process information</param> 
        /// <returns>integer availability status</returns>
        public static int CheckAntiVirusAvalibility(ICentralDataStore centralDataStore, IUICoreProcessor uICoreProcessor)
        {
            try
            {
                int updatedValue = uICoreProcessor.GetAntiVirusAvailability();
                // The save is not awaited, so its failure does not reach this catch block.
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.AntiVirusAvailable, updatedValue.ToString());

                return updatedValue;
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while finding Anti Virus Avalibility  : " + e.Message);
                // On failure 0 is returned as the availability status.
                return 0;
            }
        }

        /// <summary>
        /// Check if it to display warraty banner
        /// </summary>
        /// <param name="centralDataStore">Instance of ICentralDataStore interface to request central store information</param>
        /// <param name="warrantyDetails">Warranty details</param>
        /// <returns>True/False based on warranty expiry</returns>
        private static bool CheckForWarrantyBanner(ICentralDataStore centralDataStore, WarrantyDetails warrantyDetails)
        {
            bool showWarrantyBanner = true;
            // Only the whole-day difference is compared, and it is negative once the warranty has
            // expired.
            var timeUntilExpiry = warrantyDetails.ExpiryDate.Date - DateTime.Now.Date;
            var remainingDaysInEndOfLife = centralDataStore.GetSystemEndOfLifeRemainingDaysAsync().GetAsyncResult();

            Logger.Debug($"Warranty-Details = {warrantyDetails.DisplayName}, \n {warrantyDetails.ExpiryDate}, End of system life in {remainingDaysInEndOfLife}");
            // The banner is hidden when the system has fewer than 30 days of life left or the
            // warranty has more than 60 days to run. Example: an expiry 45 days away with 200 days
            // of life left shows the banner.
            if (remainingDaysInEndOfLife < 30 || timeUntilExpiry.Days > 60)
            {
                showWarrantyBanner = false;
            }

            return showWarrantyBanner;
        }
    }
}
