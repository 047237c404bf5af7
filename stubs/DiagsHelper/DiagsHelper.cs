// Stand-in for the framework's hardware diagnostics result helper (DiagsHelper): reads the hardware agent's replies.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.DiagsHelper
{
    public class DiagsHelper : IDiagsHelper
    {
        public Tuple<HardwareDiagsUtility.EHwDiagProceedStatus, ErrorDetails> ProcessErrorFromResponse(MessageResponse message, bool isFinalResponse, DiagnosticScanInformation diagnosticScanInformation)
        {
            ErrorDetails error = message == null
                ? new ErrorDetails { Code = (int)ERestErrorCodes.GENERAL_EXCEPTION, Description = "No reply from hardware diagnostics" }
                : diagnosticScanInformation == null
                    ? new ErrorDetails { Code = (int)ERestErrorCodes.GENERAL_FAILURE, Description = "No hardware scan is in progress" }
                    : message.ErrorDetails;
            return Tuple.Create(error == null ? HardwareDiagsUtility.EHwDiagProceedStatus.Proceed : HardwareDiagsUtility.EHwDiagProceedStatus.StopProceedingSendErrorMsgToUi, error);
        }

        /// <summary>The group of tests running now, with its tests.</summary>
        public object GetCurrentRunningDeviceTestInfo(DiagsRunningInformation diagsRunningInformation)
        {
            return diagsRunningInformation?.TestsRunning?.FirstOrDefault();
        }

        public void SaveHardwareTestResult(DiagsRunningInformation diagsRunningInformation, ICentralDataStore centralDataStore, DiagnosticScanInformation diagnosticScanInformation)
        {
            if (diagsRunningInformation?.Scripts == null)
            {
                return;
            }

            centralDataStore.SaveHwDiagResultAsync(new HardwareDiagResults
            {
                SourceType = diagnosticScanInformation?.DiagnosticFlowType ?? EDiagnosticFlowType.Default,
                ScanSource = diagnosticScanInformation == null || diagnosticScanInformation.ScanSource == 0 ? EScanSource.GUI : diagnosticScanInformation.ScanSource,
                LaunchContext = diagnosticScanInformation?.LaunchContext ?? ELaunchContext.Default,
                ScriptResult = diagsRunningInformation.Scripts.Result,
                ScriptResultKey = diagsRunningInformation.Scripts.ResultKey,
            }).GetAwaiter().GetResult();
        }

        /// <summary>The scan result named by the script's result key; a key that names none counts as an error.</summary>
        public HardwareDiagsUtility.EHwDiagScanResults GetHWDiagResultKeyCategory(string resultKey)
        {
            return Enum.TryParse(resultKey, true, out HardwareDiagsUtility.EHwDiagScanResults result)
                ? result
                : HardwareDiagsUtility.EHwDiagScanResults.Error;
        }

        /// <summary>A failed script sends the finished scan to the hardware issue page.</summary>
        public void CheckforHardwareFailure(DiagsRunningInformation diagsRunningInformation, ICentralDataStore centralDataStore, IAlertManagement alertManagement, INotificationManager notificationManager, DiagnosticScanInformation diagnosticScanInformation)
        {
            if (diagnosticScanInformation != null && GetFailureErrorCodes(diagsRunningInformation).Count > 0)
            {
                diagnosticScanInformation.AlertFlowStatus ??= new AlertFlowStatus { IsTitleBringsToNormal = false, Page = EPage.AlertTroubleshooterHardwareIssue };
            }
        }

        /// <summary>The result key of a script that did not pass.</summary>
        public List<string> GetFailureErrorCodes(DiagsRunningInformation diagsRunningInformation)
        {
            var scripts = diagsRunningInformation?.Scripts;
            return scripts != null && GetHWDiagResultKeyCategory(scripts.ResultKey) == HardwareDiagsUtility.EHwDiagScanResults.Error
                ? new List<string> { scripts.ResultKey }
                : new List<string>();
        }

        /// <summary>The enumeration as the UI receives it.</summary>
        public object GetFinalEnumerationResult(DomainModel.SystemInformation systemInformation)
        {
            return systemInformation;
        }
    }
}
