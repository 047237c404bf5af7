// Stand-in for the framework's CDM entitlement marker (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CDMEntitlement
    {
    }
}
