// Stand-in for the framework's ECdmDisplayStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECdmDisplayStatus
    {
        Failure,
        Processed,
    }
}
