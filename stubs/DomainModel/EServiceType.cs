// Stand-in for the framework's EServiceType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EServiceType
    {
        Agent,
        AppCommunicator,
        AppTest,
        CDM,
        COM,
        Client,
        ConsumerServices,
        DataMigration,
        DiagnosticAgent,
        DiagsSoftwareService,
        DordeTor,
        DriverPlugin,
        External,
        HWDiags,
        OSRecovery,
        OsRecovery,
        Plugin,
        PluginUpdate,
        PreInstall,
        SAInternalService,
        SelfHost,
        SreDiagnostics,
        UI,
    }
}
