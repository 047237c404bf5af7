/*
 * Answers a UI request to enumerate hardware devices. It acknowledges the request, picks either a
 * forced enumeration or one that runs only if enumeration has not been done or last failed, and
 * asks the processor to run it. The result arrives later through the static
 * HardwareDiagsHelper.ProcessCompleted event. Its handler reads the shared
 * HardwareDiagsUtility.CachedEnumerationData and sends the UI either the device categories or a
 * failure response.
 */
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    [SupportedOSPlatform("windows")]
    public class HardwareDeviceDoEnumerationHandler : BaseHandler
    {
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDeviceDoEnumerationHandler));
        public HardwareDeviceDoEnumerationHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Start processing enumeration request received from UI.");

            //send the acknowledgement to the UI
            SendAckMessageToExternalClient(message);
            // Only a Type entry equal to "force", in any letter case, switches to Force. For
            // example, "FORCE" gives Force, while "true" or a missing key keeps this default.
            EEnumerationType enumerationType = EEnumerationType.IfNotEnumeratedOrFailed;
            Dictionary<string, object> requestMessage = message.MessageHeader.Message;
            if (requestMessage.ContainsKey(ERunDiags.Type.ToString()))
            {
                if (requestMessage[ERunDiags.Type.ToString()].ToString().Equals("force", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    enumerationType = EEnumerationType.Force;
                }
            }
            Logger.Debug("Enumeration Type received as " + enumerationType);
            // Removing before adding keeps at most one subscription from this instance. Without
            // it, each repeated request would add another handler, and one completion would send
            // the UI several responses.
            HardwareDiagsHelper.ProcessCompleted -= new NotifyEnumeration(HardwareDiagsHelper_ProcessCompleted);
            HardwareDiagsHelper.ProcessCompleted += new NotifyEnumeration(HardwareDiagsHelper_ProcessCompleted);
            // The handler is attached before this call, so a completion raised while the call runs
            // still reaches it.
            HardwareDiagsProcessor.GetSystemInfoFromDiagnostic(enumerationType);
        }

        private void HardwareDiagsHelper_ProcessCompleted()
        {
            var response = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.HardwareDevice);
            // A null cache is the only sign of failure here. It gives a response with Status false
            // and error code -1.
            if (HardwareDiagsUtility.CachedEnumerationData != null)
            {
                response.MessageHeader.Message.Add("DiagCategories", HardwareDiagsUtility.CachedEnumerationData.DiagCategories);
                Logger.Info("Successful enumeration result sent to UI");
            }
            else //if no enumeration result due to some error, we will send failed response. UI raises the alert with code 05-00
            {
                response.MessageHeader.Status = false;
                response.MessageHeader.ErrorDetails = new ErrorDetails { Code = -1, Description = "Error occured while processing enumeration" };
                Logger.Info("No enumeration result sent to UI");
            }
            // The response is sent in both branches, so each completion produces exactly one UI
            // message from this handler.
            MessageRouter.SendMessageToExternalClient(response);
        }
    }
}
