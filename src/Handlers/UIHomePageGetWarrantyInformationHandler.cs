/*
 * Builds the reply to a UI request for warranty information. Invoke checks the message and
 * resolves the data store, policy manager and warranty plugins, and can call
 * WarrantyHandlerHelper.CheckForWarranty first. It then fills two entries of a new response
 * dictionary and sends the response. The Warranty entry comes from the primary warranty and the
 * entitlement list, with same-code entitlements merged when their periods chain together. The
 * SupportLevelInfo entry lists the tiers to show, which tier is active and which upsell to offer.
 * These depend on warranty status, line of business, the remaining days from
 * GetSystemEndOfLifeRemainingDaysAsync and a feature flag, and every async store call blocks
 * synchronously.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System;
using System.Collections.Generic;
using System.Globalization;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.Warranty;
using System.Linq;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Handler for GetWarranty command from UI application
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UIHomePageGetWarrantyInformationHandler : BaseHandler
    {
        #region Private Members
        /// <summary>
        /// Logger for this type; every catch block below logs only the exception message, not the
        /// stack trace.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UIHomePageGetWarrantyInformationHandler));
        /// <summary>
        /// Used in Invoke and again inside helper methods, which resolve IPolicyManager or
        /// IWarranty afresh on each call instead of taking them as arguments.
        /// </summary>
        private readonly IPluginResolver _pluginResolver;
        /// <summary>
        /// Passed unchanged to WarrantyHandlerHelper.CheckForWarranty; nothing else in this class
        /// reads it.
        /// </summary>
        private readonly IUICoreProcessor _uICoreProcessor;

        #endregion

        #region Constructor         
        /// <summary>
        /// Creates a new instance of Plugin UICore Message Handler
        /// </summary>
        /// <param name="messageRouterManager">IMessageRouterManager for Plugin UICore</param>
        /// <param name="pluginResolver">Resolver to get the plugin instances</param>
        /// <param name="uICoreProcessor">uICoreProcessor instance</param>
        public UIHomePageGetWarrantyInformationHandler(IPluginResolver pluginResolver, IUICoreProcessor uICoreProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // Only the resolver and processor are kept here; the router manager goes to
            // BaseHandler, from which the MessageRouter used in Invoke is inherited.
            _uICoreProcessor = uICoreProcessor;
            _pluginResolver = pluginResolver;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Circuit entry point
        /// </summary>
        /// <param name="message">This contains the model for BaseModel</param>
        public override void Invoke(BaseModel message)
        {
            // Any exception in the steps below is logged and answered with an error
            // acknowledgement, so the UI still gets a reply when building the warranty data fails.
            try
            {
                // A message without metadata or header gets no reply at all, not even an error
                // acknowledgement, because this return happens outside the catch path.
                if (message?.MetaData == null || message?.MessageHeader == null)
                {
                    return;
                }

                // The three plugins are looked up on every call; each as cast yields null when the
                // resolver returns nothing or an object of another type, and the check below
                // catches that.
                ICentralDataStore centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                IPolicyManager policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                IWarranty warranty = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty;

                // If any one plugin is missing, the call ends after logging and sends neither a
                // response nor an acknowledgement.
                if (centralDataStore == null || policyManager == null || warranty == null)
                {
                    Logger.Error("All the required plugins are not loaded properly for executing UIHomePage - Get _pluginLoad.GetWarrantyPlugin() Information command");
                    return;
                }

                // The WarrantyCall value must be text that Convert.ToBoolean accepts, such as
                // "True" or "false". Other text throws FormatException and a null value throws on
                // ToString, and both end in the error acknowledgement. A missing key or a false
                // value skips the CheckForWarranty call.
                if (message?.MessageHeader?.Message?.ContainsKey("WarrantyCall") == true && Convert.ToBoolean(message.MessageHeader.Message["WarrantyCall"].ToString()))
                {
                    WarrantyHandlerHelper.CheckForWarranty(centralDataStore, warranty, policyManager, _uICoreProcessor, MessageRouter);
                }

                // The response starts with empty Warranty and SupportLevelInfo lists, so a key
                // that no later step overwrites still reaches the UI as an empty list.
                var response = UpdateResponseForWarrantyInformation(message);
                // Both reads block on their tasks and run after any CheckForWarranty call above,
                // so they see whatever that call left in the store.
                var warrantyListData = centralDataStore.GetWarrantyListAsync().Result;
                var warrantyDetails = centralDataStore.GetWarrantyAsync().Result;
                // Order matters: ProcessGetWarrantyInformation can RemoveAll entries from
                // warrantyListData in place, and ProcessSupportLevelsInformation then receives
                // that shortened list.
                ProcessGetWarrantyInformation(response, warrantyListData, warrantyDetails);
                ProcessSupportLevelsInformation(response, warrantyListData, warrantyDetails, centralDataStore);
                MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at GetWarrantyInformation:  " + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }


        /// <summary>
        /// Writes the Warranty entry. When the primary warranty is Expired or Unknown and no
        /// active, unexpired exclusive entitlement exists, only the primary warranty is shown. In
        /// every other case, including a null primary warranty, the merged active entitlement list
        /// is shown.
        /// </summary>
        private static void ProcessGetWarrantyInformation(BaseModel response, List<WarrantyDetails> warrantyListData, WarrantyDetails warrantyDetails)

        {
            // The names are lower-cased, but every comparison against them below ignores case, so
            // the lowering changes no match.
            List<string> exclusiveServiceLevelCodes = Enum.GetNames(typeof(EExclusiveEntitlementType)).Select(x => x.ToLower()).ToList();

            if (warrantyDetails != null && (warrantyDetails.Status == EWarrantyStatus.Expired || warrantyDetails.Status == EWarrantyStatus.Unknown))
            {
                // An exclusive entitlement has a ServiceLevelCode equal, in any case, to an
                // EExclusiveEntitlementType name, expires now or later, and has StatusDescription
                // "Active". warrantyListData must not be null on this path, because FirstOrDefault
                // on null throws and Invoke turns that into an error acknowledgement.
                var exclusiveEntitlementDetails = warrantyListData.FirstOrDefault(s =>
                    exclusiveServiceLevelCodes != null && exclusiveServiceLevelCodes.Count != 0 &&
                    exclusiveServiceLevelCodes.Any(e => e.Equals(s.ServiceLevelCode, StringComparison.CurrentCultureIgnoreCase)) &&
                    s.ExpiryDate >= DateTime.Now && s.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));

                if (exclusiveEntitlementDetails == null)
                {
                    // The single primary record is wrapped in a list so it gets the same
                    // projection shape as the active-entitlement path. Its ServiceLevelCode is
                    // blanked, and StatusDescription carries the Status value rather than a
                    // description text.
                    List<WarrantyDetails> warrantyDetailInformation = new List<WarrantyDetails>();
                    warrantyDetailInformation.Add(warrantyDetails);
                    // The projection is stored without ToList, so it stays a deferred query over
                    // the one-element list until something enumerates it.
                    response.MessageHeader.Message[EInitMessage.Warranty.ToString()] = warrantyDetailInformation.Select((x) =>
                    {
                        // Dates are cut to their date part and formatted as abbreviated month,
                        // two-digit day and four-digit year. The month abbreviation follows the
                        // current culture because ToString gets no culture.
                        return new { DisplayName = x.DisplayName, StartDate = Convert.ToDateTime(x.StartDate.Date, CultureInfo.InvariantCulture).ToString("MMM dd, yyyy"), ExpirationDate = Convert.ToDateTime(x.ExpiryDate.Date, CultureInfo.InvariantCulture).ToString("MMM dd, yyyy"), ServiceLevelCode = string.Empty, StatusDescription = x.Status };
                    });
                    return;
                }
            }
            // Also reached when warrantyDetails is null or has any status other than Expired or
            // Unknown.
            ProcessAllActiveWarranties(response, warrantyListData, exclusiveServiceLevelCodes);
        }
        /// <summary>
        /// Replaces the Warranty entry only when at least one merged, unexpired entitlement
        /// remains; otherwise the empty list from UpdateResponseForWarrantyInformation stays in
        /// place.
        /// </summary>
        private static void ProcessAllActiveWarranties(BaseModel response, List<WarrantyDetails> warrantyListData, List<string> exclusiveServiceLevelCodes)
       
         {
            // Removes from the caller's own list any entry whose Status text is "unknownwarranty"
            // in any case, unless its ServiceLevelCode is one of the exclusive codes. With an
            // empty code list, every such entry is removed.
            warrantyListData?.RemoveAll(x => x.Status.ToString().Equals("unknownwarranty", StringComparison.CurrentCultureIgnoreCase)
            && (exclusiveServiceLevelCodes == null || exclusiveServiceLevelCodes.Count == 0 || !(exclusiveServiceLevelCodes.Any(e => !string.IsNullOrEmpty(x.ServiceLevelCode) && e.Equals(x.ServiceLevelCode, StringComparison.CurrentCultureIgnoreCase)))));

            if (warrantyListData != null && warrantyListData.Count != 0)
            {

                // Only the local variable is reassigned here, so the merging and date filtering do
                // not change the list Invoke later passes on; the RemoveAll above does change it.
                warrantyListData = FilterandMergeActiveWarranties(warrantyListData);

                // Keeps entries whose expiry date is today or later, comparing whole dates, so an
                // entry expiring at 00:01 today is still kept later in the day. Distinct drops
                // duplicates by WarrantyDetails' own equality.
                warrantyListData = warrantyListData?.Where(e => e.ExpiryDate.Date >= DateTime.Now.Date)?.Distinct()?.ToList();

                if (warrantyListData != null && warrantyListData.Count != 0)
                {
                    // Unlike the expired path, this keeps ServiceLevelCode, and ToList builds the
                    // projected list at once.
                    response.MessageHeader.Message[EInitMessage.Warranty.ToString()] = warrantyListData.Select((s) =>
                    {
                        return new { DisplayName = s.DisplayName, StartDate = Convert.ToDateTime(s.StartDate.Date, CultureInfo.InvariantCulture).ToString("MMM dd, yyyy"), ExpirationDate = Convert.ToDateTime(s.ExpiryDate.Date, CultureInfo.InvariantCulture).ToString("MMM dd, yyyy"), ServiceLevelCode = s.ServiceLevelCode, StatusDescription = s.Status };
                    }).ToList();
                }
            }
        }
        /// <summary>
        /// Returns the entries whose StatusDescription is "Active" in any case. Each
        /// ServiceLevelCode shared by two or more entries, active or not, is handled differently:
        /// its active entries are replaced by one merged entry, plus the entries that do not chain
        /// onto that merged entry.
        /// </summary>
        private static List<WarrantyDetails> FilterandMergeActiveWarranties(List<WarrantyDetails> allEntitlements)
        {

            List<WarrantyDetails> listActiveEntitlements = allEntitlements != null ? allEntitlements.Where(x => !string.IsNullOrEmpty(x.StatusDescription) && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase)).ToList() : null;

            // Grouping runs over all entitlements, not only active ones, so an inactive duplicate
            // can cause a code's active entries to be replaced by the merged result.
            List<string> duplicateServiceLaunchCodes = (from ent in allEntitlements
                                                        group ent by ent.ServiceLevelCode into grp
                                                        where grp.Count() > 1
                                                        select grp.Key).ToList();

            foreach (string singleEntitlementCode in duplicateServiceLaunchCodes)
            {
                // Sorted newest start first, so the last element is the entitlement with the
                // earliest StartDate.
                List<WarrantyDetails> entitlementsForCode = allEntitlements.Where(entitlement => entitlement.ServiceLevelCode == singleEntitlementCode).OrderByDescending(entitlement => (Convert.ToDateTime(entitlement.StartDate, CultureInfo.InvariantCulture).ToUniversalTime())).ToList();

                if (entitlementsForCode?.Count > 0)
                {
                    // The earliest-starting entitlement becomes the base of the merge. The others
                    // are visited by ascending ExpiryDate, so each extension can let a later one
                    // chain on. Example: a base running to day 10 and others covering days 10–20
                    // and 20–30 extend the base first to day 20, then to day 30.
                    WarrantyDetails firstEntitlement = entitlementsForCode[(entitlementsForCode.Count - 1)];
                    List<WarrantyDetails> otherListOfEntitlements = entitlementsForCode.Take(entitlementsForCode.Count - 1).ToList();
                    List<WarrantyDetails> nonSeqEntitlements = new List<WarrantyDetails>();
                    foreach (WarrantyDetails entitlement in otherListOfEntitlements.OrderBy(x => x.ExpiryDate))
                    {
                        GetSeqEntitlements(firstEntitlement, nonSeqEntitlements, entitlement);
                    }

                    // Every active entry with this code is swapped for the merged base, which is
                    // added even if its own StatusDescription is not "Active".
                    if (listActiveEntitlements != null)
                    {
                        listActiveEntitlements.RemoveAll(ent => ent.ServiceLevelCode == singleEntitlementCode);
                        listActiveEntitlements.Add(firstEntitlement);
                    }

                    // Entitlements that started more than an hour after the base's expiry, as it
                    // stood when each was checked, are kept as separate rows.
                    if (nonSeqEntitlements.Count > 0)
                    {
                        listActiveEntitlements = listActiveEntitlements.Concat(nonSeqEntitlements).ToList();
                    }
                }
            }

            return listActiveEntitlements;
        }

        /// <summary>
        /// An entitlement continues the base if it starts at or before the base's expiry, or at
        /// most 3600 seconds after it. A continuing entitlement that ends later moves the base's
        /// ExpiryDate out to its own. One that does not continue is appended to nonSeqEntitlements.
        /// </summary>
        private static void GetSeqEntitlements(WarrantyDetails firstEntitlement, List<WarrantyDetails> nonSeqEntitlements, WarrantyDetails entitlement)
        {
            // Example: the base expires at 12:00. A start at 12:30 gives a gap of 1800 seconds and
            // chains. A start at 11:00 gives a negative gap but a non-negative overlap and chains.
            // A start at 14:00 gives 7200 seconds and is listed separately.
            TimeSpan gapAfterFirstExpiry = Convert.ToDateTime(entitlement.StartDate).ToUniversalTime() - Convert.ToDateTime(firstEntitlement.ExpiryDate).ToUniversalTime();
            TimeSpan overlapWithFirstPeriod = (Convert.ToDateTime(firstEntitlement.ExpiryDate, CultureInfo.InvariantCulture).ToUniversalTime()) - ((Convert.ToDateTime(entitlement.StartDate, CultureInfo.InvariantCulture).ToUniversalTime()));
            if ((gapAfterFirstExpiry.TotalSeconds <= 3600 && gapAfterFirstExpiry.TotalSeconds >= 0) || overlapWithFirstPeriod.TotalDays >= 0)
            {
                if (Convert.ToDateTime(entitlement.ExpiryDate, CultureInfo.InvariantCulture).ToUniversalTime() > Convert.ToDateTime(firstEntitlement.ExpiryDate, CultureInfo.InvariantCulture).ToUniversalTime())
                {
                    // The extended expiry is stored in UTC form, and later date filtering and
                    // formatting take its Date part as it is.
                    firstEntitlement.ExpiryDate = Convert.ToDateTime(entitlement.ExpiryDate, CultureInfo.InvariantCulture).ToUniversalTime();
                }
            }
            else
            {
                nonSeqEntitlements.Add(entitlement);
            }
        }
         
        /// <summary>
        /// Sets SupportLevelInfo to null when the store returned no list, and leaves the default
        /// empty list when the list is empty. Otherwise it builds the tier list. Errors are logged
        /// and not rethrown, so Invoke still sends the response.
        /// </summary>
        private void ProcessSupportLevelsInformation(BaseModel response, List<WarrantyDetails> warrantyListData, WarrantyDetails warrantyDetails, ICentralDataStore centralDataStore)

        {
            try
            {
                if (warrantyListData == null)
                {
                    response.MessageHeader.Message[EInitMessage.SupportLevelInfo.ToString()] = null;
                }
                else if (warrantyListData.Count != 0)
                {
                    CreateSupportLevelIndicatorList(response, warrantyDetails, warrantyListData, centralDataStore);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured when processing support levels information:  " + ex.Message);
            }
        }

        /// <summary>
        /// Here an exclusive entitlement is an active, unexpired entry whose ServiceLevelCode
        /// exactly equals the DSS enum name. That is stricter than the case-insensitive match used
        /// for the Warranty entry. A null warrantyDetails throws at the switch, and
        /// SupportLevelInfo then keeps its empty list.
        /// </summary>
        private void CreateSupportLevelIndicatorList(BaseModel response, WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList, ICentralDataStore centralDataStore)

        {
            try
            {
                var exclusiveEntitlementDetails = warrantyList?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.DSS.ToString() && x.ExpiryDate >= DateTime.Now && x.StatusDescription.ToString().Equals("Active", StringComparison.CurrentCultureIgnoreCase));

                Dictionary<string, IList<string>> KeyValuePairForWarrantyDict = new Dictionary<string, IList<string>>();
                // The line of business comes from the device model through
                // HandlerUtilities.GetLOBDetails. The methods below only distinguish Consumer from
                // every other value.
                ELob lob = HandlerUtilities.GetLOBDetails(centralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Model);
                // Each case stores one key, named after the status, whose value is the ordered
                // list of tiers to show; for example, ProSupportPlus shows Basic, ProSupport and
                // ProSupportPlus. Statuses without a case leave the dictionary empty, which yields
                // an empty SupportLevelInfo list.
                switch (warrantyDetails.Status)
                {
                    case EWarrantyStatus.Basic:
                        KeyValuePairForBasicWarranty(exclusiveEntitlementDetails, KeyValuePairForWarrantyDict, lob);
                        break;
                    case EWarrantyStatus.PremiumSupport:
                        KeyValuePairForWarrantyDict[EWarrantyStatus.PremiumSupport.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.PremiumSupport.ToString(), EWarrantyStatus.PremiumSupportPlus.ToString() };
                        break;
                    case EWarrantyStatus.PremiumSupportPlus:
                        KeyValuePairForWarrantyDict[EWarrantyStatus.PremiumSupportPlus.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.PremiumSupport.ToString(), EWarrantyStatus.PremiumSupportPlus.ToString() };
                        break;
                    case EWarrantyStatus.Expired:
                        KeyValuePairForWarrantyDict = CreateDictionaryForExpiredWarranty(KeyValuePairForWarrantyDict, warrantyList, lob, exclusiveEntitlementDetails, centralDataStore);
                        break;
                    // Unknown takes the same path as Expired, so its dictionary key is also
                    // Expired.
                    case EWarrantyStatus.Unknown:
                        KeyValuePairForWarrantyDict = CreateDictionaryForExpiredWarranty(KeyValuePairForWarrantyDict, warrantyList, lob, exclusiveEntitlementDetails, centralDataStore);
                        break;
                    case EWarrantyStatus.ProSupport:
                        KeyValuePairForWarrantyDict[EWarrantyStatus.ProSupport.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.ProSupport.ToString(), EWarrantyStatus.ProSupportPlus.ToString() };
                        break;
                    case EWarrantyStatus.ProSupportPlus:
                        KeyValuePairForWarrantyDict[EWarrantyStatus.ProSupportPlus.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.ProSupport.ToString(), EWarrantyStatus.ProSupportPlus.ToString() };
                        break;
                }
                // If CreateListForSupportLevels fails, it returns null, which is stored here as a
                // null SupportLevelInfo.
                response.MessageHeader.Message[EInitMessage.SupportLevelInfo.ToString()] = CreateListForSupportLevels(warrantyDetails, KeyValuePairForWarrantyDict, warrantyList, lob, centralDataStore);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while creating dictionary for support levels : " + ex.Message);
            }
        }


        /// <summary>
        /// Consumer devices with an active DSS entitlement show Basic next to the SoftwareSupport
        /// tier, and other consumer devices show the Premium tiers. Every non-Consumer line shows
        /// the ProSupport tiers.
        /// </summary>
        private static void KeyValuePairForBasicWarranty(WarrantyDetails exclusiveEntitlementDetails, Dictionary<string, IList<string>> KeyValuePairForWarrantyDict, ELob lob)
        {
            if (lob == ELob.Consumer)
            {
                if (exclusiveEntitlementDetails == null)
                {
                    KeyValuePairForWarrantyDict[EWarrantyStatus.Basic.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.PremiumSupport.ToString(), EWarrantyStatus.PremiumSupportPlus.ToString() };

                }
                else if (exclusiveEntitlementDetails.ServiceLevelCode == "DSS")
                {
                    KeyValuePairForWarrantyDict[EWarrantyStatus.Basic.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.TorritixSoftwareSupport.ToString() };
                }
                else
                {
                    KeyValuePairForWarrantyDict[EWarrantyStatus.Basic.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.PremiumSupport.ToString(), EWarrantyStatus.PremiumSupportPlus.ToString() };
                }
            }
            else
            {
                KeyValuePairForWarrantyDict[EWarrantyStatus.Basic.ToString()] = new List<string> { EWarrantyStatus.Basic.ToString(), EWarrantyStatus.ProSupport.ToString(), EWarrantyStatus.ProSupportPlus.ToString() };
            }
        }

        /// <summary>
        /// Returns the same dictionary it received, with at most an Expired key added. Consumer
        /// devices without an exclusive entitlement show only Expired. With a DSS one they also
        /// show the SoftwareSupport tier while days remain, and after that until 2891 days past the
        /// earliest entitlement start. Outside that window no key is added, so no tiers are shown.
        /// Non-Consumer devices show only Expired.
        /// </summary>
        private Dictionary<string, IList<string>> CreateDictionaryForExpiredWarranty(Dictionary<string, IList<string>> keyValuePairForWarrantyDict, List<WarrantyDetails> warrantyList, ELob lob, WarrantyDetails exclusiveEntitlementDetails, ICentralDataStore centralDataStore)
        {

            try
            {
                int numberOfDaysOfEOSL = centralDataStore.GetSystemEndOfLifeRemainingDaysAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // The earliest StartDate in the whole list, or DateTime.MinValue for a null or
                // empty list; the window check below treats MinValue as an unknown start.
                DateTime startDate = (warrantyList != null && warrantyList.Count != 0) ? warrantyList.OrderBy(e => Convert.ToDateTime(e.StartDate)).Select(s => Convert.ToDateTime(s.StartDate)).FirstOrDefault() : DateTime.MinValue;

                //For consumer type LoB
                if (lob == ELob.Consumer)
                {
                    if (exclusiveEntitlementDetails == null)
                    {
                        keyValuePairForWarrantyDict[EWarrantyStatus.Expired.ToString()] = new List<string> { EWarrantyStatus.Expired.ToString() };
                    }
                    else if (exclusiveEntitlementDetails.ServiceLevelCode == "DSS")
                    {
                        if (numberOfDaysOfEOSL > 0)
                        {
                            keyValuePairForWarrantyDict[EWarrantyStatus.Expired.ToString()] = new List<string> { EWarrantyStatus.Expired.ToString(), EWarrantyStatus.TorritixSoftwareSupport.ToString() };
                        }
                        else if (numberOfDaysOfEOSL <= 0 && startDate.Date != DateTime.MinValue.Date)
                        {
                            // Example: with 0 remaining days and the earliest start 100 days ago,
                            // today is before start plus 2891 days, so the tier is added. With a
                            // start 3000 days ago, nothing is added.
                            if (DateTime.Now.Date < startDate.Date.AddDays(2891).Date)
                            {
                                keyValuePairForWarrantyDict[EWarrantyStatus.Expired.ToString()] = new List<string> { EWarrantyStatus.Expired.ToString(), EWarrantyStatus.TorritixSoftwareSupport.ToString() };
                            }
                        }
                    }
                }
                else  //For non consumer type LoB
                {
                    keyValuePairForWarrantyDict[EWarrantyStatus.Expired.ToString()] = new List<string> { EWarrantyStatus.Expired.ToString() };
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred while creating dictionary for expired warranty :" + ex.Message);
            }
            return keyValuePairForWarrantyDict;
        }

        /// <summary>
        /// Builds one SupportLevelDetails per tier in the dictionary's list. When fewer than 30
        /// remaining days are reported and the primary warranty has not yet expired, the 30-day
        /// rules apply instead. Any exception makes the result null.
        /// </summary>
        private List<SupportLevelDetails> CreateListForSupportLevels(WarrantyDetails warrantyDetails, Dictionary<string, IList<string>> keyValuePairForWarrantyDict, List<WarrantyDetails> warrantyList, ELob lob, ICentralDataStore centralDataStore)
        {
            List<SupportLevelDetails> supportLevels = new List<SupportLevelDetails>();
            try
            {
                List<string> warrantyLists = new List<string>();
                bool thirtyDaysBeforeEOSL = false;
                if (centralDataStore.GetSystemEndOfLifeRemainingDaysAsync().ConfigureAwait(false).GetAwaiter().GetResult() < 30)
                {
                    thirtyDaysBeforeEOSL = true;
                }
                // The dictionary built above holds at most one key, so this loop just takes that
                // key's list. An empty dictionary leaves warrantyLists empty, and the result is
                // then an empty list.
                foreach (KeyValuePair<string, IList<string>> dict in keyValuePairForWarrantyDict)
                {
                    warrantyLists = dict.Value.ToList();
                }
                if (warrantyLists != null && warrantyLists.Count > 0)
                {
                    // Example: 12 remaining days with an expiry still ahead uses
                    // CreateListFor30daysBeforeEOSL. 12 days with an expiry already past uses the
                    // general loop below.
                    if (thirtyDaysBeforeEOSL && warrantyDetails != null && warrantyDetails.ExpiryDate >= DateTime.Now)
                    {
                        supportLevels = CreateListFor30daysBeforeEOSL(warrantyLists, warrantyDetails);
                        return supportLevels;
                    }
                    // Rows keep the tier list's order, and each row gets its display name, its
                    // active flag and its upsell target.
                    foreach (string warranty in warrantyLists)
                    {
                        SupportLevelDetails supportLevelDetails = new SupportLevelDetails();
                        supportLevelDetails.DisplayName = FindDisplayName(warranty.ToString());
                        SupportLevelDetailsBasedOnWarrantyDetails(warrantyDetails, warranty, supportLevelDetails);
                        supportLevelDetails.UpsellWarranty = FindUpsellWarrantyPage(warranty, warrantyList, lob, centralDataStore);
                        supportLevels.Add(supportLevelDetails);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred while creating Support level lists :" + ex.Message);
                supportLevels = null;
            }
            return supportLevels;
        }

        /// <summary>
        /// A tier is active when it is the current status, except Expired, or when it is the
        /// SoftwareSupport tier, whatever the current status. Every other tier, Expired included,
        /// is inactive. Example: with current PremiumSupport and tiers Basic, PremiumSupport,
        /// PremiumSupportPlus, only PremiumSupport is active.
        /// </summary>
        private static void SupportLevelDetailsBasedOnWarrantyDetails(WarrantyDetails warrantyDetails, string warranty, SupportLevelDetails supportLevelDetails)
        {
            if (warranty.ToString() != EWarrantyStatus.Expired.ToString() && warrantyDetails != null && warranty.ToString() == warrantyDetails.Status.ToString())
            {
                supportLevelDetails.ISActive = true;
            }
            else if (warranty.ToString() == EWarrantyStatus.TorritixSoftwareSupport.ToString())
            {
                supportLevelDetails.ISActive = true;
            }
            else if (warranty.ToString() == EWarrantyStatus.Expired.ToString())
            {
                supportLevelDetails.ISActive = false;
            }
            else
            {
                supportLevelDetails.ISActive = false;
            }
        }

        /// <summary>
        /// Paid tiers get no upsell here, and only a current Basic can point to SoftwareSupport.
        /// The caller has already checked that warrantyDetails is not null. Tiers matching no
        /// branch, such as Expired, keep the default ISActive and UpsellWarranty of
        /// SupportLevelDetails. Any exception makes the whole result null.
        /// </summary>
        private List<SupportLevelDetails> CreateListFor30daysBeforeEOSL(List<string> warrantyLists, WarrantyDetails warrantyDetails)
        {
            List<SupportLevelDetails> supportLevels = new List<SupportLevelDetails>();
            try
            {
                foreach (string warranty in warrantyLists)
                {
                    SupportLevelDetails supportLevelDetails = new SupportLevelDetails();
                    supportLevelDetails.DisplayName = FindDisplayName(warranty.ToString());
                    if (warranty.ToString() == EWarrantyStatus.Basic.ToString())
                    {
                        SupportLevelDetailsForBasicWarranty(warrantyDetails, warranty, supportLevelDetails);
                    }
                    else if (warranty == EWarrantyStatus.PremiumSupport.ToString() || warranty == EWarrantyStatus.PremiumSupportPlus.ToString() || warranty == EWarrantyStatus.ProSupport.ToString() || warranty == EWarrantyStatus.ProSupportPlus.ToString())
                    {
                        if (warranty.ToString() == warrantyDetails.Status.ToString())
                        {
                            supportLevelDetails.ISActive = true;
                        }
                        else
                        {
                            supportLevelDetails.ISActive = false;
                        }
                        supportLevelDetails.UpsellWarranty = string.Empty;
                    }
                    else if (warranty == EWarrantyStatus.TorritixSoftwareSupport.ToString())
                    {
                        supportLevelDetails.ISActive = true;
                        supportLevelDetails.UpsellWarranty = EWarrantyStatus.TorritixSoftwareSupport.ToString();
                    }
                    supportLevels.Add(supportLevelDetails);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while ecreating supportlevel object for 30 days before of EOSL : " + ex.Message);
                supportLevels = null;
            }
            return supportLevels;
        }

        /// <summary>
        /// Basic is active only when it is the current status, and then it offers SoftwareSupport
        /// only while the LcfDssOnHomePage feature is on. The policy manager is resolved again
        /// here; a null result throws, and the caller's catch then returns a null list.
        /// </summary>
        private void SupportLevelDetailsForBasicWarranty(WarrantyDetails warrantyDetails, string warranty, SupportLevelDetails supportLevelDetails)
        {
            if (warranty == warrantyDetails.Status.ToString())
            {
                supportLevelDetails.ISActive = true;

                if ((_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(EFeatureName.LcfDssOnHomePage).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    supportLevelDetails.UpsellWarranty = EWarrantyStatus.TorritixSoftwareSupport.ToString();
                }
                else
                {
                    supportLevelDetails.UpsellWarranty = string.Empty;
                }
            }

            else
            {
                supportLevelDetails.ISActive = false;
                supportLevelDetails.UpsellWarranty = string.Empty;
            }
        }

        /// <summary>
        /// Maps a tier name to the text the UI shows. Enum.Parse is case-sensitive and throws for a
        /// name that is not an EWarrantyStatus member; that error is logged and an empty name is
        /// returned. Members without a case here also give an empty name.
        /// </summary>
        private string FindDisplayName(string warrantyStatus)
        {
            string DisplayWarrantyName = string.Empty;
            try
            {
                switch (Enum.Parse(typeof(EWarrantyStatus), warrantyStatus))
                {
                    case EWarrantyStatus.Basic:
                        DisplayWarrantyName = "Basic";
                        break;
                    case EWarrantyStatus.PremiumSupport:
                        DisplayWarrantyName = "Premium Support";
                        break;
                    case EWarrantyStatus.PremiumSupportPlus:
                        DisplayWarrantyName = "Premium Support Plus";
                        break;
                    case EWarrantyStatus.ProSupport:
                        DisplayWarrantyName = "ProSupport";
                        break;
                    case EWarrantyStatus.ProSupportPlus:
                        DisplayWarrantyName = "ProSupport Plus";
                        break;
                    case EWarrantyStatus.TorritixSoftwareSupport:
                        DisplayWarrantyName = "Torritix Software Support";
                        break;
                    case EWarrantyStatus.Expired:
                        DisplayWarrantyName = "Warranty has expired";
                        break;
                    // Unknown shows the same text as Expired.
                    case EWarrantyStatus.Unknown:
                        DisplayWarrantyName = "Warranty has expired";
                        break;


                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while finding warranty display name for support level warranty : " + ex.Message);
            }
            return DisplayWarrantyName;
        }

        /// <summary>
        /// Chooses the tier the UI's upsell action points to. A paid tier points to its Plus
        /// variant, while a Plus tier and SoftwareSupport point to themselves. Basic points to the
        /// best tier already active in the list, and Expired or Unknown follow
        /// FindUpsellPageForExpiredWarranty. Unmatched or unparsable names give an empty string.
        /// </summary>
        private string FindUpsellWarrantyPage(string warranty, List<WarrantyDetails> warrantyList, ELob eLOB, ICentralDataStore centralDataStore)
        {
            string upsellWarranty = string.Empty;
            try
            {
                switch (Enum.Parse(typeof(EWarrantyStatus), warranty))
                {
                    case EWarrantyStatus.PremiumSupport:
                        upsellWarranty = EWarrantyStatus.PremiumSupportPlus.ToString();
                        break;
                    case EWarrantyStatus.PremiumSupportPlus:
                        upsellWarranty = EWarrantyStatus.PremiumSupportPlus.ToString();
                        break;
                    case EWarrantyStatus.ProSupport:
                        upsellWarranty = EWarrantyStatus.ProSupportPlus.ToString();
                        break;
                    case EWarrantyStatus.ProSupportPlus:
                        upsellWarranty = EWarrantyStatus.ProSupportPlus.ToString();
                        break;
                    case EWarrantyStatus.Expired:
                        upsellWarranty = FindUpsellPageForExpiredWarranty(warrantyList, eLOB, centralDataStore);
                        break;
                    case EWarrantyStatus.Unknown:
                        upsellWarranty = FindUpsellPageForExpiredWarranty(warrantyList, eLOB, centralDataStore);
                        break;
                    case EWarrantyStatus.TorritixSoftwareSupport:
                        upsellWarranty = EWarrantyStatus.TorritixSoftwareSupport.ToString();
                        break;
                    case EWarrantyStatus.Basic:
                        upsellWarranty = UpsellWarrantyActiveBasic(warrantyList, eLOB);
                        break;
                }
                return upsellWarranty;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while finding upsell warranty for support level warranty : " + ex.Message);
                return upsellWarranty;
            }
        }

        /// <summary>
        /// Checks the whole list, expired rows included, and matches StatusDescription "Active"
        /// case-sensitively. An active ProSupport-family entry wins over a Premium one, and with
        /// neither the line of business decides. A null list throws inside the try and returns an
        /// empty string.
        /// </summary>
        private string UpsellWarrantyActiveBasic(List<WarrantyDetails> warrantyList, ELob eLOB)
        {
            string upsellWarranty = string.Empty;
            try
            {
                Logger.Info("sending Upsell Warranty based on the higehest warranty  for basic Entitlement");
                bool hasProSupport = warrantyList.Any(x => x.StatusDescription == "Active" && (x.Status == EWarrantyStatus.ProSupport || x.Status == EWarrantyStatus.ProSupportPlus));
                bool hasPremiumSupport = warrantyList.Any(x => x.StatusDescription == "Active" && (x.Status == EWarrantyStatus.PremiumSupport || x.Status == EWarrantyStatus.PremiumSupportPlus));
                if (hasProSupport)
                {
                    upsellWarranty = EWarrantyStatus.ProSupportPlus.ToString();
                }
                else if (hasPremiumSupport)
                {
                    upsellWarranty = EWarrantyStatus.PremiumSupportPlus.ToString();
                }
                else if (eLOB == ELob.Consumer)
                {
                    upsellWarranty = EWarrantyStatus.PremiumSupportPlus.ToString();
                }
                else
                {
                    upsellWarranty = EWarrantyStatus.ProSupportPlus.ToString();
                }
                return upsellWarranty;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while finding upsell warranty for basic Entitlement : " + ex.Message);
                return upsellWarranty;
            }
        }

        /// <summary>
        /// Consumer devices follow UpsellWarrantyForConsumerType. Other devices get an upsell from
        /// the pre-expiry warranty only while at least 30 remaining days are reported. Example: 45
        /// days gives 15, which is not negative, so an upsell is chosen; 10 days gives none.
        /// </summary>
        private string FindUpsellPageForExpiredWarranty(List<WarrantyDetails> warrantyList, ELob eLOB, ICentralDataStore centralDataStore)
        {
            string upsellWarranty = string.Empty;
            try
            {
                int endOfLifeRemainingDays = centralDataStore.GetSystemEndOfLifeRemainingDaysAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Same earliest-start computation as in CreateDictionaryForExpiredWarranty, with
                // DateTime.MinValue marking an unknown start.
                DateTime startDate = (warrantyList != null && warrantyList.Count != 0) ? warrantyList.OrderBy(e => Convert.ToDateTime(e.StartDate)).Select(s => Convert.ToDateTime(s.StartDate)).FirstOrDefault() : DateTime.MinValue;
                if (eLOB == ELob.Consumer)
                {
                    upsellWarranty = UpsellWarrantyForConsumerType(endOfLifeRemainingDays, startDate);
                }
                else
                {
                    if (endOfLifeRemainingDays - 30 >= 0)
                    {
                        upsellWarranty = GetUpsellFromWarrantyBeforeExpiry(ELob.Others);
                    }
                    else
                    {
                        upsellWarranty = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while finding Upsell for Expired warranty : " + ex.Message);
            }
            return upsellWarranty;
        }

        /// <summary>
        /// With 30 or more remaining days, the pre-expiry warranty decides. With fewer days and a
        /// known start, the 2891-day window from the earliest start decides whether anything is
        /// offered, and inside it the LcfDssOnHomePage flag picks SoftwareSupport. An unknown start
        /// gives no upsell. Example: 5 days left, a start 200 days ago and the flag on give
        /// SoftwareSupport.
        /// </summary>
        private string UpsellWarrantyForConsumerType(int endOfLifeRemainingDays, DateTime startDate)
        {
            string upsellWarranty = string.Empty;
            try
            {
                if (endOfLifeRemainingDays - 30 >= 0)
                {
                    upsellWarranty = GetUpsellFromWarrantyBeforeExpiry(ELob.Consumer);
                }
                else if (endOfLifeRemainingDays - 30 < 0 && startDate.Date != DateTime.MinValue.Date)
                {
                    if (DateTime.Now.Date < startDate.Date.AddDays(2891).Date)
                    {
                        // The policy manager is resolved again; a null result throws, is logged
                        // below, and leaves the upsell empty.
                        if ((_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(EFeatureName.LcfDssOnHomePage).ConfigureAwait(false).GetAwaiter().GetResult())
                        {
                            upsellWarranty = EWarrantyStatus.TorritixSoftwareSupport.ToString();
                        }
                        else
                        {
                            upsellWarranty = GetUpsellFromWarrantyBeforeExpiry(ELob.Consumer);

                        }
                    }
                    else
                    {
                        upsellWarranty = string.Empty;
                    }
                }
                //For Outside dates of EOFCWP ,will display no buttons
                else
                {
                    upsellWarranty = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while finding Upsell for Consumer type LoB : " + ex.Message);
            }
            return upsellWarranty;
        }
        /// <summary>
        /// Maps the warranty held before expiry to an upsell: the ProSupport family to
        /// ProSupportPlus, the Premium family to PremiumSupportPlus, and Basic to
        /// PremiumSupportPlus for Consumer or ProSupportPlus for Others. The checks are separate
        /// ifs, but one status can match only one of them. A null record, any other status or any
        /// exception gives an empty string.
        /// </summary>
        private string GetUpsellFromWarrantyBeforeExpiry(ELob eLob)
        {
            string upsellWarranty = string.Empty;
            try
            {
                // The IWarranty plugin is resolved again on each call; a null from the resolver
                // throws and is logged below.
                var warrantyDetailsBeforeExpiry = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IWarranty)) as IWarranty).GetWarrantyDetailsBeforeExpiryAsync().ConfigureAwait(true).GetAwaiter().GetResult();
                if (warrantyDetailsBeforeExpiry?.Status == EWarrantyStatus.ProSupport || warrantyDetailsBeforeExpiry?.Status == EWarrantyStatus.ProSupportPlus)
                {
                    upsellWarranty = EWarrantyStatus.ProSupportPlus.ToString();
                }
                if (warrantyDetailsBeforeExpiry?.Status == EWarrantyStatus.PremiumSupport || warrantyDetailsBeforeExpiry?.Status == EWarrantyStatus.PremiumSupportPlus)
                {
                    upsellWarranty = EWarrantyStatus.PremiumSupportPlus.ToString();
                }
                //if LoB is consumer type and warranty is basic then change upseell to Premium support plus
                if (eLob == ELob.Consumer && warrantyDetailsBeforeExpiry?.Status == EWarrantyStatus.Basic)
                {
                    upsellWarranty = EWarrantyStatus.PremiumSupportPlus.ToString();
                }
                if (eLob == ELob.Others && warrantyDetailsBeforeExpiry?.Status == EWarrantyStatus.Basic)
                {
                    upsellWarranty = EWarrantyStatus.ProSupportPlus.ToString();
                }
            }

            catch (Exception ex)
            {
                Logger.Error("Error occured while getting Expired warranty status : " + ex.Message);
            }
            return upsellWarranty;
        }

        /// <summary>
        /// Takes the reply from GetDefaultResponse and replaces its Message dictionary, so any
        /// message content it carried is discarded. Both keys start as empty typed lists that the
        /// later steps may overwrite.
        /// </summary>
        private BaseModel UpdateResponseForWarrantyInformation(BaseModel request)
        {
            Logger.Info("GetWarrantyInformation started");
            var response = GetDefaultResponse(request);
            response.MessageHeader.Message = new Dictionary<string, object>();
            response.MessageHeader.Message.Add(EInitMessage.Warranty.ToString(), new List<WarrantyDetails>());
            response.MessageHeader.Message.Add(EInitMessage.SupportLevelInfo.ToString(), new List<SupportLevelDetails>());
            return response;
        }
        #endregion   
    }
}
