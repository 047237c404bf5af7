// Stand-in for the framework's hardware diagnostics result helper contract (DiagsHelper).
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.DiagsHelper
{
    public interface IDiagsHelper
    {
        /// <summary>Item1: whether the scan goes on; Item2: the error to report when it stops.</summary>
        Tuple<HardwareDiagsUtility.EHwDiagProceedStatus, ErrorDetails> ProcessErrorFromResponse(MessageResponse message, bool isFinalResponse, DiagnosticScanInformation diagnosticScanInformation);

        object GetCurrentRunningDeviceTestInfo(DiagsRunningInformation diagsRunningInformation);

        void SaveHardwareTestResult(DiagsRunningInformation diagsRunningInformation, ICentralDataStore centralDataStore, DiagnosticScanInformation diagnosticScanInformation);

        HardwareDiagsUtility.EHwDiagScanResults GetHWDiagResultKeyCategory(string resultKey);

        void CheckforHardwareFailure(DiagsRunningInformation diagsRunningInformation, ICentralDataStore centralDataStore, IAlertManagement alertManagement, INotificationManager notificationManager, DiagnosticScanInformation diagnosticScanInformation);

        List<string> GetFailureErrorCodes(DiagsRunningInformation diagsRunningInformation);

        object GetFinalEnumerationResult(DomainModel.SystemInformation systemInformation);
    }
}
