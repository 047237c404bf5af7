/*
 * Processes the agent's response to an OS recovery space-check or initialization request. It
 * unregisters the shared OsRecoverySettingsReq tracker before anything else, then answers the UI
 * under the CheckAndInitializeOsRecovery id. The answer is a settings response when the processor
 * reports no blocker, and a 5002 install-or-upgrade error when it does. A 5001 error is sent when
 * the response carries error details or processing throws.
 */
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;
using Logger = Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// SpaceCheckApi Handler
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoverySpaceCheckApi : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IMessageTracker MessageTracker;
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoverySpaceCheckApi), null);

        #endregion

        #region Constructors

        public OsRecoverySpaceCheckApi(IMessageRouterManager messageRouterManager, IOsRecoveryProcessor osRecoveryProcessor, IMessageTracker messageTracker)
            : base(messageRouterManager)
        {
            MessageTracker = messageTracker;
            OsRecoveryProcessor = osRecoveryProcessor;
        }

        #endregion

        /// <summary>
        /// Invoke base handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(MessageResponse message)
        {
            //Unregister the trackerID
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoverySettingsReq);

            Logger.Info($"Response message received at Plugin.UICore for MessageID-{nameof(OsRecoverySpaceCheckApi)}");
            // The tracker is unregistered before this try, so it is cleared even for error
            // responses and for exceptions thrown below.
            try
            {
                if (message.ErrorDetails != null)
                {
                    Logger.Error($"Error occured while processing OsRecoveryInitializationApi response");
                    OsRecoveryUtilities.SendErrorRespose(this.MessageRouter, EApiMessageId.CheckAndInitializeOsRecovery, "5001", "Error occured while processing CheckAndInitializeOsRecovery");
                }
                else
                {
                    // The as-cast yields null rather than throwing when ResponseData is another
                    // type, and that null is passed to ProcessApiSuccessStatus as it is.
                    var osRecoveryDetails = (message.ResponseData as OsRecoveryDetails);
                    // True means no blocker was found and the details go out as settings. False
                    // leads to the install-or-upgrade error below.
                    bool isBlockerNotFound = OsRecoveryProcessor.ProcessApiSuccessStatus(osRecoveryDetails);
                    if (isBlockerNotFound)
                    {
                        OsRecoveryProcessor.SendSettingsResponse(osRecoveryDetails, EApiMessageId.CheckAndInitializeOsRecovery);
                    }
                    else
                    {
                        Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                        // 5002 separates the install-or-upgrade case from the generic 5001 failure
                        // code.
                        OsRecoveryUtilities.SendErrorRespose(this.MessageRouter, EApiMessageId.CheckAndInitializeOsRecovery, "5002", "Need Install or Upgrade");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing OsRecoveryInitializationApi response: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(this.MessageRouter, EApiMessageId.CheckAndInitializeOsRecovery, "5001", "Error occured while processing CheckAndInitializeOsRecovery");
            }
        }
    }
}
