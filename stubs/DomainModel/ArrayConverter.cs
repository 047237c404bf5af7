// Stand-in for the framework's helper that reads a serialized string array (DomainModel).
using System.Text.Json;

namespace Torritix.DordeTor.Client.DomainModel
{
    public static class ArrayConverter
    {
        /// <summary>Parses a JSON array of strings, e.g. ["a","b"]; blank text gives an empty array.</summary>
        public static string[] Read(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Array.Empty<string>();
            }
            return JsonSerializer.Deserialize<string[]>(value) ?? Array.Empty<string>();
        }
    }
}
