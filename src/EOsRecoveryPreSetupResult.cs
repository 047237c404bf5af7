using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum representing OsRecovery PreSetup Install Error
    /// </summary>
    public enum EOsRecoveryPreSetupResult
    {
        /// <summary>
		/// Value of PreSetup unsupported
		/// </summary>
         PRESETUP_UNSUPPORTED,
        /// <summary>
        /// Value of PreSetup needed
        /// </summary>
        PRESETUP_NEEDED,
        /// <summary>
        /// Value of Reboot needed
        /// </summary>
        REBOOT_NEDEED,
        /// <summary>
        /// Value of PreSetup done
        /// </summary>
        PRESETUP_DONE,
        /// <summary>
        /// Value of PreSetup failed
        /// </summary>
        PRESETUP_FAILED,
        /// <summary>
        /// Value of PreSetup interrupted
        /// </summary>
        PRESETUP_INTERRUPTED
    }
}
