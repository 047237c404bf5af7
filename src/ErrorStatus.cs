namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for upload error status
    /// </summary>
    public enum ErrorStatus
    {
        /// <summary>
        /// FileSizeExceeded
        /// </summary>
        FileSizeExceeded = 1001,

        /// <summary>
        /// InvalidFileFormat
        /// </summary>
        InvalidFileFormat = 1002,

        /// <summary>
        /// UploadFailed
        /// </summary>
        UploadFailed = 1003
    }
}
