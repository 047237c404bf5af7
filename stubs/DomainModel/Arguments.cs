// Stand-in for the framework's key/value argument (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class Arguments
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
