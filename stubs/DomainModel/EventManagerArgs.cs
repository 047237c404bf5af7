// Stand-in for the framework's event arguments (DomainModel): what the host passes with an event it raises.
namespace Torritix.DordeTor.Client.DomainModel
{
    public class EventManagerArgs : EventArgs
    {
        public object Tag { get; set; }
    }
}
