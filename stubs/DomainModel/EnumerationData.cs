// Stand-in for the framework's cached hardware enumeration result (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class EnumerationData
    {
        public SystemInformation systemInformation { get; set; }
        public object DiagCategories { get; set; }
        public string Locale { get; set; }
    }
}
