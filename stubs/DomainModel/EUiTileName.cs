// Stand-in for the framework's EUiTileName enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EUiTileName
    {
        /// <summary>First member: no tile (default value).</summary>
        Undefined,
        DriverPack,
        PCIDevice,
        ServiceHistory,
        SoftwareScan,
        TipsForYou,
    }
}
