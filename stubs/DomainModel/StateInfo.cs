// Stand-in for the framework's current application state entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class StateInfo
    {
        public ELaunchContext Context { get; set; }
        public EScanSource CurrentOwner { get; set; }
        public EOperationType OperationType { get; set; }
        public bool IsUIBusy { get; set; }
        public bool IsServiceBusy { get; set; }
    }
}
