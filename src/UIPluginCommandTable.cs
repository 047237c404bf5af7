/*
 * Holds a fixed set of command mappings as static properties. Each mapping pairs a message
 * identifier with a command name as plain strings, so other code in the assembly can name a
 * mapping by property instead of repeating the string pair. Each property gets its own
 * CommandMapping instance through an object initializer when the class's static state is first set
 * up. Because the setters are internal, any code in the assembly can replace a mapping, and every
 * later read of that property returns the replacement. A command name alone does not pick out a
 * mapping: "Redirect", "Status" and "Success" each appear under more than one message identifier,
 * so only the pair tells them apart.
 */
using Torritix.DordeTor.Client.DomainModel;


namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Being static, the class has no instances; every mapping below is one shared object per
    /// property for the whole application domain, so changing a field on a returned CommandMapping
    /// changes what every other reader of that property sees.
    /// </summary>
    internal static class UIPluginCommandTable
    {
        /// <summary>
        /// Handler for UI banner details response
        /// </summary>
        internal static CommandMapping BannerDetailsResponse { get; set; } = new CommandMapping
        {
            MessageID = "UIEntitlement",
            Command = "GetBannerDetailsResponse"
        };
        /// <summary>
        /// Handler for UI Drivers Cancel Status
        /// </summary>
        internal static CommandMapping DriversDownloadCancelStatusHandler { get; set; } = new CommandMapping
        {
            MessageID = "DriversDownload",
            Command = "CancelDriversInstallationStatus"
        };

        /// <summary>
        /// This and the following eight properties all share MessageID "OsRecovery" and differ only
        /// in Command, so the Command string is what distinguishes each OsRecovery mapping from the
        /// others.
        /// </summary>
        internal static CommandMapping OsRecoveryCancel { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "CancelStatus"
        };
        /// <summary>
        /// The property name spells TroubleShoot while the Command value is "Troubleshooting"; only
        /// the string values go into the mapping, and the property name is never part of it.
        /// </summary>
        internal static CommandMapping OsRecoveryTroubleShoot { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "Troubleshooting"
        };
        internal static CommandMapping OsRecoverySpaceCheck { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "SpaceCheck"
        };
        internal static CommandMapping OsRecoveryApplySnapShot { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "ApplySnapShot"
        };
        internal static CommandMapping OsRecoveryInstallStatus { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "InstallStatus"
        };
        /// <summary>
        /// "UIInitResponse" and "Initialization" (next property) are separate Command values under
        /// the same OsRecovery identifier, so the two mappings are not interchangeable.
        /// </summary>
        internal static CommandMapping OsRecoveryInitResponse { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "UIInitResponse"
        };
        internal static CommandMapping OsRecoveryInitialization { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "Initialization"
        };
        /// <summary>
        /// Command here is "GetRestorePoints", while the next property uses "RestoreDetails"; both
        /// stay under OsRecovery.
        /// </summary>
        internal static CommandMapping OsRecoveryRestorePoints { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "GetRestorePoints"
        };
        internal static CommandMapping OsRecoveryRestoreDetails { get; set; } = new CommandMapping
        {
            MessageID = "OsRecovery",
            Command = "RestoreDetails"
        };
        /// <summary>
        /// Handler for UI TakeOverNotification Show
        /// </summary>
        internal static CommandMapping TakeOverNotificationHandlerShow { get; set; } = new CommandMapping
        {
            MessageID = "TakeOverNotification",
            Command = "Show"
        };
        /// <summary>
        /// Handler for UI TakeOverNotification Stop
        /// </summary>
        internal static CommandMapping TakeOverNotificationHandlerStop { get; set; } = new CommandMapping
        {
            MessageID = "TakeOverNotification",
            Command = "Stop"
        };
        /// <summary>
        /// Handler for UI TakeOverNotification MyAccount
        /// </summary>
        internal static CommandMapping TakeOverNotificationHandlerMyAccount { get; set; } = new CommandMapping
        {
            MessageID = "MyAccount",
            Command = "Open"
        };
        /// <summary>
        /// Handler for UI TakeOverNotification RunAll
        /// </summary>
        internal static CommandMapping TakeOverNotificationHandlerRunAll { get; set; } = new CommandMapping
        {
            MessageID = "TakeOverNotification",
            Command = "RunAll"
        };
        /// <summary>
        /// Handler for UI hardware redirection command
        /// </summary>
        internal static CommandMapping HardwareRedirectionHandler { get; set; } = new CommandMapping
        {
            MessageID = "UIHomePage",
            Command = "Redirect"
        };
        /// <summary>
        /// Handler for Registration status command
        /// </summary>
        internal static CommandMapping RegistrationHandler { get; set; } = new CommandMapping
        {
            MessageID = "Registration",
            Command = "Status",
        };
        /// <summary>
        /// Handler for Registration getStateResponse command
        /// </summary>
        internal static CommandMapping RegistrationGetStateHandler { get; set; } = new CommandMapping
        {
            MessageID = "Registration",
            Command = "GetStateResponse"
        };
        /// <summary>
        /// Handler for Registration ValidateAddressResponse command
        /// </summary>
        internal static CommandMapping FeaturePageValidateAddressHandler { get; set; } = new CommandMapping
        {
            MessageID = "Registration",
            Command = "ValidateAddressResponse"
        };
        /// <summary>
        /// Handler for MyAccount status command
        /// </summary>
        internal static CommandMapping MyAccountHandler { get; set; } = new CommandMapping
        {
            MessageID = "MyAccount",
            Command = "Status",
        };
        /// <summary>
        /// Handler for Registration DeRegisterStatus command
        /// </summary>
        internal static CommandMapping DeRegisterStatusHandler { get; set; } = new CommandMapping
        {
            MessageID = "Registration",
            Command = "DeRegisterStatus",
        };
        /// <summary>
        /// Handler for Settings UpdateContactStatus command
        /// </summary>
        internal static CommandMapping SettingsHandlerUpdateContact { get; set; } = new CommandMapping
        {
            MessageID = "Settings",
            Command = "UpdateContactStatus",
        };

        /// <summary>
        /// Uses the same Command "Redirect" as HardwareRedirectionHandler, but with MessageID
        /// "UIInstance" instead of "UIHomePage", so the two mappings differ only in their message
        /// identifier.
        /// </summary>
        internal static CommandMapping InstanceRedirect { get; set; } = new CommandMapping
        {
            MessageID = "UIInstance",
            Command = "Redirect",
        };

        /// <summary>
        /// "HardwareDevice" appears as a MessageID only here, paired with Command
        /// "EnumerationResult".
        /// </summary>
        internal static CommandMapping HardwareDevice { get; set; } = new CommandMapping
        {
            MessageID = "HardwareDevice",
            Command = "EnumerationResult"
        };
        /// <summary>
        /// Shares Command "Success" with DIY20SuccessHandler below; the MessageID "DIY1" versus
        /// "DIY20" is the only difference between the two pairs.
        /// </summary>
        internal static CommandMapping DIY1SuccessHandler { get; set; } = new CommandMapping
        {
            MessageID = "DIY1",
            Command = "Success"
        };
        /// <summary>
        /// Like the DIY1 mapping above, but keyed to MessageID "DIY20"; replacing either through
        /// its setter leaves the other untouched, because each property holds its own instance.
        /// </summary>
        internal static CommandMapping DIY20SuccessHandler { get; set; } = new CommandMapping
        {
            MessageID = "DIY20",
            Command = "Success"
        };
    }
}
