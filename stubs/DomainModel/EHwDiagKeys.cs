// Stand-in for the framework's EHwDiagKeys enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EHwDiagKeys
    {
        BackButton,
        CategoryTitle,
        ComponentScriptResult,
        CurrentRunningDeviceTest,
        CurrentRunningDeviceTestStr,
        DiagnosticRunInAlertMode,
        FailureErrorCodes,
        HardWareStatus,
        HardwareIssueFound,
        HwResultCategory,
        OverrideCode,
        Progress,
        RunCategoryPercent,
        RunStage,
        RunStatus,
        TitleCode,
    }
}
