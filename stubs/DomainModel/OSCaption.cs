// Stand-in for the framework's operating system WMI properties model (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OSCaption
    {
        public string CountryCode { get; set; }
    }
}
