/*
 * Turns Lansweeper assets into host connections and keeps existing connections in step with them.
 * CreateConnections resolves an identity code, fetches assets through the API client, clones one
 * template per named asset and passes the field list from GetFieldsToSynchronize to each setter.
 * AlreadyExistsInternal pairs connections by inventory URL. UpdateFields runs the base update,
 * then copies each field from a freshly created connection onto its match whenever NeedsUpdate
 * reports a difference. The Lansweeper-specific execution context is kept so the user's own
 * identity code can be read when the sync uses account settings.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Synchronizers
{
    public class LansweeperSynchronizer : SynchronizerBase
    {
        /// <summary>
        /// Kept with its Lansweeper-specific type because GetIdentityCode needs
        /// GetUserIdentityCode, which the general Context used elsewhere does not offer; the same
        /// object is also handed to the base constructor.
        /// </summary>
        private ILansweeperSynchronizerExecutionContext lansweeperSynchronizerExecutionContext;
        public LansweeperSynchronizer(ILansweeperSynchronizerExecutionContext synchronizerExecutionContext) : base(synchronizerExecutionContext, SyncConnectionType.Lansweeper)
        {
            this.lansweeperSynchronizerExecutionContext = synchronizerExecutionContext;
            // Turned on here because each created connection gets the asset key as its ID through
            // SetBasicSettings in CreateConnections.
            base.SupportIDMatching = true;
        }

        /// <summary>
        /// Thirteen fields, all with SyncMatchingField.None and the same three flags. A new array
        /// is built on every read, so a caller that changes one copy does not affect later reads.
        /// </summary>
        public override SyncField[] FieldsToSynchronize
        {
            get
            {
                return new SyncField[] {
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.Name, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.Host, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.Description, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.Inventory_URL, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetIp, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetDomain, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetMac, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetManufacturer, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetModelInformation, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetSerialNumber, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetPONumber, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetPurchaseDate, SyncMatchingField.None, true, false, false),
                    new SyncField(SyncConnectionType.Lansweeper, SyncFieldName.AssetWarrantyEndExpiration, SyncMatchingField.None, true, false, false)
                };
            }
        }

        protected override string DebugHeader
        {
            get
            {
                return "LansweeperSyncDescriptor";
            }
        }

        /// <summary>
        /// The second tuple element is false on every return path. A null sync connection returns
        /// an empty array at once, before any progress display or API call.
        /// </summary>
        public override (Connection[], bool) CreateConnections(Connection syncConnection)
        {
            if (syncConnection == null)
            {
                return (Array.Empty<Connection>(), false);
            }

            // The marquee progress shown here is hidden again by HideProgress just before the
            // normal return.
            this.Context.ShowWaitProgress(string.Format(Properties.MsgResources.FetchingX, Properties.UIResources.lblAsset.ToLower()), WaitProgressMode.Marquee);

            var identityCode = GetIdentityCode(syncConnection);

            var lansweeperApiClient = new Daldevel.Synchronizers.Synchronizers.Lansweeper.LansweeperApiClient(this.Context.ShowErrorMessage, this.Context.LogSilentErrorWithoutErrorHandling);
            // The optional query parameters are split into an array, or replaced by an empty array
            // when none are set. The empty page token and the silent flag are passed through
            // unchanged.
            var assets = lansweeperApiClient.GetAssets(
                siteId: syncConnection.Sync.LansweeperSiteID,
                identityCode: identityCode,
                pageToken: string.Empty,
                queryParameters: syncConnection.Sync.LansweeperAssetQueryParameters?.SplitParameters() ?? Array.Empty<LansweeperAssetQueryParameters>(),
                isSilent: syncConnection.Sync.IsSilent
                );

            // The template is built once and cloned for each asset. If it comes back null, every
            // asset is skipped and the result is an empty array.
            var templateConnection = this.CreateTemplate(syncConnection, false, ConnectionType.Host);
            var connections = new List<Connection>();
            foreach (var asset in assets)
            {
                // Assets with a blank name are dropped and logged by key, because the name becomes
                // the connection name and the fallback host.
                if (string.IsNullOrWhiteSpace(asset.Name))
                {
                    this.LogDebug("Lansweeper.CreateConnections", $"Skipping asset with key '{asset.Key}' - Name is empty or whitespace");
                    continue;
                }

                if (templateConnection is null) continue;
                // Each asset gets its own clone, so settings written below never leak into the
                // shared template or into other connections.
                var connection = templateConnection.Clone(false, true);

                SetBasicSettings(syncConnection, connection, asset.Name, asset.Key, syncConnection.Sync.DestinationGroup);
                // The same field list is computed again on each pass and then handed to every
                // setter that follows.
                var syncFields = this.GetFieldsToSynchronize(syncConnection.Sync.Fields);
                // When the asset has no host, its name is used instead. For example, Host "" with
                // Name "srv01" gives "srv01". Only null or empty counts here, so a host of " " is
                // kept as it is.
                var host = string.IsNullOrEmpty(asset.Host) ? asset.Name : asset.Host;

                // Passes true for overrideHostIfEmpty, while the update path at SetHost in
                // UpdateFields passes false.
                SetHost(syncConnection, connection, syncFields, host, true);
                SetDescription(connection, syncFields, asset.Description);
                SetInventoryManagement(connection, syncFields, InventoryManagementType.Lansweeper, asset.Url);
                SetIP(connection, syncFields, asset.IP);
                SetAssetDomain(connection, syncFields, asset.Domain);
                SetMAC(connection, syncFields, asset.MAC);
                SetManufacturer(connection, syncFields, asset.Manufacturer);
                SetModelInformation(connection, syncFields, asset.Model);
                SetSerialNumber(connection, syncFields, asset.SerialNumber);
                SetPONumber(connection, syncFields, asset.OrderNumber);
                SetPurchaseDate(connection, syncFields, asset.PurchaseDate);
                SetWarranty(connection, syncFields, asset.WarrantyDate);

                connections.Add(connection);
            }

            this.Context.HideProgress();

            return (connections.ToArray(), false);
        }

        public override bool AlreadyExistsInternal(Connection connectionToCheck, Connection checkAgainstConnection)
        {
            return string.Equals(connectionToCheck.MetaInformation.InventoryManagementUrl, checkAgainstConnection.MetaInformation.InventoryManagementUrl, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The base update runs first, and its result seeds modified. Each block below compares one
        /// field of the match against the value in createdConnection, which carries fresh asset
        /// data from CreateConnections. It writes the value only when NeedsUpdate says so, and it
        /// sets modified. The result is true if the base call or any field check changed something.
        /// </summary>
        public override bool UpdateFields(Connection syncConnection, Connection matchingConnection, Connection createdConnection, SyncField[] fieldsToSynchronize)
        {
            bool modified = base.UpdateFields(syncConnection, matchingConnection, createdConnection, fieldsToSynchronize);

            if (NeedsUpdate(matchingConnection, SyncFieldName.Name, fieldsToSynchronize, createdConnection.Name))
            {
                SetSessionName(matchingConnection, fieldsToSynchronize, createdConnection.Name);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Host, fieldsToSynchronize, createdConnection.Host))
            {
                // Passes false for overrideHostIfEmpty, unlike the call in CreateConnections,
                // which passes true.
                SetHost(syncConnection, matchingConnection, fieldsToSynchronize, createdConnection.Host, overrideHostIfEmpty: false);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Description, fieldsToSynchronize, createdConnection.Description))
            {
                SetDescription(matchingConnection, fieldsToSynchronize, createdConnection.Description);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Inventory_URL, fieldsToSynchronize, createdConnection.MetaInformation.InventoryManagementUrl))
            {
                // The inventory type is always written as Lansweeper together with the URL, so
                // AlreadyExistsInternal keeps matching on that same URL in later runs.
                SetInventoryManagement(matchingConnection, fieldsToSynchronize, InventoryManagementType.Lansweeper, createdConnection.MetaInformation.InventoryManagementUrl);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetIp, fieldsToSynchronize, createdConnection.MetaInformation.IP))
            {
                SetIP(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.IP);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetDomain, fieldsToSynchronize, createdConnection.MetaInformation.Domain))
            {
                SetAssetDomain(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.Domain);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetMac, fieldsToSynchronize, createdConnection.MetaInformation.MAC))
            {
                SetMAC(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.MAC);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetManufacturer, fieldsToSynchronize, createdConnection.MetaInformation.Manufacturer))
            {
                SetManufacturer(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.Manufacturer);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetModelInformation, fieldsToSynchronize, createdConnection.MetaInformation.ModelInformation))
            {
                SetModelInformation(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.ModelInformation);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetSerialNumber, fieldsToSynchronize, createdConnection.MetaInformation.SerialNumber))
            {
                SetSerialNumber(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.SerialNumber);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetPONumber, fieldsToSynchronize, createdConnection.MetaInformation.PONumber))
            {
                SetPONumber(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.PONumber);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetPurchaseDate, fieldsToSynchronize, createdConnection.MetaInformation.PurchaseDate))
            {
                SetPurchaseDate(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.PurchaseDate);
                modified = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.AssetWarrantyEndExpiration, fieldsToSynchronize, createdConnection.MetaInformation.Warranty))
            {
                SetWarranty(matchingConnection, fieldsToSynchronize, createdConnection.MetaInformation.Warranty);
                modified = true;
            }

            return modified;
        }

        /// <summary>
        /// Returns an empty string for a null connection. If the sync is not set to use the account
        /// settings, it returns the code stored on the sync. Otherwise it asks the execution
        /// context for the current user's code.
        /// </summary>
        private string GetIdentityCode(Connection connection)
        {
            if (connection is null)
            {
                return string.Empty;
            }

            if (!connection.Sync.LansweeperUseMyAcountSettings)
            {
                return connection.Sync.LansweeperIdentityCode;
            }

            return lansweeperSynchronizerExecutionContext.GetUserIdentityCode();
        }
    }
}
