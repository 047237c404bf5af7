// Stand-in for the framework's EErrorType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EErrorType
    {
        Error,
        ValidationFailure,
    }
}
