/*
 * Answers a UI request for hardware issue details with a fix-oriented reply. Invoke pulls the
 * current issues and recommendation status from the diagnostics processor and keeps one issue per
 * commodity. It adds the last issue time, the issues and the case types, then lets the UI core
 * processor add purchase details for those issues. The reply goes out under the request's own
 * MessageID and Command.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{  
    [SupportedOSPlatform("windows")]
    public class HwRemediationFixHandler : BaseHandler
    {
        private readonly ILogger Logger;
        private readonly IUICoreProcessor Processor;
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
       
        #region public Constructor

        public HwRemediationFixHandler(IUICoreProcessor processor, IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            Logger = LogManager.GetLogger(this.GetType());
            Processor = processor;
            HardwareDiagsProcessor = hardwareDiagsProcessor;       
        }

        #endregion

        #region public methods

        /// <summary>
        /// This method does an invoke on requests from UI
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            BaseModel hwIssueDetailsResponse = UiPluginHelper.FormBaseModelReponseToUI(null, message.MessageHeader.MessageID, message.MessageHeader.Command);

            List<HardwareIssue> HwIssue = HardwareDiagsProcessor.GetHardwareIssueDetails();
            List<string> caseType = HardwareDiagsProcessor.GetRecommendationStatus();

            // A null or empty list is added unchanged; otherwise duplicates by Commodity collapse
            // to the first, so two Battery issues leave only the earlier one.
            if (HwIssue != null && HwIssue.Count != 0)
            {
                HwIssue = HwIssue.GroupBy(x => x.Commodity).Select(x => x.FirstOrDefault()).ToList();
            }

            hwIssueDetailsResponse.MessageHeader.Message.Add(EHardwareIssue.LastHwIssueTime.ToString(), HardwareDiagsProcessor.GetLastHwIssueTime());
            hwIssueDetailsResponse.MessageHeader.Message.Add(EHardwareIssue.HwIssue.ToString(), HwIssue);
            // Uses a literal key, not an EHardwareIssue name, so the UI must look it up under
            // exactly this string.
            hwIssueDetailsResponse.MessageHeader.Message.Add("CaseType", caseType);
            // Receives the deduplicated list, so it must stay after the grouping step.
            Processor.AddPurchaseUrlMessageToResponse(hwIssueDetailsResponse, HwIssue);

            MessageRouter.SendMessageToExternalClient(hwIssueDetailsResponse);

            Logger.Info($"Response sent for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
        }
        #endregion
    }
}
