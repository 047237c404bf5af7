using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum representing OsRecovery RecoveryStatus
    /// </summary>
    public enum EOsRecoveryStatus
    {
        /// <summary>
        /// Value of NotInitiated
        /// </summary>
        NotInitiated,
        /// <summary>
        /// Value of Inprogress
        /// </summary>
        Inprogress,
        /// <summary>
        /// Value of Failed
        /// </summary>
        Failed,
        /// <summary>
        /// Value of Completed
        /// </summary>
        Completed,
        /// <summary>
        /// Value of Restart
        /// </summary>
        Restart
    }
}
