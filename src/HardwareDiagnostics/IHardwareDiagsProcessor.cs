using Torritix.DordeTor.Client.DomainModel;
using System.Collections.Generic;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Hardware Diagnostic processor interface
    /// </summary>
    public interface IHardwareDiagsProcessor
    {
        /// <summary>
        /// Perform a hardware diagnostics self-enumeration scan so that the system enumeration is available even
        /// without running a hardware diagnostics scan.
        /// </summary>
        /// <param name="enumerationType">Type of enum</param>
        void GetSystemInfoFromDiagnostic(EEnumerationType enumerationType);

        /// <summary>
        /// This method process the message request from UI to Plugin
        /// </summary>
        /// <param name="request">The UI request.</param>
        /// <param name="isBsod"></param>
        void ProcessRequest(BaseModel request, bool isBsod = false);

        /// <summary>
        /// This method process the ttk request from UI to Plugin
        /// </summary>
        void ProcessTTKRequest();

        /// <summary>
        /// Method to get hardware issues from model objects
        /// </summary>
        /// <returns>list of hardware issues model</returns>
        List<HardwareIssue> GetHardwareIssueDetails();

        /// <summary>
        /// Gets the Post Status values
        /// </summary>
        /// <returns>form type of the scan</returns>
        List<string> GetRecommendationStatus();
        /// <summary>
        /// Gets the time when last hardware issue was found
        /// </summary>
        /// <returns> issue log</returns>
        string GetLastHwIssueTime();
        /// <summary>
        /// Gets the SR details of the case
        /// </summary>
        /// <param name="cruIsChecked"></param>
        /// <returns> </returns>
        List<IssueCaseDetails> GetCaseCreatedDetails(bool cruIsChecked);
        /// <summary>
        /// To update the alert status  in db and return the status
        /// </summary>
        void UpdateAlertStatus(BaseModel message, bool isNeverRemindMe);

        /// <summary>
        /// Get the Latest case out of all the cases...
        /// </summary>
        /// <returns></returns>
        List<CaseDetails> GetLatestCaseDetail();
    }
}
