// Stand-in for the host's contract of the data an agent's response carries (AgentContracts): MessageResponse.ResponseData.
namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IResponseData
    {
    }
}
