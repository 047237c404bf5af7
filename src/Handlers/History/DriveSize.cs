/*
 * Holds a decimal size with its unit suffix; a size of zero in "Bytes" is stored with an empty
 * suffix instead.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.History
{
    public class DriveSize
    {
         public DriveSize(decimal size, string suffix)
        {
            Size = size;
            Suffix = suffix;

            if (size == 0m && suffix == "Bytes")
            {
                Suffix = "";
            }
        }

        public decimal Size
        {
            get; set;
        }
        public string Suffix
        {
            get; set;
        }
    }
}
