using FluentNHibernate.Mapping;

namespace Torritix.DordeTor.Client.Plugin.UICore.DataStore
{
    /// <summary>
    /// Data model for OsRecoverySettings
    /// </summary>
    [Serializable()]
    public class OsRecoverySettings
    {
        /// <summary>
        /// Id Column (PK)
        /// </summary>
        public virtual long ID { get; protected set; }

        /// <summary>
        /// Indicates whether Instant Restore is enabled
        /// </summary>
        public virtual bool IsInstantRestoreEnabled { get; set; }

        /// <summary>
        /// Minimum Space required for OSrecovery
        /// </summary>
        public virtual int MinimumSpace { get; set; }

        /// <summary>
        /// MaximumSpace for OsRecovery
        /// </summary>
        public virtual int MaximumSpace { get; set; }

        /// <summary>
        /// RecommendedSpace
        /// </summary>
        public virtual int RecommendedSpace { get; set; }

        /// <summary>
        /// Snapshots Used Space
        /// </summary>
        public virtual int SnapshotsUsedSpace { get; set; }

        /// <summary>
        /// User Opted space
        /// </summary>
        public virtual int UserOptedSpace { get; set; }

        /// <summary>
        /// BackUp Exists
        /// </summary>
        public virtual bool BackUpExists { get; set; }

        /// <summary>
        /// Mofified Time
        /// </summary>
        public virtual long ModifiedTime { get; set; }
    }

    /// <summary>
    /// Maps one OS recovery settings row; ID uses the mapping's default generator, since its setter
    /// is protected.
    /// </summary>
    public class OsRecoverySettingsMap : ClassMap<OsRecoverySettings>
    {
        public OsRecoverySettingsMap()
        {
            // No generator is named here, so the id strategy is the library default for a long id.
            Id(x => x.ID);
            Map(x => x.IsInstantRestoreEnabled);
            Map(x => x.MinimumSpace);
            Map(x => x.MaximumSpace);
            Map(x => x.RecommendedSpace);
            Map(x => x.SnapshotsUsedSpace);
            Map(x => x.UserOptedSpace);
            Map(x => x.BackUpExists);
            Map(x => x.ModifiedTime);
        }
    }
}
