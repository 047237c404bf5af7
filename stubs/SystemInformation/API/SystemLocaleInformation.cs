// Stand-in for the framework's system locale reader (SystemInformation.API).
using System.Globalization;

namespace Torritix.DordeTor.Client.SystemInformation.API
{
    public static class SystemLocaleInformation
    {
        /// <summary>The operating system's UI language, in the form "en-US".</summary>
        public static string GetLanguage()
        {
            return CultureInfo.InstalledUICulture.Name;
        }
    }
}
