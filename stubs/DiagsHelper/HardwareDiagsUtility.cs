// Stand-in for the framework's hardware diagnostics helper state and reply templates (DiagsHelper).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.DiagsHelper
{
    public static class HardwareDiagsUtility
    {
        /// <summary>Whether a hardware diagnostics reply lets the scan go on.</summary>
        public enum EHwDiagProceedStatus
        {
            Proceed,
            StopProceedingSendErrorMsgToUi,
        }

        /// <summary>The outcome of a hardware scan, sent to the UI by name.</summary>
        public enum EHwDiagScanResults
        {
            ScanSuccess,
            Error,
            CanceledByUser,
        }

        /// <summary>The alert title shown with a scan result.</summary>
        public enum ETitleCode
        {
            Default = 0,
        }

        /// <summary>Status reply of a component (or category) run.</summary>
        public static CommandMapping RunComponentStatus { get; } = new CommandMapping { MessageID = "HardwareDiags", Command = "RunComponentStatus" };

        /// <summary>Status reply of a default (full) run.</summary>
        public static CommandMapping RunDefaultStatus { get; } = new CommandMapping { MessageID = "HardwareDiags", Command = "RunDefaultStatus" };

        /// <summary>The last enumeration result, kept for a day (see HardwareDiagsHelper).</summary>
        public static EnumerationData CachedEnumerationData { get; set; }

        /// <summary>The script and request a technician toolkit run was asked for.</summary>
        public static TechnicianToolkitArgs TechnicianToolkitArgs { get; set; }

        /// <summary>An empty, successful reply to the UI for the given message id and command.</summary>
        public static BaseModel FormBaseModelReponseToUI(CommandMapping commandMapping)
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = EMessageType.Reponse,
                    Target = EClientSource.UI,
                    Source = EClientSource.SARestAPI,
                    Version = "1.0.0"
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = commandMapping.MessageID,
                    Command = commandMapping.Command,
                    Status = true,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// The alert flow the finished scan left (an error or a hardware failure sets it); a scan
        /// that set none brings the title back to normal on the home page.
        /// </summary>
        public static AlertFlowStatus GetFlowStatusFromOptimizationResult(DiagnosticScanInformation diagnosticScanInformation)
        {
            return diagnosticScanInformation?.AlertFlowStatus
                ?? new AlertFlowStatus { TitleCode = (int)ETitleCode.Default, IsTitleBringsToNormal = true, Page = EPage.HomePage };
        }
    }
}
