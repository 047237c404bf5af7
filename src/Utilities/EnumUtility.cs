using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.Utilities
{
    /// <summary>
    /// Reads enum values from their names.
    /// </summary>
    public static class EnumUtility<T> where T : struct, Enum
    {
        /// <summary>
        /// The member named by the value (ignoring case), or the enum's default value when none is.
        /// </summary>
        public static T Parse(string value)
        {
            return TryParse(value, default);
        }

        /// <summary>
        /// The member named by the value (ignoring case), or the given default when none is.
        /// </summary>
        public static T TryParse(string value, T defaultValue)
        {
            return Enum.TryParse(value, true, out T result) && Enum.IsDefined(result) ? result : defaultValue;
        }
    }
}
