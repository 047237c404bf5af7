// Stand-in for the framework's EErrorType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EErrorType
    {
        /// <summary>No error: the pre-check answers that report a network or the applications' close status carry it.</summary>
        None = -1,
        Error,
        ValidationFailure,
    }
}
