using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum representing OsRecovery Installation RequiredStage
    /// </summary>
    public enum EOsRecoverySetupReq
    {
        /// <summary>
        /// Value of NotDetermined
        /// </summary>
        NotDetermined,
        /// <summary>
        /// Value of PartitionRequired
        /// </summary>
        PartitionRequired,
        /// <summary>
        /// Value of PartitionInProgress
        /// </summary>
        PartitionInProgress,

        /// <summary>
        /// Value of PartitionSuccess
        /// </summary>
        PartitionSuccess,
        /// <summary>
        /// Value of PluginInstallFailure
        /// </summary>
        PluginInstallFailure,
        /// <summary>
        /// Value of PartitionFailure
        /// </summary>
        PartitionFailure,
        /// <summary>
        /// Value of UnSupportedSystemFailure
        /// </summary>
        UnSupportedSystemFailure,
        /// <summary>
        /// Value of DriverNotAvailableFailure
        /// </summary>
        DriverNotAvailableFailure,
        /// <summary>
        /// Value of Installation Success
        /// </summary>
        InstallationSuccess
    }
}
