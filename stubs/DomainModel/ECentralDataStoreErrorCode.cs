// Stand-in for the framework's ECentralDataStoreErrorCode enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// ErrorRunningApp ("busy with another scan") has the agent's OperationRunningAlready code.
    /// </remarks>
    public enum ECentralDataStoreErrorCode
    {
        ErrorRunningApp = (int)EAgentErrorCode.OperationRunningAlready,
    }
}
