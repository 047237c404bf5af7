// Stand-in for the framework's diagnostic data transformer (DiagsHelper); src only registers it.
namespace Torritix.DordeTor.Client.DiagsHelper
{
    public class DiagnosticDataTransformer : IDiagnosticDataTransformer
    {
    }
}
