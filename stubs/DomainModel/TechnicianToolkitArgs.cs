// Stand-in for the framework's technician toolkit (TTK) run arguments (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class TechnicianToolkitArgs
    {
        public string RequestId { get; set; }
        /// <summary>Comma-separated script names.</summary>
        public string Script { get; set; }
    }
}
