// Stand-in for the framework's ELaunchContext enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ELaunchContext
    {
        /// <summary>First member: no launch context given (default value).</summary>
        Default,
        AppLaunch,
        AppUI,
        BrowserPlugin,
        DordeTor,
        DordeTorClient,
        Install,
        Manual,
        OsRecoveryScheduledTask,
        Page,
        PluginLaunch,
        ProductUI,
        RecoveryWithSoftware,
        RunAll,
        SCHEDULED_ADHOC,
        Self,
        System,
        UI,
        UISuppressedService,
        UTILITY,
        User,
    }
}
