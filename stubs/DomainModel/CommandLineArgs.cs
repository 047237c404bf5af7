// Stand-in for the framework's UI launch arguments (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CommandLineArgs
    {
        public string Action { get; set; }
        public string Mode { get; set; }
        public string Language { get; set; }
        public bool Notification { get; set; }
        public string SessionId { get; set; }
    }
}
