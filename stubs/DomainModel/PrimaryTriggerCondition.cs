// Stand-in for the framework's scheduler primary trigger (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum PrimaryTriggerCondition
    {
        NA,
        Interval,
        TimeInterval,
        Periodic,
        Weekly,
        SystemEvent,
        TriggerAppStart,
    }
}
