namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for UI app setting keys
    /// </summary>
    public enum EUiAppsetting
    {
        /// <summary>
        /// NeedOsRecoveryInstall
        /// </summary>
        NeedOsRecoveryInstall,

        /// <summary>
        /// OsRecoverySetUpStatus
        /// </summary>
        OsRecoverySetUpStatus,

        /// <summary>
        /// OsRecoveryFirstServiceStart
        /// </summary>
        OsRecoveryFirstServiceStart,

        /// <summary>
        /// OsRecoveryBackupNotificationSent
        /// </summary>
        OsRecoveryBackupNotificationSent,

        /// <summary>
        /// OsRecoveryApiStatus
        /// </summary>
        OsRecoveryApiStatus
    }
}
