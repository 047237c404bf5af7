// Stand-in for the framework's hash database update settings (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class HashDBDetails
    {
        public bool IsUpdateAvailable { get; set; }
        public string DownloadPathURL { get; set; }
    }
}
