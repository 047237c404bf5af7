using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.UICore.Utilities
{
    /// <summary>
    /// Values shared across the plug-in for the running session.
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// How the UI app is launched.
        /// </summary>
        public enum LaunchMode
        {
            Silent
        }

        /// <summary>
        /// The logged-in user.
        /// </summary>
        public class LoggedInUser
        {
            public bool IsAdminUser { get; set; }
        }

        /// <summary>
        /// The drivers that the IoT filter asked for and that the last scan found (valid) or did
        /// not find (invalid).
        /// </summary>
        public static class FilteredDriverList
        {
            public static List<string> ValidDriverList { get; set; }

            public static List<string> InValidDriverList { get; set; }
        }

        /// <summary>
        /// Markup tags, dropped from case titles before the UI shows them.
        /// </summary>
        public const string RegexPattern = "<[^>]*>";

        /// <summary>
        /// The id of the plug-in's session with the UI.
        /// </summary>
        public static string SessionId { get; set; }

        /// <summary>
        /// The logged-in user; not an admin until checked.
        /// </summary>
        public static LoggedInUser LoggedInUserInfo { get; } = new LoggedInUser();

        /// <summary>
        /// Each language with the region of its default culture, e.g. ("en", "US"), ("fr", "FR").
        /// </summary>
        public static List<(string Language, string Culture)> DefaultCultureLookup => CultureInfo.GetCultures(CultureTypes.NeutralCultures)
            .Where(culture => culture.Name.Length > 0)
            .Select(culture => CultureInfo.CreateSpecificCulture(culture.Name).Name.Split('-'))
            .Where(parts => parts.Length > 1)
            .Select(parts => (Language: parts[0], Culture: parts[^1]))
            .Distinct()
            .ToList();
    }
}
