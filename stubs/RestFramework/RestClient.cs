// Stand-in for the framework's REST client (RestFramework): real HTTP through HttpClient.
using System.Text;
using System.Text.Json;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.RestFramework
{
    public class RestClient : IRestClient
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public RestClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public TResponse PerformAction<TRequest, TResponse>(EHttpRestVerb verb, string url, Dictionary<string, string> headers, TRequest body, Dictionary<string, string> configuration, out string error)
        {
            error = null;
            using var request = new HttpRequestMessage(new HttpMethod(verb.ToString()), url);
            foreach (var header in (headers ?? new Dictionary<string, string>()).Concat(configuration ?? new Dictionary<string, string>()))
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            }
            try
            {
                using HttpResponseMessage response = _httpClientFactory.CreateClient().Send(request);
                using var reader = new StreamReader(response.Content.ReadAsStream());
                string text = reader.ReadToEnd();
                if (!response.IsSuccessStatusCode)
                {
                    error = $"{(int)response.StatusCode} {response.ReasonPhrase}: {text}";
                    return default;
                }
                if (typeof(TResponse) == typeof(string))
                {
                    return (TResponse)(object)text;
                }
                return string.IsNullOrEmpty(text) ? default : JsonSerializer.Deserialize<TResponse>(text);
            }
            catch (HttpRequestException ex)
            {
                error = ex.Message;
                return default;
            }
        }
    }
}
