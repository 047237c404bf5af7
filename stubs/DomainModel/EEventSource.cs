// Stand-in for the framework's EEventSource enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EEventSource
    {
        SmartAlert,
        /// <summary>A failed hardware diagnostics test.</summary>
        HardwareDiagnostics,
    }
}
