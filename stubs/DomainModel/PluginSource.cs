// Stand-in for the framework's plug-in source names (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum PluginSource
    {
        UI,
    }
}
