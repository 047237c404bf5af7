// Stand-in for the framework's EDiagnosticFlowType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDiagnosticFlowType
    {
        /// <summary>First member: an unset flow type (default value).</summary>
        Default,
        ComprehensiveScan,
        DefaultScan,
        PartialScan,
        /// <summary>A component (category) run: the plug-in sets it as PartialScan and reads it under these names.</summary>
        Category = PartialScan,
        Component = PartialScan,
        RunAllDiags,
    }
}
