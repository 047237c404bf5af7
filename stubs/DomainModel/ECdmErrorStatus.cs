// Stand-in for the framework's ECdmErrorStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECdmErrorStatus
    {
        Application,
        required,
    }
}
