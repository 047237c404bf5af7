// Stand-in for the framework's custom driver catalog settings (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CustomCatalogDetails
    {
        public bool DCRMEnabled { get; set; }
    }
}
