// Stand-in for the framework's EClientSource enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EClientSource
    {
        BrowserPlugin,
        DCAWebSocketServer,
        DataSource,
        DordeTorGUI,
        DordeTorUI,
        External,
        InternalPlugin,
        SARestAPI,
        SAUIPlugIn,
        TTK,
        TTKAgent,
        UI,
        UIInteroperabilityService,
        UIItem,
        UIService,
        VTech,
    }
}
