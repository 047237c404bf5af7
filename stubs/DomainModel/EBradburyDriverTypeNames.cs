// Stand-in for the framework's EBradburyDriverTypeNames enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EBradburyDriverTypeNames
    {
        Application,
        BIOS,
        Driver,
        Firmware,
    }
}
