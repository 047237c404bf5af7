// Stand-in for the framework's antivirus fix detail record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AntiVirusDetails
    {
        public string Group { get; set; }
    }
}
