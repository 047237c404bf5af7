// Stand-in for the framework's native call contract (Utilities.Contracts); the plug-in only registers it.
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IDllImports
    {
    }
}
