// Stand-in for the framework's device/script selected for a hardware test (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SelectedDeviceInfo
    {
        public string DeviceId { get; set; }
        public string ScriptFileName { get; set; }
    }
}
