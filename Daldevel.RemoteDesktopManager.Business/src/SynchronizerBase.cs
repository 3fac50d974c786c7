/*
 * Holds the shared sync flow for importing an outside inventory into a list of entries. A subclass
 * supplies its selectable fields, a debug header and CreateConnections. Synchronize calls
 * ValidatePreSyncParameters, resolves the selected fields, then matches each created entry against
 * the existing entries carrying the same CreationSource: first by SyncID when SupportIDMatching is
 * on, then by AlreadyExistsInternal. New entries are appended to the caller's list, and matched
 * ones go through UpdateFields. The Set helpers write a field only when it is selected, and
 * SetBasicSettings stamps the CreationSource that later runs match on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Synchronizers
{
    /// <summary>
    /// Turns an outside inventory into entries: a synchronizer creates the entries, and Synchronize
    /// adds the new ones and updates those that already exist.
    /// </summary>
    public abstract class SynchronizerBase
    {
        protected SynchronizerBase(ISynchronizerExecutionContext context, SyncConnectionType syncConnectionType)
        {
            Context = context;
            SyncConnectionType = syncConnectionType;
        }

        /// <summary>
        /// Used by LogDebug, CreatePhysicalGroupConnections and CreateTemplate, which all
        /// dereference it.
        /// </summary>
        public ISynchronizerExecutionContext Context { get; }

        public SyncConnectionType SyncConnectionType { get; }

        /// <summary>
        /// Existing entries are matched by their outside ID before AlreadyExistsInternal is asked.
        /// </summary>
        public bool SupportIDMatching { get; protected set; }

        /// <summary>
        /// The full list of fields a subclass can sync; GetFieldsToSynchronize filters it by the
        /// saved selection, and its IsDefault flags decide the selection when none is saved.
        /// </summary>
        public abstract SyncField[] FieldsToSynchronize { get; }

        /// <summary>
        /// Appears in brackets at the start of every LogDebug line.
        /// </summary>
        protected abstract string DebugHeader { get; }

        /// <summary>
        /// Returns the entries built from the outside inventory for one sync entry; Synchronize
        /// matches each of them in array order.
        /// </summary>
        public abstract (Connection[] Connections, bool MatchingProperties) CreateConnections(Connection syncConnection);

        /// <summary>
        /// The default accepts every sync entry; an override returning false makes Synchronize log
        /// and return null without touching the list.
        /// </summary>
        public virtual bool ValidatePreSyncParameters(Connection connection) => true;

        /// <summary>
        /// The default match needs the same connection type plus the same name and group compared
        /// case-insensitively, so "Web01" in "Prod" matches "web01" in "prod". Synchronize passes
        /// the newly created entry as connectionToCheck and an existing one as
        /// checkAgainstConnection.
        /// </summary>
        public virtual bool AlreadyExistsInternal(Connection connectionToCheck, Connection checkAgainstConnection)
        {
            return connectionToCheck.ConnectionType == checkAgainstConnection.ConnectionType
                && string.Equals(connectionToCheck.Name, checkAgainstConnection.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(connectionToCheck.Group, checkAgainstConnection.Group, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The default reports no change, so matched entries are left as they are and not returned;
        /// an override returns true to have matchingConnection counted as changed.
        /// </summary>
        public virtual bool UpdateFields(Connection syncConnection, Connection matchingConnection, Connection createdConnection, SyncField[] fieldsToSynchronize) => false;

        /// <summary>
        /// Runs the sync of one sync entry: the created entries of the same source that already exist
        /// are updated, the others are added to existingConnections. Returns what was added or changed,
        /// or null when the sync entry is refused.
        /// </summary>
        public Connection[] Synchronize(Connection syncConnection, List<Connection> existingConnections)
        {
            if (!ValidatePreSyncParameters(syncConnection))
            {
                LogDebug(nameof(Synchronize), "Sync parameters are not valid");
                return null;
            }

            // Resolved once per run and passed to every UpdateFields call.
            var fieldsToSynchronize = GetFieldsToSynchronize(syncConnection.Sync.Fields);
            // Only entries stamped with this sync entry's IDString by SetBasicSettings or
            // CreatePhysicalGroupConnections are candidates, so entries from other sources or
            // added by hand are never updated here. The list is taken once, so entries added
            // during this loop are not candidates for later created entries.
            var fromSameSource = existingConnections.Where(c => c.CreationSource == syncConnection.IDString).ToList();
            var changed = new List<Connection>();

            foreach (var created in CreateConnections(syncConnection).Connections)
            {
                // The ID lookup yields nothing when SupportIDMatching is off or the created entry
                // has no SyncID. In that case, and also when no ID matches, the name rule of
                // AlreadyExistsInternal decides. The first match in list order wins.
                var matching = fromSameSource.FirstOrDefault(c => SupportIDMatching && !string.IsNullOrEmpty(created.SyncID) && c.SyncID == created.SyncID)
                    ?? fromSameSource.FirstOrDefault(c => AlreadyExistsInternal(created, c));

                if (matching == null)
                {
                    // Appends to the caller's list itself, so the caller sees the new entry even
                    // without using the return value.
                    existingConnections.Add(created);
                    changed.Add(created);
                }
                else if (UpdateFields(syncConnection, matching, created, fieldsToSynchronize))
                {
                    // The existing object is returned, not the created one, so its ID stays that
                    // of the stored entry.
                    changed.Add(matching);
                }
            }

            // Empty when nothing was added or changed, as opposed to null for a refused sync
            // entry.
            return changed.ToArray();
        }

        protected void LogDebug(string method, string message)
        {
            // With DebugHeader "X", a refused entry logs "[X] Synchronize: Sync parameters are not
            // valid".
            Context.LogDebug($"[{DebugHeader}] {method}: {message}");
        }

        /// <summary>
        /// The saved selection, or the default fields when none is saved.
        /// </summary>
        public SyncField[] GetFieldsToSynchronize(SyncFieldName[] savedFields)
        {
            // With savedFields null, the IsDefault fields are chosen, while an empty array selects
            // nothing. The result keeps the order of FieldsToSynchronize.
            return FieldsToSynchronize.Where(f => savedFields == null ? f.IsDefault : savedFields.Contains(f.Name)).ToArray();
        }

        /// <summary>
        /// The field is selected and the entry's current value differs.
        /// </summary>
        public bool NeedsUpdate(Connection connection, SyncFieldName fieldName, SyncField[] fieldsToSynchronize, object value)
        {
            // IsSelected is checked first, so a field unknown to GetFieldValue throws only when
            // selected. object.Equals treats null and an empty string as different, so a null
            // Description against "" needs an update; boxed DateTime values compare by value.
            return IsSelected(fieldsToSynchronize, fieldName) && !Equals(GetFieldValue(connection, fieldName), value);
        }

        /// <summary>
        /// Maps each field name to the property its Set helper writes. Username reads HostUserName
        /// only, not PuttyLoginName. Tags reads Keywords, which SetTags stores quoted, so "web"
        /// differs from a stored "\"web\"".
        /// </summary>
        static object GetFieldValue(Connection connection, SyncFieldName fieldName) => fieldName switch
        {
            SyncFieldName.Name => connection.Name,
            SyncFieldName.Host => connection.Host,
            SyncFieldName.Username => connection.HostUserName,
            SyncFieldName.Password => connection.HostPassword,
            SyncFieldName.Url => connection.Url,
            SyncFieldName.Description => connection.Description,
            SyncFieldName.Tags => connection.MetaInformation.Keywords,
            SyncFieldName.Inventory_URL => connection.MetaInformation.InventoryManagementUrl,
            SyncFieldName.AssetIp => connection.MetaInformation.IP,
            SyncFieldName.AssetDomain => connection.MetaInformation.Domain,
            SyncFieldName.AssetMac => connection.MetaInformation.MAC,
            SyncFieldName.AssetManufacturer => connection.MetaInformation.Manufacturer,
            SyncFieldName.AssetModelInformation => connection.MetaInformation.ModelInformation,
            SyncFieldName.AssetSerialNumber => connection.MetaInformation.SerialNumber,
            SyncFieldName.AssetPONumber => connection.MetaInformation.PONumber,
            SyncFieldName.AssetPurchaseDate => connection.MetaInformation.PurchaseDate,
            SyncFieldName.AssetWarrantyEndExpiration => connection.MetaInformation.Warranty,
            _ => throw new ArgumentOutOfRangeException(nameof(fieldName))
        };

        static bool IsSelected(SyncField[] fieldsToSynchronize, SyncFieldName fieldName) => fieldsToSynchronize.Any(f => f.Name == fieldName);

        /// <summary>
        /// Every Set helper goes through here, so an unselected field is left untouched rather than
        /// cleared.
        /// </summary>
        static void Set(SyncField[] fieldsToSynchronize, SyncFieldName fieldName, Action set)
        {
            if (IsSelected(fieldsToSynchronize, fieldName))
            {
                set();
            }
        }

        public void SetSessionName(Connection connection, SyncField[] fieldsToSynchronize, string name) => Set(fieldsToSynchronize, SyncFieldName.Name, () => connection.Name = name);

        public void SetUsername(Connection connection, SyncField[] fieldsToSynchronize, string username) => Set(fieldsToSynchronize, SyncFieldName.Username, () => connection.HostUserName = username);

        public void SetPassword(Connection connection, SyncField[] fieldsToSynchronize, string password) => Set(fieldsToSynchronize, SyncFieldName.Password, () => connection.HostPassword = password);

        public void SetUrl(Connection connection, SyncField[] fieldsToSynchronize, string url) => Set(fieldsToSynchronize, SyncFieldName.Url, () => connection.Url = url);

        public void SetDescription(Connection connection, SyncField[] fieldsToSynchronize, string description) => Set(fieldsToSynchronize, SyncFieldName.Description, () => connection.Description = description);

        /// <summary>
        /// The keywords are kept in quotes.
        /// </summary>
        public void SetTags(Connection connection, SyncField[] fieldsToSynchronize, string tags) => Set(fieldsToSynchronize, SyncFieldName.Tags, () => connection.MetaInformation.Keywords = StringUtils.EnsureQuote(tags));

        /// <summary>
        /// Shares the Username selection with SetUsername, so selecting Username lets both
        /// HostUserName and this login name be written.
        /// </summary>
        public void SetPuttyLoginName(Connection connection, SyncField[] fieldsToSynchronize, string loginName) => Set(fieldsToSynchronize, SyncFieldName.Username, () => connection.PuttyLoginName = loginName);

        /// <summary>
        /// Type and URL are written together under the single Inventory_URL selection.
        /// </summary>
        public void SetInventoryManagement(Connection connection, SyncField[] fieldsToSynchronize, InventoryManagementType type, string url) => Set(fieldsToSynchronize, SyncFieldName.Inventory_URL, () =>
        {
            connection.MetaInformation.InventoryManagementType = type;
            connection.MetaInformation.InventoryManagementUrl = url;
        });

        public void SetIP(Connection connection, SyncField[] fieldsToSynchronize, string ip) => Set(fieldsToSynchronize, SyncFieldName.AssetIp, () => connection.MetaInformation.IP = ip);

        public void SetAssetDomain(Connection connection, SyncField[] fieldsToSynchronize, string domain) => Set(fieldsToSynchronize, SyncFieldName.AssetDomain, () => connection.MetaInformation.Domain = domain);

        public void SetMAC(Connection connection, SyncField[] fieldsToSynchronize, string mac) => Set(fieldsToSynchronize, SyncFieldName.AssetMac, () => connection.MetaInformation.MAC = mac);

        public void SetManufacturer(Connection connection, SyncField[] fieldsToSynchronize, string manufacturer) => Set(fieldsToSynchronize, SyncFieldName.AssetManufacturer, () => connection.MetaInformation.Manufacturer = manufacturer);

        public void SetModelInformation(Connection connection, SyncField[] fieldsToSynchronize, string model) => Set(fieldsToSynchronize, SyncFieldName.AssetModelInformation, () => connection.MetaInformation.ModelInformation = model);

        public void SetSerialNumber(Connection connection, SyncField[] fieldsToSynchronize, string serialNumber) => Set(fieldsToSynchronize, SyncFieldName.AssetSerialNumber, () => connection.MetaInformation.SerialNumber = serialNumber);

        public void SetPONumber(Connection connection, SyncField[] fieldsToSynchronize, string poNumber) => Set(fieldsToSynchronize, SyncFieldName.AssetPONumber, () => connection.MetaInformation.PONumber = poNumber);

        public void SetPurchaseDate(Connection connection, SyncField[] fieldsToSynchronize, DateTime? purchaseDate) => Set(fieldsToSynchronize, SyncFieldName.AssetPurchaseDate, () => connection.MetaInformation.PurchaseDate = purchaseDate);

        public void SetWarranty(Connection connection, SyncField[] fieldsToSynchronize, DateTime? warranty) => Set(fieldsToSynchronize, SyncFieldName.AssetWarrantyEndExpiration, () => connection.MetaInformation.Warranty = warranty);

        /// <summary>
        /// An empty host replaces the entry's host only with overrideHostIfEmpty.
        /// </summary>
        public void SetHost(Connection syncConnection, Connection connection, SyncField[] fieldsToSynchronize, string host, bool overrideHostIfEmpty)
        {
            // A null or empty host is skipped unless overrideHostIfEmpty is set, even when Host is
            // selected; with the flag, "" overwrites the stored host.
            if (overrideHostIfEmpty || !string.IsNullOrEmpty(host))
            {
                Set(fieldsToSynchronize, SyncFieldName.Host, () => connection.Host = host);
            }
        }

        /// <summary>
        /// Names the entry with the sync entry's prefix and suffix, places it in the destination group
        /// and records its source and its outside ID.
        /// </summary>
        public void SetBasicSettings(Connection syncConnection, Connection connection, string name, string id, string destinationGroup)
        {
            // Written regardless of the field selection. A null prefix or suffix concatenates as
            // empty: prefix "AWS-", name "web01" and no suffix give "AWS-web01".
            connection.Name = syncConnection.Sync.SessionNamePrefix + name + syncConnection.Sync.SessionNameSuffix;
            connection.Group = destinationGroup;
            connection.SyncedDestination = destinationGroup;
            // This stamp is what Synchronize filters on, so an entry created without it is never
            // matched on later runs.
            connection.CreationSource = syncConnection.IDString;
            connection.SyncID = id;
        }

        /// <summary>
        /// A Group entry for each level of the entries' group paths; a group's own path is its Group.
        /// </summary>
        public Connection[] CreatePhysicalGroupConnections(Connection syncConnection, IEnumerable<Connection> connections)
        {
            // Ignoring case merges "Prod\Web" and "prod\web" into one group, keeping the casing
            // seen first. Sorting puts each parent before its children, since a prefix sorts
            // before any longer path.
            var paths = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var levels in connections.Where(c => !string.IsNullOrEmpty(c.Group)).Select(c => c.Group.Split('\\')))
            {
                for (var i = 1; i <= levels.Length; i++)
                {
                    // Group "Prod\Web\Linux" yields the paths "Prod", "Prod\Web" and
                    // "Prod\Web\Linux".
                    paths.Add(string.Join("\\", levels.Take(i)));
                }
            }

            return paths.Select(path =>
            {
                var group = Context.CreateConnectionInstance(ConnectionType.Group);
                // The last level is the name and the full path is the Group, so "Prod\Web" becomes
                // a group named "Web" whose Group is "Prod\Web".
                group.Name = path.Split('\\').Last();
                group.Group = path;
                group.SyncedDestination = path;
                // Stamped like the other synced entries, so later runs match these groups by type,
                // name and group.
                group.CreationSource = syncConnection.IDString;
                return group;
            }).ToArray();
        }

        /// <summary>
        /// The sync entry's template; with no template, null when nullWhenNoTemplate is set, else a new
        /// entry of the default type.
        /// </summary>
        public Connection CreateTemplate(Connection syncConnection, bool nullWhenNoTemplate, ConnectionType defaultConnectionType)
        {
            // Passes true for checkForPermissions. ConsoleContext's CreateFromTemplate always
            // returns null, so there the fallback always applies.
            return Context.CreateFromTemplate(syncConnection.Sync.TemplateID, true, defaultConnectionType)
                ?? (nullWhenNoTemplate ? null : Context.CreateConnectionInstance(defaultConnectionType));
        }
    }
}
