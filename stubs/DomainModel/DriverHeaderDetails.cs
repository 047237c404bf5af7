// Stand-in for the framework's driver page header/buttons model sent to the UI (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriverHeaderDetails
    {
        public string DriverHeader1 { get; set; }
        public string DriverSubHeader1 { get; set; }
        public string DriverHeader2 { get; set; }
        public string DriverHeader3 { get; set; }
        public string DriverHeader4 { get; set; }
        public string DriverPrimaryButtonLabel { get; set; }
        public bool DriverPrimaryButtonState { get; set; }
        public string DriverSecondaryButtonLabel { get; set; }
        public bool DriverSecondaryButtonState { get; set; }
        public bool DriverInstall { get; set; }
    }
}
