// Stand-in for the one-time password generator's hash choice (Services.DordeTor.OneTimePasswordGenerator).
namespace Torritix.Services.DordeTor.OneTimePasswordGenerator
{
    public enum OtpHashMode
    {
        Sha512,
    }
}
