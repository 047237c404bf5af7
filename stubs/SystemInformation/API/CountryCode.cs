// Stand-in for the framework's system country reader (SystemInformation.API).
using System.Globalization;

namespace Torritix.DordeTor.Client.SystemInformation.API
{
    public static class CountryCode
    {
        /// <summary>The system's two-letter country code, in the form "GB".</summary>
        public static string GetCountryCode()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }
    }
}
