// Stand-in for the framework's native calls (Utilities); the plug-in only registers it.
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class DllImports : IDllImports
    {
    }
}
