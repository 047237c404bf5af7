// Stand-in for the framework's internal command (DomainModel), routed to the handler named MessageId + "Api".
namespace Torritix.DordeTor.Client.DomainModel
{
    public class BaseCommand
    {
        public string MessageId { get; set; }

        public string Command { get; set; }
    }
}
