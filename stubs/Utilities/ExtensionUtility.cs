// Stand-in for the framework's conversion helpers (Utilities): text to bool, size unit conversion.
using System.Numerics;

namespace Torritix.DordeTor.Client.Utilities
{
    public static class ExtensionUtility
    {
        /// <summary>Size units, each 1024 times the one before.</summary>
        public enum SizeUnits
        {
            Byte,
            KB,
            MB,
            GB,
        }

        /// <summary>The bool the text holds, or the default when it holds none.</summary>
        public static bool GetBoolValueFromString(this string value, bool defaultValue = false)
        {
            return bool.TryParse(value?.Trim(), out bool result) ? result : defaultValue;
        }

        /// <summary>Converts a size given in one unit into another unit, rounded to two decimals.</summary>
        public static double BytesToSize<T>(this T value, SizeUnits fromUnit, SizeUnits toUnit) where T : INumber<T>
        {
            return Math.Round(double.CreateChecked(value) / Math.Pow(1024, toUnit - fromUnit), 2);
        }
    }
}
