// Stand-in for the framework's JSON option sets (Utilities).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torritix.DordeTor.Client.Utilities
{
    public static class JsonSerializerOptionsUtility
    {
        /// <summary>
        /// Options that also accept numbers written as text, enums written by name and property names in any case,
        /// as the UI sends settings.
        /// </summary>
        public static JsonSerializerOptions JsonSerializeOverLoadedConverterOptions()
        {
            return new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
                Converters = { new JsonStringEnumConverter() },
            };
        }
    }
}
