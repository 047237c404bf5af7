// Stand-in for the framework's EErrorDetails enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EErrorDetails
    {
        CertificateValidationFailure,
        Error,
        ErrorCategory,
        ErrorKey,
        ErrorMessage,
        errcategory,
    }
}
