// Stand-in for the framework's plug-in description (Framework.Common): what a plug-in tells the host about itself.
namespace Torritix.Client.Framework.Common
{
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }

        public Guid PluginGuid { get; set; }

        public string PluginVersion { get; set; }

        public string PluginDescription { get; set; }

        public string PluginApiVersion { get; set; }

        public bool PluginEnabled { get; set; }
    }
}
