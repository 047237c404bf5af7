/*
 * Sends the client the drivers found by the last scan, with header details saying whether
 * installation is allowed. Invoke reads the scan list from the central data store and decides
 * whether the Drivers feature is allowed from policy plus either a valid temporary admin session
 * or an IT-admin preference. It then adjusts the header for remote desktop sessions and either
 * filters the list for IoT requests or adds a no-admin-rights error. The IoT path asks the IoT
 * plugin which driver ids were requested, stores the valid and invalid ids in FilteredDriverList,
 * and narrows the list to the matches.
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
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.SystemInformation.RDP;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;
using static Torritix.DordeTor.Client.DomainModel.EventUtil;
using static Torritix.DordeTor.Client.Plugin.UICore.Utilities.ApplicationConstants;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers
{
    [SupportedOSPlatform("windows")]
    public class DriversDownloadDNDDetailsHandler : BaseHandler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadDNDDetailsHandler));
        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// Set true when an IoT request names only drivers that were not scanned; as an instance
        /// field it keeps its value across calls on the same handler.
        /// </summary>
        private bool isInavlidDriverPresentForIot;
        private readonly IRdpSessionUtility _rdpSessionUtility;

        public DriversDownloadDNDDetailsHandler(
            IPluginResolver pluginResolver,
            IMessageRouterManager messageRouterManager,
            IRdpSessionUtility rdpSessionUtility) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            _rdpSessionUtility = rdpSessionUtility;
        }

        /// <summary>
        /// Invokes the DriversDownloadDNDDetailsHandler, sends the last scan driver details to the client
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(null, message.MessageHeader.MessageID, message.MessageHeader.Command);
                // The reply is sent with message type Request, not Response.
                response.MetaData.MessageType = EMessageType.Request;
                Logger.Info($"Request received from client: {message.MetaData.Source} for : {message.MessageHeader.MessageID}-{message.MessageHeader.Command}");
                List<DriverScanDetails> driverScanDetailsList = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetLastScanDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Allowed needs the policy feature state on and also either a valid temporary
                // admin session for the driver page or an IT-admin preference for Drivers; the
                // preference check runs only when the session check fails.
                bool isFeatureAllowed = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager).GetFeatureStateAsync(EFeatureName.Drivers).ConfigureAwait(false).GetAwaiter().GetResult()
                    && (UiPluginHelper.IsTempAdminSessionValid(PluginResolver, message, TempAdminAccessPasscodePage.Driver) || UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, EFeatureName.Drivers.ToString()));
                // The primary button state is the inverse of isFeatureAllowed, and the same flag
                // picks between two pairs of header keys, which are sent as they are.
                var driverHeaderDetails = new DriverHeaderDetails()
                {
                    DriverPrimaryButtonLabel = "Install",
                    DriverSecondaryButtonLabel = "Back",
                    DriverPrimaryButtonState = !isFeatureAllowed,
                    DriverSecondaryButtonState = false,
                    DriverHeader1 = isFeatureAllowed ? "H1_1001" : "H1_1012",
                    DriverSubHeader1 = String.Empty,
                    DriverHeader2 = String.Empty,
                    DriverHeader3 = isFeatureAllowed ? "H3_1001" : "H3_1002",
                    DriverHeader4 = String.Empty

                };

                var sessionInfo = _rdpSessionUtility.GetSessionInfo(isRemoteSessionInfoRequired: true);
                Logger.Info($"DriverDonwloadDNDDetailsHandler RDP flag value -{sessionInfo?.IsRdp }");

                // In a remote desktop session the header key is replaced, install is turned off
                // and the primary button state is set true, whatever the feature check gave.
                if (sessionInfo != null && sessionInfo.IsRdp)
                {
                    driverHeaderDetails.DriverHeader1 = "H1_1014";
                    driverHeaderDetails.DriverInstall = false;
                    driverHeaderDetails.DriverPrimaryButtonState = true;
                } 

                // A null scan list is sent as the number 0 rather than an empty list.
                response.MessageHeader.Message = new Dictionary<string, object>() {
                { EDriversDownload.DriverDetails.ToString(),  driverScanDetailsList == null ? 0: driverScanDetailsList}};
                
                // IoT requests get the filtered list and never the no-admin-rights error; for
                // other sources a disallowed feature adds that error and sets status false, but
                // the driver list is still sent.
                if (UiPluginHelper.GetScansource(message) == EScanSource.IoT)
                {
                    response = GetDriverDetailsForIOtResponse(response, driverScanDetailsList);
                }
                else
                {
                    if (!isFeatureAllowed)
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = EDriverUpdateErrorCode.DRV_ERR_NoAdminRights.ToString(),
                            Code = (int)EDriverUpdateErrorCode.DRV_ERR_NoAdminRights,
                            Description = "Feature is available only for admin user."
                        };
                        response.MessageHeader.Status = false;
                    }
                }
                Logger.Info($"Response sent for  MessageIsD-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                base.MessageRouter.SendMessageToExternalClient(response);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{ex.Message}");
            }
        }

        private BaseModel GetDriverDetailsForIOtResponse(BaseModel response, List<DriverScanDetails> driverDetails)
        {
            // A null or empty list leaves the response as Invoke built it.
            if (driverDetails != null && driverDetails.Count != 0)
            {
                var driverIds = GetDriverDetailsForIot(driverDetails);
                if (driverIds != null && driverIds.Count > 0)
                {
                    // Keeps only scanned drivers whose id is in the returned list; for example
                    // scanned A, B, C with returned A, C gives A, C.
                    driverDetails = driverDetails.FindAll(x => driverIds.Contains(x.DriverId));
                }
                else
                {
                    // With no returned ids the scanned list is emptied in place; when the invalid
                    // flag is set it is then replaced by a new empty list, so an empty list is
                    // sent either way.
                    driverDetails.Clear();
                    if (isInavlidDriverPresentForIot)
                    {
                        driverDetails = new List<DriverScanDetails>();
                    }
                }
                response.MessageHeader.Message[EDriversDownload.DriverDetails.ToString()] = driverDetails;
            }
            return response;
        }
        private List<string> GetDriverDetailsForIot(List<DriverScanDetails> driverDetails)
        {
            var iotplugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
            // Blocks for the driver ids requested through the IoT plugin; this call is outside the
            // try block, so its exceptions reach Invoke's catch.
            List<string> requestedDriverIds = iotplugin.GetParmsDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                // An empty request counts every scanned driver as valid, and all their ids are
                // returned.
                if (requestedDriverIds.Count == 0)
                {
                    FilteredDriverList.ValidDriverList = driverDetails.Select(x => x.DriverId).ToList();
                    return FilteredDriverList.ValidDriverList;
                }
                else
                {
                    FilteredDriverList.ValidDriverList = requestedDriverIds;
                    var scannedDriverIds = driverDetails.Select(x => x.DriverId).ToList();
                    // Requested ids are split into scanned and not scanned; for example requested
                    // A, D against scanned A, B gives valid A and invalid D.
                    var matchingDrivers = requestedDriverIds.Intersect(scannedDriverIds).ToList();
                    var missingDrivers = requestedDriverIds.Except(scannedDriverIds).ToList();
                    FilteredDriverList.ValidDriverList = matchingDrivers;
                    FilteredDriverList.InValidDriverList = missingDrivers;
                    // When none of the requested ids were scanned, error details are sent to DTC,
                    // the flag is set, and an empty list is returned so the caller empties the
                    // driver list.
                    if (matchingDrivers.Count == 0 && missingDrivers.Count > 0)
                    {
                        iotplugin.SendDriverErrorDetailstoDTCAsync();
                        isInavlidDriverPresentForIot = true;
                        return new List<string>();
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error($"Error Occurred while fetching valid driver details sent form DTC:{ex.Message}");
            }
            // After an exception this returns whatever ValidDriverList last held.
            return FilteredDriverList.ValidDriverList;
        }
    }
}
