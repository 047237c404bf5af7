// Stand-in for the driver processor's model of one driver the UI selected for install (DriverProcessor.Model).
namespace Torritix.DordeTor.Client.DriverProcessor.Model
{
    public class DriverFile
    {
        public string DriverID { get; set; }
    }
}
