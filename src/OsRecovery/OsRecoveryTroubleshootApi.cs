/*
 * Processes the agent's response to an OS recovery troubleshooting request. It unregisters the
 * shared OsRecoverySettingsReq tracker first, then answers the UI under the
 * TroubleShootingOsRecovery id. The answer is a troubleshoot response when the processor reports
 * no blocker, and a 5002 install-or-upgrade error when it does. A 5001 error is sent when the
 * response has error details or processing throws. Apart from the API id and the success reply, it
 * follows the same path as OsRecoverySpaceCheckApi.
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
    /// Handler for OsRecovery
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryTroubleshootApi : MessageRouter.Handler.BaseHandler
    {
        #region Members

        private readonly IMessageTracker MessageTracker;
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        private readonly Logger.ILogger Logger = Torritix.DordeTor.Client.Logger.LogManager.GetLogger(
          typeof(OsRecoveryTroubleshootApi), null);

        #endregion

        #region Constructors

        public OsRecoveryTroubleshootApi(IMessageRouterManager messageRouterManager, IOsRecoveryProcessor osRecoveryProcessor, IMessageTracker messageTracker)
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

            Logger.Info($"Response message received at Plugin.UICore for MessageID-{nameof(OsRecoveryTroubleshootApi)}");
            // The tracker is cleared before this try, so error responses and exceptions still
            // unregister it.
            try
            {
                if (message.ErrorDetails != null)
                {
                    Logger.Error($"Error occured while processing OsRecoveryTroubleshootingApi response");
                    OsRecoveryUtilities.SendErrorRespose(this.MessageRouter, EApiMessageId.TroubleShootingOsRecovery, "5001", "Error occured while processing OsRecoveryTroubleshootingApi response");
                }
                else
                {
                    // The as-cast yields null instead of throwing if ResponseData is another type,
                    // and that null goes on to ProcessApiSuccessStatus.
                    var osRecoveryDetails = (message.ResponseData as OsRecoveryDetails);
                    // True sends troubleshoot details; false means OS recovery must be installed
                    // or upgraded first.
                    bool isBlockerNotFound = OsRecoveryProcessor.ProcessApiSuccessStatus(osRecoveryDetails);
                    if (isBlockerNotFound)
                    {
                        OsRecoveryProcessor.SendTroubleShootResponse(osRecoveryDetails);
                    }
                    else
                    {
                        Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                        // 5002 marks the install-or-upgrade case, distinct from the 5001 failure
                        // code.
                        OsRecoveryUtilities.SendErrorRespose(this.MessageRouter, EApiMessageId.TroubleShootingOsRecovery, "5002", "Need Install or Upgrade");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing OsRecoveryTroubleshootingApi response: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(this.MessageRouter, EApiMessageId.TroubleShootingOsRecovery, "5001", "Error occured while processing OsRecoveryTroubleshootingApi response");
            }
        }
    }
}
