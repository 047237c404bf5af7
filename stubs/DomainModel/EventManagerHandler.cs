// Stand-in for the framework's event handler delegate (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public delegate void EventManagerHandler(object sender, EventManagerArgs e);
}
