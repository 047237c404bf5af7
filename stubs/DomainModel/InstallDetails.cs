// Stand-in for the framework's client installation details (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class InstallDetails
    {
        public string Version { get; set; }
        public string Build { get; set; }
        public EProjectType ProjectType { get; set; }
        public string InstallDir { get; set; }
        public string InstallBinDir { get; set; }
        public string ProgramDataDir { get; set; }
        public string ProgramDataSREDir { get; set; }
    }
}
