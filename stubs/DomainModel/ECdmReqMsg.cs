// Stand-in for the framework's ECdmReqMsg enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECdmReqMsg
    {
        Code,
        MigrationCancelled,
        MigrationMethodType,
        StatusAllComponentCompleted,
        StatusFailed,
        Success,
        Type,
        cancelled,
        completed,
        completed_with_error,
        key,
        newPCProfile,
        oldPCProfile,
    }
}
