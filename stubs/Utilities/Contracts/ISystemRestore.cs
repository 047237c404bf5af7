// Stand-in for the framework's system restore contract (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface ISystemRestore
    {
        /// <summary>Restores the system to the restore point; -1 when it was not restored.</summary>
        int RestoreSystem(int restorePointId);
    }
}
