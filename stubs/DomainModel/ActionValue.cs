// Stand-in for the framework's OS recovery action values (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ActionValue
    {
        REPAIR,
        RESET
    }
}
