/*
 * Handles a UI request to open a hardware remediation support case and replies with the outcome.
 * Invoke acks the request if asked, builds the reply in CreateCaseStatus, sends it to the external
 * client, and only then notifies the IoT plugin. That notification reads the status and case
 * details back out of the same reply object. CreateCaseStatus blocks on case creation, falls back
 * to the latest stored case when creation was throttled, and attaches issue and case data only on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{  
    [SupportedOSPlatform("windows")]
    public class HwRemediationCreateCaseHandler : BaseHandler
    {
        #region private & protected Fields

        private readonly ILogger Logger;
        private readonly IPluginResolver PluginResolver;
        private readonly IUICoreProcessor Processor;
        private readonly IHardwareDiagsProcessor HardwareDiagsProcessor;
        /// <summary>
        /// Looked up from the UI agent's internal plugins on every read rather than cached; the
        /// 'as' cast gives null if the resolved plugin lacks the interface.
        /// </summary>
        private IAlertManagement AlertManagement
        { get { return PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IAlertManagement)) as IAlertManagement; } }
        private IIotPlugin IotPlugin 
        { get { return PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin; } }

        #endregion

        #region public Constructor

        public HwRemediationCreateCaseHandler(IPluginResolver pluginResolver, IUICoreProcessor processor, IHardwareDiagsProcessor hardwareDiagsProcessor, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            Logger = LogManager.GetLogger(this.GetType());
            PluginResolver = pluginResolver;
            Processor = processor;
            HardwareDiagsProcessor = hardwareDiagsProcessor;
        }

        #endregion

        #region public methods

        /// <summary>
        /// This method does an invoke on requests
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            // The ack goes out before the blocking case creation below, so the client is not kept
            // waiting for it.
            if (message.MetaData.AckRequired)
            {
                SendAckMessageToExternalClient(message);
            }

            BaseModel createCaseResponse = CreateCaseStatus(message);

            // The IoT notification after this send reuses this response object, so the keys added
            // in CreateCaseStatus must stay in place.
            MessageRouter.SendMessageToExternalClient(createCaseResponse);

            Logger.Info($"Response sent for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");

            NotifyIotPluginOnCaseCreationCompletion(createCaseResponse);
        }
        #endregion

        #region private methods

        /// <summary>
        /// This method creates a case and returns the hardware issues along with CaseDetails 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private BaseModel CreateCaseStatus(BaseModel request)
        {
            Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            // The reply carries the case-create-status command mapping, not the request's own
            // MessageID and Command.
            BaseModel response = UiPluginHelper.FormBaseModelReponseToUI(new CommandMapping { MessageID = UIAgentCommandMapping.HwRemediationCaseCreateStatusHandler.MessageID, Command = UIAgentCommandMapping.HwRemediationCaseCreateStatusHandler.Command }
                                                                                , null, null);

            //Get IsCruOnsite from UI
            bool isCruOnsite = Processor.IsCRUOnsiteChecked(request);
            // Blocks the calling thread on the async call; ConfigureAwait(false) keeps the
            // continuation off any captured context. A null result stays null through ?. and
            // counts as failure below.
            List<CaseDetails> caseDetails = (AlertManagement.CreateCaseAsync(isCruOnsite).ConfigureAwait(false).GetAwaiter().GetResult())?.ToList();
            
            /* If case creation was throttled, the latest created case is retrieved instead */  
            if (caseDetails != null && caseDetails.Count != 0 && string.IsNullOrWhiteSpace(caseDetails.First().CaseId))
            {
                if (caseDetails.First().ErrorDescription.Equals(EAlertStatus.CaseThrottling.ToString()))
                {
                    Logger.Info("Retrieving last created case detail."); 
                    caseDetails = HardwareDiagsProcessor.GetLatestCaseDetail();
                }
            }
            // Success needs a non-empty list whose first entry has a non-blank CaseId; a throttled
            // result replaced by a stored case with an id also counts as success.
            bool status = caseDetails != null && caseDetails.Count != 0 && !String.IsNullOrWhiteSpace(caseDetails.First().CaseId);
            response.MessageHeader.Status = status;

            if (status)
            {
                List<HardwareIssue> HwIssue = HardwareDiagsProcessor.GetHardwareIssueDetails();
                if (HwIssue != null && HwIssue.Count != 0)
                {
                    // Keeps the first issue per Commodity in original order; for example, issues
                    // A/Memory, B/Battery, C/Memory become A, B.
                    HwIssue = HwIssue.GroupBy(x => x.Commodity).Select(x => x.FirstOrDefault()).ToList();
                }

                response.MessageHeader.Message.Add(EHardwareIssue.LastHwIssueTime.ToString(), HardwareDiagsProcessor.GetLastHwIssueTime());
                response.MessageHeader.Message.Add(EHardwareIssue.HwIssue.ToString(), HwIssue);
                // NotifyIotPluginOnCaseCreationCompletion later reads this entry back and casts it
                // to List<IssueCaseDetails>.
                response.MessageHeader.Message.Add(EHardwareIssue.IssueCaseDetails.ToString(), HardwareDiagsProcessor.GetCaseCreatedDetails(isCruOnsite));
            }

            return response;
        }

       /// <summary>
        /// Notifies IotPlugin of the case creation result
        /// </summary>
        /// <param name="response"></param>
        private void NotifyIotPluginOnCaseCreationCompletion(BaseModel response)
        {
            try
            {
                // Mirrors the flag set in CreateCaseStatus; the IssueCaseDetails key read below is
                // added only when it is true.
                if(response.MessageHeader.Status)
                {
                    List<IssueCaseDetails> issueCaseDetails = (List<IssueCaseDetails>)response.MessageHeader.Message[EHardwareIssue.IssueCaseDetails.ToString()];
                    // Sends the first case's SRNumber, or null when the case list is empty.
                    IotPlugin.SendIotHWRemediationStatusAsync(IotCaseCreationStatus.Completed, issueCaseDetails.FirstOrDefault()?.SRNumber);
                }
                else
                {
                    IotPlugin.SendIotHWRemediationStatusAsync(IotCaseCreationStatus.Failed, "");
                }                
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so a notification problem never affects the
                // reply, which has already been sent.
                Logger.Error(string.Format("Exception occurred while Notifying IotPlugin On CaseCreation Completion. Details: {0}", ex.Message));
            }
        }
        #endregion
    }
}
