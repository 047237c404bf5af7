// Stand-in for the framework's EReplacebleUnitType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EReplacebleUnitType
    {
        Cru,
        Fru,
    }
}
