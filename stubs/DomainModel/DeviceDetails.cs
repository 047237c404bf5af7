// Stand-in for the framework's device details model (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DeviceDetails
    {
        public string ServiceTag { get; set; }
        public string ExpressServiceCode { get; set; }
        public string SystemId { get; set; }
        public string Model { get; set; }
        public string Company { get; set; }
        public string Country { get; set; }
        /// <summary>Two-letter country code, e.g. "GB".</summary>
        public string CountryCode { get; set; }
        /// <summary>Locale, e.g. "en-US".</summary>
        public string OSLocale { get; set; }
        public string OperatingSystem { get; set; }
        public string EditionID { get; set; }
        public string OSArchitecture { get; set; }
        public string ServicePack { get; set; }
        public string Platform { get; set; }
        public string SystemType { get; set; }
        public string SystemRam { get; set; }
        public string Processor { get; set; }
        /// <summary>Deployment time, Unix timestamp (seconds); 0 when unknown.</summary>
        public long SystemAge { get; set; }
        /// <summary>End-of-life date, Unix timestamp (seconds); null when unknown.</summary>
        public long? SystemEndOfLife { get; set; }
    }
}
