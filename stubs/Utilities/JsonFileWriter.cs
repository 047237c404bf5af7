// Stand-in for the framework's JSON file writer (Utilities).
using System.Text.Json;

namespace Torritix.DordeTor.Client.Utilities
{
    public static class JsonFileWriter
    {
        /// <summary>Writes the data as JSON to the file, replacing what it held.</summary>
        public static void WriteJsonFileData<T>(string filePath, T data)
        {
            File.WriteAllText(filePath, JsonSerializer.Serialize(data));
        }
    }
}
