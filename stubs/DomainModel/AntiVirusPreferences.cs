// Stand-in for the framework's antivirus safe-list preference (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AntiVirusPreferences
    {
        public string AvGroup { get; set; }
        public bool IsSafe { get; set; }
    }
}
