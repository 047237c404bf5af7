// Stand-in for the driver processor's install request (DriverProcessor.Model).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.DriverProcessor.Model
{
    public class DriverInstallRequestParams
    {
        /// <summary>The selected drivers as the UI sent them (JSON), or a plug-in id.</summary>
        public string DriverInstallData { get; set; }

        public RequestDetails RequestDetails { get; set; }
    }
}
