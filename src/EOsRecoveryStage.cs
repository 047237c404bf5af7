using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for OS Recovery Stage
    /// </summary>
    public enum EOsRecoveryStage
    {
        ///<Summary>
		///Start OS Recovery Installation.
        /// </summary
        Start,

        ///<Summary>
		///Partitioning OS Recovery Installation.
        /// </summary
        Partitioning,

        ///<Summary>
		///Scanning OS Recovery Installation.
        /// </summary
        Scanning,

        ///<Summary>
		///Downloadind OS Recovery Installation.
        /// </summary
        Downloading,

        ///<Summary>
		///Installing OS Recovery Installation.
        /// </summary
        Installing,

        ///<Summary>
		///Completed OS Recovery Installation.
        /// </summary
        Completed,

        /// <summary>
        ///Failed OS Recovery Installation.
        /// </summary
        Failed,

        ///<Summary>
		///Partition failed during OS Recovery Installation.
        /// </summary
        PartitionFailed,

        ///<Summary>
		///Reboot required for OS Recovery Installation.
        /// </summary
        Reboot,
        ///<Summary>
		///Cancelled by user.
        /// </summary
        Cancelled
    }
}
