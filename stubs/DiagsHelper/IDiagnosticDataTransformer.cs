// Stand-in for the framework's diagnostic data transformer contract (DiagsHelper); src only registers it.
namespace Torritix.DordeTor.Client.DiagsHelper
{
    public interface IDiagnosticDataTransformer
    {
    }
}
