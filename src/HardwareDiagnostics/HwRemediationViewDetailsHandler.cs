/*
 * Returns the current hardware issues and case details when the UI asks to view them. Invoke
 * builds a reply under the request's own MessageID and Command and keeps one issue per commodity.
 * It reads the CRU-onsite choice from the request and adds the last issue time, the issues and the
 * case details for that choice before sending. These are the same three keys the case-creation
 * handler fills on success.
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
    public class HwRemediationViewDetailsHandler : BaseHandler
    {  
        private readonly ILogger Logger;
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        private readonly IUICoreProcessor Processor;

        #region public Constructor

        public HwRemediationViewDetailsHandler(IHardwareDiagsProcessor hardwareDiagsProcessor, IUICoreProcessor processor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            Logger = LogManager.GetLogger(this.GetType()); 
            HardwareDiagsProcessor = hardwareDiagsProcessor;
            Processor = processor;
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

            BaseModel viewHardwareResponse = UiPluginHelper.FormBaseModelReponseToUI(null, message.MessageHeader.MessageID, message.MessageHeader.Command);

            List<HardwareIssue> HwIssue = HardwareDiagsProcessor.GetHardwareIssueDetails();

            // GroupBy keeps groups in first-seen order and FirstOrDefault takes each group's first
            // item, so Fan, Memory, Fan becomes Fan, Memory.
            if (HwIssue != null && HwIssue.Count != 0)
            {
                HwIssue = HwIssue.GroupBy(x => x.Commodity).Select(x => x.FirstOrDefault()).ToList();
            }

            // Unlike the case-creation path, this handler only reads stored case details and never
            // creates a case.
            bool isCruOnsite = Processor.IsCRUOnsiteChecked(message);

            viewHardwareResponse.MessageHeader.Message.Add(EHardwareIssue.LastHwIssueTime.ToString(), HardwareDiagsProcessor.GetLastHwIssueTime());
            viewHardwareResponse.MessageHeader.Message.Add(EHardwareIssue.HwIssue.ToString(), HwIssue);
            viewHardwareResponse.MessageHeader.Message.Add(EHardwareIssue.IssueCaseDetails.ToString(), HardwareDiagsProcessor.GetCaseCreatedDetails(isCruOnsite));

            #region GetHardwareIssueDetails send

            MessageRouter.SendMessageToExternalClient(viewHardwareResponse);

            #endregion

            Logger.Info($"Response sent for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
        }
        #endregion
    }
}
