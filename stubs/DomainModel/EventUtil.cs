// Stand-in for the framework's event helper class (DomainModel); src imports it with `using static`
// but uses none of its members.
namespace Torritix.DordeTor.Client.DomainModel
{
    public static class EventUtil
    {
    }
}
