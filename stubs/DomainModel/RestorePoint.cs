// Stand-in for the framework's system restore point record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class RestorePoint
    {
        public int SequenceNumber { get; set; }
        public DateTime ModifiedTime { get; set; }
        /// <summary>True once the restore point has been used to restore.</summary>
        public bool IsUsed { get; set; }
    }
}
