using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.JobSchedulerManager.Core;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.Plugin.UICore.Utilities;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// This class representing OS Recovery Service start process...
    /// </summary>
    public interface IOsRecoveryServiceStartProcessor
    {
        ///<Summary>
        /// To process OsRecovery
        ///</Summary>
        ///<param name="isFirstServiceStart">Whether this is the first service start</param>
        void ProcessOsRecovery(bool isFirstServiceStart);
        /// <summary>
        /// To register methodcall for OS Recovery BackupJob
        /// </summary>
        /// <param name="e">Event triggered for BackupJob</param>
        void OsRecoveryBackUpJob(object sender, EventManagerArgs e);
        /// <summary>
        /// To register methodcall for OS Recovery Free space monthly Job
        /// </summary>
        /// <param name="e">Event triggered for Free space monthly Job</param>
        void OsRecoveryFreeSpaceMonthlyJob(object sender, EventManagerArgs e);
        /// <summary>
        /// To register methodcall for OS Recovery DiskSpaceIncrease Job
        /// </summary>
        /// <param name="e">Event triggered for OS Recovery DiskSpaceIncrease Job</param>
        void OsRecoveryDiskSpaceIncreaseJob(object sender, EventManagerArgs e);
        /// <summary>
        /// To register methodcall for OS Recovery DiskSpaceReducedJob
        /// </summary>
        /// <param name="e">Event triggered for OS Recovery DiskSpaceReducedJob</param>
        void OsRecoveryDiskSpaceReducedJob(object sender, EventManagerArgs e);
        /// <summary>
        /// To Initiate OSRecovery Setup Status
        /// </summary>
        void InitiateOsRecoverySetupStatus();
    }
}
