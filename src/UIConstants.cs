using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Names the plug-in uses in its messages and settings, and the state of the UI session that
    /// its handlers share.
    /// </summary>
    public static class UIConstants
    {
        /// <summary>
        /// Key of the user's action in a UI message.
        /// </summary>
        public const string Action = "Action";

        /// <summary>
        /// Action of a user who skips the hardware alert.
        /// </summary>
        public const string Skip = "Skip";

        /// <summary>
        /// Action of a user who postpones the hardware alert.
        /// </summary>
        public const string NotNow = "NotNow";

        /// <summary>
        /// Command that sends the UI to another page.
        /// </summary>
        public const string Redirect = "Redirect";

        /// <summary>
        /// Key of a UI message asking for the warranty to be refreshed first.
        /// </summary>
        public const string WarrantyCall = "WarrantyCall";

        /// <summary>
        /// Name of the registry value holding the installed version.
        /// </summary>
        public const string Version = "Version";

        /// <summary>
        /// Separator of the parts of an alert id.
        /// </summary>
        public const char Underscore = '_';

        /// <summary>
        /// Whether the user ran a scan, fix, install or migration since the UI opened.
        /// </summary>
        public static bool AnyUserActivityDone { get; set; }

        /// <summary>
        /// Whether the user gave the migration feedback since the UI opened.
        /// </summary>
        public static bool MigrationFeedbackDone { get; set; }

        /// <summary>
        /// Whether the UI auto-update check ran since the UI opened.
        /// </summary>
        public static bool IsAutoUpdateCheckDone { get; set; }

        /// <summary>
        /// Where the last scan was started from.
        /// </summary>
        public static EScanSource SourceOfScan { get; set; } = EScanSource.DordeTorUI;

        /// <summary>
        /// The hardware scan in progress, or null when there is none.
        /// </summary>
        public static DiagnosticScanInformation DiagnosticScanInformation { get; set; }

        /// <summary>
        /// The countries known to the system: ISO 3166 two-letter code -> English name, in name
        /// order.
        /// </summary>
        public static Dictionary<string, string> CountryListLookup => CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(culture => new RegionInfo(culture.Name))
            .Where(region => region.TwoLetterISORegionName.All(char.IsLetter))
            .GroupBy(region => region.TwoLetterISORegionName)
            .Select(regions => regions.First())
            .OrderBy(region => region.EnglishName)
            .ToDictionary(region => region.TwoLetterISORegionName, region => region.EnglishName);
    }
}
