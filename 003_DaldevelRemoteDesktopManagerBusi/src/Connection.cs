using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum ConnectionType
    {
        RemoteDesktop,
        Group,
        Host
    }

    public enum SyncConnectionType
    {
        KeePassXml
    }

    public enum SyncFieldName
    {
        Name,
        Host,
        Username,
        Password,
        Url,
        Description
    }

    public enum SyncMatchingField
    {
        None
    }

    public enum WaitProgressMode
    {
        Percentage
    }

    public record SyncField(SyncConnectionType ConnectionType, SyncFieldName Name, SyncMatchingField MatchingField, bool IsDefault, bool IsReadOnly, bool IsHidden);

    /// <summary>
    /// The settings of a sync entry: where the entries come from and where they go.
    /// </summary>
    public class SyncSettings
    {
        /// <summary>
        /// The fields the user selected; null when none is saved, and the synchronizer's defaults apply.
        /// </summary>
        public SyncFieldName[] Fields { get; set; }
        public bool IsSilent { get; set; }
        public string DestinationGroup { get; set; }
        public string SessionNamePrefix { get; set; }
        public string SessionNameSuffix { get; set; }
        public string TemplateID { get; set; }
        public string FileName { get; set; }
        public ConnectionType KeePassEntryType { get; set; }
    }

    public class Connection
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        [JsonIgnore]
        public string IDString => ID.ToString();

        public ConnectionType ConnectionType { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Host { get; set; }
        public string HostUserName { get; set; }
        public string HostPassword { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The ID of the sync entry that created this one.
        /// </summary>
        public string CreationSource { get; set; }
        public string SyncedDestination { get; set; }

        /// <summary>
        /// The entry's ID in the outside inventory, used for ID matching.
        /// </summary>
        public string SyncID { get; set; }
        public SyncSettings Sync { get; set; }

        /// <summary>
        /// A deep copy; it keeps this entry's ID only when linked with the vault, and the password
        /// only with the sensitive data.
        /// </summary>
        public Connection Clone(bool linkedWithVault, bool cloneSensitiveData)
        {
            var clone = JsonSerializer.Deserialize<Connection>(JsonSerializer.Serialize(this));
            if (!linkedWithVault)
            {
                clone.ID = Guid.NewGuid();
            }
            if (!cloneSensitiveData)
            {
                clone.HostPassword = null;
            }
            return clone;
        }
    }
}
