/*
 * Imports entries from a KeePass XML file through KeePassXmlImporter, and refreshes existing
 * entries from them. CreateConnections expands environment variables in the configured file name
 * and calls ImportFromKeePassXml. That method applies the sync entry's name prefix and suffix,
 * moves each entry under the destination group and records the sync entry's ID as its creation
 * source. Two entries count as matching when the username is equal ignoring case and the password
 * is exactly equal. UpdateFields copies five fields onto a match. A sync runs only when a file
 * name is set.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Synchronizers
{
    public class KeePassXmlSynchronizer : SynchronizerBase
    {
        /// <summary>
        /// Created once in the constructor with the same context and reused on every import.
        /// </summary>
        KeePassXmlImporter keePassXmlImporter;

        public KeePassXmlSynchronizer(IKeePassXmlSynchronizerExecutionContext context)
            : base(context, SyncConnectionType.KeePassXml)
        {
            this.keePassXmlImporter = new KeePassXmlImporter(context);
            this.SupportIDMatching = true;
        }

        public override SyncField[] FieldsToSynchronize => new SyncField[]
        {
            new SyncField(SyncConnectionType.KeePassXml, SyncFieldName.Name, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.KeePassXml, SyncFieldName.Username, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.KeePassXml, SyncFieldName.Password, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.KeePassXml, SyncFieldName.Url, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.KeePassXml, SyncFieldName.Description, SyncMatchingField.None, true, false, false)
        };

        protected override string DebugHeader => "KeePassXmlSyncDescriptor";

        public override (Connection[] Connections, bool MatchingProperties) CreateConnections(Connection syncConnection)
        {
            if (syncConnection == null)
            {
                return (Array.Empty<Connection>(), false);
            }

            LogDebug(nameof(CreateConnections), "Creating connections");

            // MatchingProperties is false on every path here.
            return (ImportFromKeePassXml(Context.ExpandEnvironmentVariables(syncConnection.Sync.FileName), syncConnection), false);
        }

        public Connection[] ImportFromKeePassXml(string fileName, Connection syncConnection)
        {
            if (syncConnection == null)
            {
                return Array.Empty<Connection>();
            }

            try
            {
                Context.ShowWaitProgress(string.Format(MsgResources.FetchingX, UIResources.lblFields.ToLower()), WaitProgressMode.Percentage);

                var fieldsToSynchronize = this.GetFieldsToSynchronize(syncConnection.Sync.Fields);
                var connections = new List<Connection>();
                // The importer receives the configured KeePass entry type and the selected fields.
                var connectionsFromKeePassXml = this.keePassXmlImporter.Import(fileName, syncConnection.Sync.KeePassEntryType, fieldsToSynchronize, false);

                // A null import result hides the progress and yields nothing.
                if (connectionsFromKeePassXml == null)
                {
                    Context.HideProgress();
                    return Array.Empty<Connection>();
                }
                connections.AddRange(connectionsFromKeePassXml);

                var fileConnections = new List<Connection>();
                // BeginBatch pairs with the EndBatch in the finally block, so the batch is closed
                // even if an entry throws; Refresh runs only after the loop completes.
                Context.BeginBatch();

                try
                {
                    foreach (var connection in connections)
                    {
                        connection.CreationSource = syncConnection.IDString;
                        // For example, prefix "K-", name "Web" and suffix "" give "K-Web".
                        connection.Name = syncConnection.Sync.SessionNamePrefix + connection.Name + syncConnection.Sync.SessionNameSuffix;
                        // The entry's own group is combined under the destination group; the
                        // destination is computed after the rename, so group entries use the
                        // prefixed name.
                        var destinationFolder = FileUtils.Combine(syncConnection.Sync.DestinationGroup, connection.Group);
                        if (connection.ConnectionType == ConnectionType.Group)
                        {
                            // A group entry gets its own (renamed) name appended, so its Group is
                            // the path of the folder it stands for, such as the combined path plus
                            // "\K-Web".
                            destinationFolder = destinationFolder + "\\" + connection.Name;
                        }
                        connection.Group = destinationFolder;
                        // The same path is stored as the synced destination.
                        connection.SyncedDestination = destinationFolder;
                        fileConnections.Add(connection);
                    }
                }
                finally
                {
                    Context.EndBatch();
                    Context.HideProgress();
                }

                Context.Refresh();
                return fileConnections.ToArray();
            }
            catch (Exception ex)
            {
                // On failure the progress is hidden, the error is logged, and a message is shown
                // unless the sync is silent; the method then falls through to return an empty
                // array.
                Context.HideProgress();
                Context.LogSilentError(ex);

                if (!syncConnection.Sync.IsSilent)
                {
                    Context.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                }
            }
            return Array.Empty<Connection>();
        }

        public override bool AlreadyExistsInternal(Connection connectionToCheck, Connection checkAgainstConnection)
        {
            // Both conditions must hold: the usernames are compared ignoring case, and the
            // passwords must match exactly, case included.
            return string.Equals(checkAgainstConnection.HostUserName, connectionToCheck.HostUserName, StringComparison.OrdinalIgnoreCase)
               && string.Equals(checkAgainstConnection.HostPassword, connectionToCheck.HostPassword, StringComparison.Ordinal);
        }

        public override bool UpdateFields(Connection syncConnection, Connection matchingConnection, Connection createdConnection, SyncField[] fieldsToSynchronize)
        {
            // Each of the five fields that differs sets needSave, on top of the base result.
            var needSave = base.UpdateFields(syncConnection, matchingConnection, createdConnection, fieldsToSynchronize);

            if (NeedsUpdate(matchingConnection, SyncFieldName.Name, fieldsToSynchronize, createdConnection.Name))
            {
                SetSessionName(matchingConnection, fieldsToSynchronize, createdConnection.Name);

                needSave = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Username, fieldsToSynchronize, createdConnection.HostUserName))
            {
                SetUsername(matchingConnection, fieldsToSynchronize, createdConnection.HostUserName);

                needSave = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Password, fieldsToSynchronize, createdConnection.HostPassword))
            {
                SetPassword(matchingConnection, fieldsToSynchronize, createdConnection.HostPassword);

                needSave = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Url, fieldsToSynchronize, createdConnection.Url))
            {
                SetUrl(matchingConnection, fieldsToSynchronize, createdConnection.Url);

                needSave = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Description, fieldsToSynchronize, createdConnection.Description))
            {
                SetDescription(matchingConnection, fieldsToSynchronize, createdConnection.Description);

                needSave = true;
            }

            return needSave;
        }

        public override bool ValidatePreSyncParameters(Connection connection)
        {
            // Only checks that a file name is set; whether the file exists is not checked here.
            return !string.IsNullOrEmpty(connection.Sync.FileName);
        }
    }
}
