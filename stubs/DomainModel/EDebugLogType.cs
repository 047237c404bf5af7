// Stand-in for the framework's EDebugLogType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDebugLogType
    {
        Agent,
        DiagnosticAgent,
        GPULogInfo,
        HwDiags,
        Installdria,
        MossService,
        OS_Revover,
        RestService,
        RestServiceUIModule,
        SoftwareIssueAutoRecoveryArtifact,
        UI,
    }
}
