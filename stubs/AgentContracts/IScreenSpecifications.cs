// Stand-in for the host's screen specification constants for the UI (AgentContracts).
namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IScreenSpecifications
    {
        /// <summary>Progress percentage that tells the UI a hardware diagnostics operation has finished.</summary>
        public const int HWDIAGS_OPERATION_SUCESS_PERCENTAGE = 100;
    }
}
