// Stand-in for the framework's EAlertServiceType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EAlertServiceType
    {
        CaseOpen,
        DELIVERY,
        MailIn,
        OnSite,
        PPID,
        Remote,
        SelfHealing,
        ServiceFlash,
    }
}
