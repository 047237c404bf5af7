// Stand-in for the framework's ECentralDataStoreEvents enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ECentralDataStoreEvents
    {
        WarrantyEntitlementsChanged,
    }
}
