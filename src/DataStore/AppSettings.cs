/*
 * Defines the AppSettings key/value row and its Fluent NHibernate mapping, where Key is the
 * primary key and Value, ModifiedTime and ModifiedTimeUnixFormat are plain columns.
 */
using FluentNHibernate.Mapping;

namespace Torritix.DordeTor.Client.Plugin.UICore.DataStore
{
    [Serializable()]
    public class AppSettings
    {
        /// <summary>
        /// Key
        /// </summary>
        public virtual string Key { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        public virtual string Value { get; set; }

        /// <summary>
        /// Modified Time 
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Modified Time unix format
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    public class AppSettingsMap : ClassMap<AppSettings>
    {
        public AppSettingsMap()
        {
            // The Assigned generator means the store never creates a key, so the caller must set
            // Key before a row is saved.
            Id(x => x.Key).GeneratedBy.Assigned();
            Map(x => x.Value);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
