// Stand-in for the framework's scheduler job configuration (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SchedulerConfiguration
    {
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }
        public int TimeIntervalInMinutes { get; set; }
        public List<SecondaryTriggerCondition> SecondaryTriggerConditions { get; set; }
        /// <summary>Disk space threshold for the secondary triggers.</summary>
        public int DiskSpace { get; set; }
    }
}
