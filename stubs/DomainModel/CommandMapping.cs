// Stand-in for the framework's command mapping (DomainModel): a MessageID and Command pair.
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CommandMapping
    {
        public string MessageID { get; set; }

        public string Command { get; set; }
    }
}
