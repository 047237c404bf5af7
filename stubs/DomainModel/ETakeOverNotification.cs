// Stand-in for the framework's ETakeOverNotification enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ETakeOverNotification
    {
        AddingOrRemovingInDevice,
        ConfigureForOptimization,
        ConsumerEntitlement,
        IOTOobRemediation,
        KeyDetailsUpdateIntimation,
        KeyDetailsUpdateRequest,
        MandatoryKeyDetailsUpdateIntimation,
        MandatoryKeyDetailsUpdateRequest,
        NotRegistered,
        OnlyRegister,
        OptInData,
        ProfileAndConsentChange,
        PrreBootRescue,
        SecureBootUEFICertificateUpgradeRequired,
        WindowsUpdateIssue,
    }
}
