/*
 * Body of the token POST: a name/value pair that System.Text.Json writes under the keys paramName
 * and paramValue.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Torritix.DordeTor.Client.Plugin.UICore.Security
{
    [DataContract]
    public class SecurityTokenRequest
    {
        [JsonPropertyName("paramName")]
        public string ParamName { get; set; }

        [JsonPropertyName("paramValue")]
        public string ParamValue { get; set; }
    }
}
