// Stand-in for the framework's ECdmErrorCategory enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECdmErrorCategory
    {
        ApplicationCloseFailure,
        ApplicationCloseStatusSuccess,
        General,
        PreCheckConnectionFailed,
        TransferSpeedConnectionFailed,
    }
}
