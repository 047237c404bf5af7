// Stand-in for the framework's antivirus availability codes (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum AntivirusCode
    {
        /// <summary>The AV scan is hidden (same value GetAntiVirusAvailability gives for "none").</summary>
        Unavailable = (int)EWarrantyVisibility.AvScanNone
    }
}
