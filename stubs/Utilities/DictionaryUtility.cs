// Stand-in for the framework's dictionary helpers (Utilities): typed reads of message values.
namespace Torritix.DordeTor.Client.Utilities
{
    public static class DictionaryUtility
    {
        /// <summary>The value's text, or null when the key is missing or its value is null.</summary>
        public static string GetDictionaryKeyValue(IDictionary<string, object> dictionary, string key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out object value) ? value?.ToString() : null;
        }

        /// <summary>The value read as a bool; false when missing or not a bool.</summary>
        public static bool GetDictionaryKeyBooleanValue(IDictionary<string, object> dictionary, string key)
        {
            return bool.TryParse(GetDictionaryKeyValue(dictionary, key), out bool result) && result;
        }
    }
}
