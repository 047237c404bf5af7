// Stand-in for the framework's message envelope (DomainModel): what the UI and the plug-in exchange.
namespace Torritix.DordeTor.Client.DomainModel
{
    public class BaseModel
    {
        public MetaData MetaData { get; set; }

        public MessageHeader MessageHeader { get; set; }
    }
}
