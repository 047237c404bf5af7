// Stand-in for the host agents' way of answering a job: through the event the caller subscribed to, off the caller's thread.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    internal static class AgentResponder
    {
        /// <summary>
        /// Raises, on a worker thread, a progress response (when progressData is given) and then the final
        /// response, both carrying the request's RequestDetails back. The handlers are read when each is raised.
        /// </summary>
        public static Task Respond(object agent, Func<EventHandler<MessageResponse>> handlers, RequestDetails requestDetails,
            IResponseData progressData, IResponseData finalData, ErrorDetails errorDetails = null)
        {
            var details = new List<RequestDetails> { requestDetails };
            return Task.Run(() =>
            {
                if (progressData != null)
                {
                    handlers()?.Invoke(agent, new MessageResponse { RequestDetails = details, Progress = 50, ResponseData = progressData });
                }
                handlers()?.Invoke(agent, new MessageResponse { RequestDetails = details, Progress = 100, ResponseData = finalData, ErrorDetails = errorDetails });
            });
        }
    }
}
