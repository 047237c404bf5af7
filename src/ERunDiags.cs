namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for run diagnostics keys
    /// </summary>
    public enum ERunDiags
    {
        /// <summary>
        /// ParentPID
        /// </summary>
        ParentPID,

        /// <summary>
        /// ParentWindowHandle
        /// </summary>
        ParentWindowHandle,

        /// <summary>
        /// Script
        /// </summary>
        Script,

        /// <summary>
        /// DeviceID
        /// </summary>
        DeviceID,

        /// <summary>
        /// Message
        /// </summary>
        Message,

        /// <summary>
        /// Type
        /// </summary>
        Type,

        /// <summary>
        /// ScanName
        /// </summary>
        ScanName,

        /// <summary>
        /// Language
        /// </summary>
        Language,

        /// <summary>
        /// Context
        /// </summary>
        Context,

        /// <summary>
        /// ScanSource
        /// </summary>
        ScanSource,

        /// <summary>
        /// ChatBot
        /// </summary>
        ChatBot
    }
}
