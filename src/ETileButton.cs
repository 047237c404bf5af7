namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for hardware tile buttons
    /// </summary>
    public enum ETileButton
    {
        /// <summary>
        /// HwRunNow
        /// </summary>
        HwRunNow = 0,

        /// <summary>
        /// HwFixNow
        /// </summary>
        HwFixNow = 1,

        /// <summary>
        /// Skip
        /// </summary>
        Skip = 2,

        /// <summary>
        /// Ok
        /// </summary>
        Ok = 3,

        /// <summary>
        /// TakeOver
        /// </summary>
        TakeOver = 4
    }
}
