using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Daldevel.RemoteDesktopManager.Business.Aws;
using Daldevel.RemoteDesktopManager.Business.Jamf;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum ConnectionType
    {
        RemoteDesktop,
        Group,
        Host,
        SSHShell,
        PuTTY,
        LiteManagement
    }

    public enum SyncConnectionType
    {
        KeePassXml,
        EC2,
        JAMF,
        Lansweeper
    }

    public enum SyncFieldName
    {
        Name,
        Host,
        Username,
        Password,
        Url,
        Description,
        Tags,
        Inventory_URL,
        AssetIp,
        AssetDomain,
        AssetMac,
        AssetManufacturer,
        AssetModelInformation,
        AssetSerialNumber,
        AssetPONumber,
        AssetPurchaseDate,
        AssetWarrantyEndExpiration
    }

    public enum SyncMatchingField
    {
        None
    }

    public enum WaitProgressMode
    {
        Percentage,
        Marquee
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

        /// <summary>
        /// The AWS region's display name; the access key pair is kept in UserName and Password.
        /// </summary>
        public string Region { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool CreateVirtualGroups { get; set; }
        public AwsFieldImportSettings ImportName { get; set; }
        public string CustomImportName { get; set; }
        public AwsFieldImportSettings ImportHost { get; set; }
        public string CustomImportHost { get; set; }
        public AwsFieldImportSettings ImportUsername { get; set; }
        public string CustomImportUsername { get; set; }
        public AwsFieldImportSettings ImportTags { get; set; }
        public string CustomImportTags { get; set; }
        public string JamfUrl { get; set; }
        public JamfFilteringTypes JamfSelectedFilteringOption { get; set; }
        public string[] JamfComputerGroups { get; set; }
        public string[] JamfAdvancedComputerSearchIds { get; set; }
        public JamfGroupMatchOption JamfSelectedGroupMatchOption { get; set; }
        public string JamfRsqlFilter { get; set; }
        public string LansweeperSiteID { get; set; }
        public string LansweeperIdentityCode { get; set; }

        /// <summary>
        /// The identity code is the current user's, from the application, instead of LansweeperIdentityCode.
        /// </summary>
        public bool LansweeperUseMyAcountSettings { get; set; }

        /// <summary>
        /// The asset query's path=value pairs.
        /// </summary>
        public string LansweeperAssetQueryParameters { get; set; }
    }

    public class ConnectionMetaInformation
    {
        /// <summary>
        /// Space separated, each keyword in quotes.
        /// </summary>
        public string Keywords { get; set; }
        public InventoryManagementType InventoryManagementType { get; set; }
        public string InventoryManagementUrl { get; set; }
        public string IP { get; set; }
        public string Domain { get; set; }
        public string MAC { get; set; }
        public string Manufacturer { get; set; }
        public string ModelInformation { get; set; }
        public string SerialNumber { get; set; }
        public string PONumber { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime? Warranty { get; set; }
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
        public int HostPort { get; set; }
        public string PuttyLoginName { get; set; }
        public bool OpenEmbedded { get; set; }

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
        public ConnectionMetaInformation MetaInformation { get; set; } = new();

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
