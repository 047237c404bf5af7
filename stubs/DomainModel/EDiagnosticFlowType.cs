// Stand-in for the framework's EDiagnosticFlowType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDiagnosticFlowType
    {
        /// <summary>First member: an unset flow type (default value).</summary>
        Default,
        Category,
        Component,
        ComprehensiveScan,
        DefaultScan,
        PartialScan,
        RunAllDiags,
    }
}
