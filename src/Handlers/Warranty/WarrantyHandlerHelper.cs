/*
 * Builds the warranty launch string for the UI and sends it as a redirect. GetWarrantyArguments
 * fetches the current warranty, the warranty list, the longest expiry date and the states of three
 * features, then packs twelve values into one underscore-separated string beginning with
 * "warranty_"; GetWarrantyDisplayName picks the name shown. CheckForWarranty puts that string
 * under Page in an InstanceRedirect message and, if the UI extension init has not been sent, waits
 * up to ten seconds before sending. The feature states live in a static property that each call
 * overwrites.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.FeatureMappings;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Warranty
{
    /// <summary>
    /// This class defines helper methods for warranty handlers
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class WarrantyHandlerHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WarrantyHandlerHelper));

        /// <summary>
        /// The three features whose states are requested; all three are read back when the
        /// arguments string is built.
        /// </summary>
        static IList<EFeatureName> featureNames = new List<EFeatureName>() { EFeatureName.warrantyDashboardChat, EFeatureName.ScdPurchase, EFeatureName.OfferStore };

        static IEnumerable<DordeTorFeatures> featuresColletion{ get; set; } = null;

        /// <summary>
        /// This method prepares the launch arguments to invoke the warranty modal
        /// </summary>
        /// <returns></returns>
        public static string GetWarrantyArguments(ICentralDataStore centralDataStore, IWarranty warrantyPlugin, IPolicyManager policyProcessor, IUICoreProcessor uICoreProcessor)
        {
            // Stays empty when the warranty is null or any fetch throws, so callers then send an
            // empty Page.
            string warrantyArguments = string.Empty;
            try
            {
                // Each GetAsyncResult blocks on its task in turn; true is passed to both warranty
                // fetches.
                var warranty = warrantyPlugin.GetWarrantyAsync(true).GetAsyncResult<WarrantyDetails>();
                var warrantyList = warrantyPlugin.GetWarrantyListAsync(true).GetAsyncResult<List<WarrantyDetails>>();
                // The end date shown comes from the longest expiry across the warranty and the
                // list, not the current warranty alone.
                var longestWarrantyDate = warrantyPlugin.GetLongestWarrantyExpiryDateAsync(warranty, warrantyList).GetAsyncResult<DateTime>();
                // Replaces the static collection left by the previous call.
                featuresColletion = policyProcessor.GetFeatureStateAsync(FeatureMappingHelper.PrepareRequiredFeaturesList(featureNames)).GetAsyncResult<IEnumerable<DordeTorFeatures>>(); 

                if (warranty is not null)
                {
                    // Invariant culture keeps the MM/dd/yyyy format with slashes regardless of the
                    // machine's locale.
                    var serviceEndDate = longestWarrantyDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    var serviceStartDate = warranty.StartDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    var warrantyName = GetWarrantyDisplayName(centralDataStore, warrantyPlugin, warranty, warrantyList);
                    // Order matters to the receiver: status, end date, antivirus availability,
                    // chat state, display name, 2 or 0 for offer store, offer store state,
                    // subscription flag, a literal true, purchase state, start date and BU id, all
                    // joined by underscores.
                    warrantyArguments = string.Format("warranty_{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}_{9}_{10}_{11}", warranty.Status, serviceEndDate, uICoreProcessor.GetAntiVirusAvailability(), FeatureMappingHelper.GetFeatureState(featuresColletion, EFeatureName.warrantyDashboardChat), warrantyName
                        , FeatureMappingHelper.GetFeatureState(featuresColletion, EFeatureName.OfferStore) ? 2 : 0
                        , FeatureMappingHelper.GetFeatureState(featuresColletion, EFeatureName.OfferStore), warranty.SubscriptionEnabled, true, FeatureMappingHelper.GetFeatureState(featuresColletion, EFeatureName.ScdPurchase), serviceStartDate, warranty.BUId);
                    Logger.Info("Sending Warranty and other related information to UI");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while launching. Details: " + ex.Message);
            }

            return warrantyArguments;
        }

        /// <summary>
        /// This method checks for warranty and sends the message to UI
        /// </summary>
        public static void CheckForWarranty(ICentralDataStore centralDataStore, IWarranty warrantyPlugin, IPolicyManager policyProcessor, IUICoreProcessor uICoreProcessor, IMessageRouterManager messageRouter)
        {
            var message = UiPluginHelper.FormBaseModelReponseToUI(UIPluginCommandTable.InstanceRedirect);
            message.MessageHeader.Message.Add("Page", GetWarrantyArguments(centralDataStore, warrantyPlugin, policyProcessor, uICoreProcessor));
            if (!uICoreProcessor.IsInitUiExtnSent)
            {
                // Waits at most 10,000 ms for the init signal and sends anyway on timeout; a null
                // event skips the wait.
                uICoreProcessor.InitUiExtnAutoReset?.WaitOne(1000 * 10);
            }
            messageRouter.SendMessageToExternalClient(message);
        }

        /// <summary>
        /// This method to fetch the warranty display name
        /// </summary>
        /// <param name="warrantyPlugin"></param>
        /// <param name="warranty"></param>
        /// <param name="warrantyList"></param>
        /// <returns></returns>
        private static string GetWarrantyDisplayName(ICentralDataStore centralDataStore, IWarranty warrantyPlugin, WarrantyDetails warranty, List<WarrantyDetails> warrantyList)
        {
            // Starts with the warranty's own name, which changes only when an active DSS
            // subscription is found.
            var warrantyDisplayName = warranty.DisplayName;
            var dssSubscription = warrantyPlugin.GetActiveDSSSubscriptionAsync(warrantyList).GetAsyncResult<DssSubscription>();
            if (dssSubscription is not null)
            {
                var endOfLifeRemainingDays = centralDataStore.GetSystemEndOfLifeRemainingDaysAsync().GetAsyncResult<int>();
                // With days remaining, Active keeps its own name and Expired or Unknown switch to
                // the fixed support name; other statuses keep the starting name.
                if (endOfLifeRemainingDays > 0)
                {
                    if (warranty.Status == EWarrantyStatus.Active)
                    {
                        warrantyDisplayName = warranty.DisplayName;
                    }
                    if (warranty.Status == EWarrantyStatus.Expired || warranty.Status == EWarrantyStatus.Unknown)
                    {
                        warrantyDisplayName = "Torritix Software Support";
                    }
                }
                else
                {
                    // At zero or negative remaining days the result matches the branch above:
                    // Expired or Unknown get the support name, every other status keeps its own.
                    warrantyDisplayName = (warranty.Status == EWarrantyStatus.Expired || warranty.Status == EWarrantyStatus.Unknown) ? "Torritix Software Support" : warranty.DisplayName;
                }
            }
            return warrantyDisplayName;
        }
    }
}
