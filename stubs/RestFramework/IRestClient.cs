// Stand-in for the framework's REST client contract (RestFramework).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.RestFramework
{
    public interface IRestClient
    {
        /// <summary>
        /// Sends the body as JSON with the verb to the URL, with the headers and the configuration values as headers too.
        /// Gives the answer (its text for string, else read from JSON); on failure the default and the error text.
        /// </summary>
        TResponse PerformAction<TRequest, TResponse>(EHttpRestVerb verb, string url, Dictionary<string, string> headers, TRequest body, Dictionary<string, string> configuration, out string error);
    }
}
