// Stand-in for the framework's scheduler disk-space triggers (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum SecondaryTriggerCondition
    {
        DiskSizeReduced,
        DiskSizeIncreased,
        FreeDiskSpaceLess,
        FreeDiskSpaceMore,
    }
}
