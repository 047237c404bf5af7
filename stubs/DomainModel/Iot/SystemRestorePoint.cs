// Stand-in for the framework's IoT telemetry restore point entry (DomainModel.Iot).
namespace Torritix.DordeTor.Client.DomainModel.Iot
{
    public class SystemRestorePoint
    {
        /// <summary>Restore point sequence number.</summary>
        public int seqNo { get; set; }

        /// <summary>Creation time as a Unix timestamp.</summary>
        public long crtTime { get; set; }
    }
}
