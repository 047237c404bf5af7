using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum representing OsRecovery Install Error
    /// </summary>
    public enum EOsRecoveryInstallError
    {
        /// <summary>
		/// Value of Internet
		/// </summary>
        Internet,

        /// <summary>
        /// Value of Partition
        /// </summary>
        Partition,

        /// <summary>
        /// Value of PartitionUnSupported
        /// </summary>
        PartitionUnSupported,

        /// <summary>
        /// Value of Unhandled
        /// </summary>
        Unhandled,
        /// <summary>
        /// Appliable Reboot
        /// </summary>
        Reboot,
        /// <summary>
        /// Value of Cancel
        /// </summary>
        Cancel,
        /// <summary>
        /// Value of NoDriverAvailable
        /// </summary>
        NoDriverAvailable,

        /// <summary>
        /// Value of None
        /// </summary>
        None
    }
}
