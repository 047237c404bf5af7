using System;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for OS Recovery Message
    /// </summary>
    public enum EOsRecoveryMessage
    {
        /// <summary>
		/// Message For Driver
		/// </summary>
        Driver,

        /// <summary>
        /// Message For HeaderDetails
        /// </summary>
        HeaderDetails,

        /// <summary>
        /// Message For OperationStatus
        /// </summary>
        OperationStatus,

        /// <summary>
        /// Message For OperationCompleted
        /// </summary>
        OperationCompleted,

        /// <summary>
        /// Message For OperationStage
        /// </summary>
        OperationStage,
        /// <summary>
        /// Message for Install Progress
        /// </summary>
        InstallProgress,
        /// <summary>
        /// Summary view completed state
        /// </summary>
        Completed,
        /// <summary>
        /// InProgress for Summary View Overview Tile
        /// </summary>
        Inprogress,

        /// <summary>
        /// Message For OS Recovery ViewProgress
        /// </summary>
        OSRecoveryViewProgress,
        /// <summary>
        /// Message For InternetStatus
        /// </summary>
        InternetStatus,

        /// <summary>
        /// Message for Instant Restore Enabled
        /// </summary>
        IsInstantRestoreEnabled,

        /// <summary>
        /// Message for valid service version/model check
        /// </summary>
        IsValidServiceVersion,

        /// <summary>
        /// Message for MinimumSpace
        /// </summary>
        MinimumSpace,
        /// <summary>
        /// Message for RecommendedSpace
        /// </summary>
        RecommendedSpace,
        /// <summary>
        /// Message for MaximumSpace
        /// </summary>
        MaximumSpace,

        /// <summary>
        /// Message for UserOptedSpace
        /// </summary>
        UserOptedSpace,

        /// <summary>
        /// Message for SpaceUsed
        /// </summary>
        SpaceUsed,
        /// <summary>
        /// Message for BackUpExists
        /// </summary>
        BackUpExists,
        /// <summary>
        ///  Message for recovery status
        /// </summary>
		RecoveryStatus,
        ///<summary>
        ///Message for PreSetup Progress
        ///</summary>
        PreSetupProgress,
        ///<summary>
        ///Message for PreSetup Result
        ///</summary>
        PreSetupResult,
        ///<summary>
        ///Message for Hardware Failure Status
        ///</summary>
        HardwareFailureStatus,
        ///<summary>
        ///Message for RequiredSpace
        ///</summary>
        RequiredSpace,

        /// <summary>
        /// Message for Space Not available error
        /// </summary>
        SpaceNotAvailable,

        /// <summary>
        /// Message for Has Backup Exists Display
        /// </summary>
        HasBackupExists,

        /// <summary>
        /// Content for system repair view in error page, when hardware failure occurs
        /// </summary>
        SystemRepairOption,
        /// <summary>
        /// Message for Action being performed
        /// </summary>
        Action,

        /// <summary>
        /// Snapshot unique id
        /// </summary>
        SnapshotId,
        /// <summary>
        /// Snapshots UI info
        /// </summary>
        Snapshots
        }
}
