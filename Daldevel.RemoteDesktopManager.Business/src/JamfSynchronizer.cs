/*
 * Builds connection entries from the computers in a Jamf server, and refreshes existing entries
 * from them. CreateConnections prepares one template and fetches computers according to the sync
 * entry's filtering option. It then turns each computer into an entry through CreateSession, which
 * clones the template or, without one, creates a LiteManagement entry. An exception during the run
 * yields an empty array with MatchingProperties true, and the progress is hidden on every path.
 * UpdateFields copies the name, host and username onto a matching entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Jamf;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Synchronizers
{
    public class JamfSynchronizer : SynchronizerBase
    {
        /// <summary>
        /// Kept with its Jamf-specific type so it can be handed to JamfApiClient.
        /// </summary>
        IJamfSynchronizerExecutionContext jamfSynchronizerExecutionContext;

        public JamfSynchronizer(IJamfSynchronizerExecutionContext synchronizerExecutionContext)

            : base(synchronizerExecutionContext, SyncConnectionType.JAMF)
        {
            jamfSynchronizerExecutionContext = synchronizerExecutionContext;
            // Enables ID matching; each entry passes the computer's Udid to SetBasicSettings.
            this.SupportIDMatching = true;
        }

        public override SyncField[] FieldsToSynchronize => new SyncField[]
        {
            new SyncField(SyncConnectionType.JAMF, SyncFieldName.Name, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.JAMF, SyncFieldName.Host, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.JAMF, SyncFieldName.Username, SyncMatchingField.None, true, false, false),
        };

        protected override string DebugHeader => "JAMFSyncDescriptor";

        public override (Connection[] Connections, bool MatchingProperties) CreateConnections(Connection syncConnection)
        {
            Context.ShowWaitProgress(string.Format(MsgResources.FetchingX, UIResources.lblData.ToLower()), WaitProgressMode.Percentage);

            try
            {
                // Created once and shared; CreateSession clones it for each computer.
                var templateConnection = CreateTemplate(syncConnection, true, ConnectionType.RemoteDesktop);

                var returnConnection = new List<Connection>();

                List<JamfComputerInfo> computersFromJamf = GetComputersFromJamf(syncConnection);

                foreach (var computerFromJamf in computersFromJamf)
                {
                    var connection = CreateSession(computerFromJamf, syncConnection, templateConnection);
                    // Null entries, for a null computer or a failed creation, are skipped.
                    if (connection is not null)
                    {
                        returnConnection.Add(connection);
                    }

                }

                return (returnConnection.ToArray(), false);
            }
            catch (Exception e)
            {
                // Failures are only logged at debug level with no message to the user, and the
                // result is (empty, true), unlike the false returned on success.
                Context.LogDebug("Failed to fetch computers from Jamf: " + e.Message);
                return (Array.Empty<Connection>(), true);
            }
            finally
            {
                // Runs on success, on return from the catch block and on any exception.
                Context.HideProgress();
            }
        }

        public override bool UpdateFields(Connection syncConnection, Connection matchingConnection, Connection createdConnection, SyncField[] fieldsToSynchronize)
        {
            bool returnValue = base.UpdateFields(syncConnection, matchingConnection, createdConnection, fieldsToSynchronize);

            if (NeedsUpdate(matchingConnection, SyncFieldName.Name, fieldsToSynchronize, createdConnection.Name))
            {
                SetSessionName(matchingConnection, fieldsToSynchronize, createdConnection.Name);

                returnValue = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Host, fieldsToSynchronize, createdConnection.Host))
            {
                SetHost(syncConnection, matchingConnection, fieldsToSynchronize, createdConnection.Host, false);

                returnValue = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Username, fieldsToSynchronize, createdConnection.HostUserName))
            {
                SetUsername(matchingConnection, fieldsToSynchronize, createdConnection.HostUserName);

                returnValue = true;
            }

            return returnValue;
        }

        private List<JamfComputerInfo> GetComputersFromJamf(Connection syncConnection)
        {
            // A new client is built on each call from the sync entry's URL and credentials. Its
            // async calls are blocked on with GetAwaiter().GetResult(), which rethrows the
            // original exception to CreateConnections.
            var jamfClient = new JamfApiClient(jamfSynchronizerExecutionContext, syncConnection.Sync.JamfUrl, syncConnection.Sync.UserName, syncConnection.Sync.Password);

            switch (syncConnection.Sync.JamfSelectedFilteringOption)
            {
                case JamfFilteringTypes.AllComputers:
                {
                    return jamfClient.GetComputersAsync().GetAwaiter().GetResult();
                }
                case JamfFilteringTypes.ComputerGroup:
                {
                   return jamfClient.GetComputersBySelectedGroupsAsync(syncConnection.Sync.JamfComputerGroups, syncConnection.Sync.JamfSelectedGroupMatchOption).GetAwaiter().GetResult();
                }
                case JamfFilteringTypes.AdvancedSearch:
                {
                    // Non-numeric ids are dropped; for example, ["12", "x", "7"] becomes [12, 7].
                    var intSearches = syncConnection.Sync.JamfAdvancedComputerSearchIds
                        .Where(x => int.TryParse(x, out _))
                        .Select(int.Parse)
                        .ToArray();
                    return jamfClient.GetComputersBySelectedAdvancedSearchesAsync(intSearches, syncConnection.Sync.JamfSelectedGroupMatchOption).GetAwaiter().GetResult();
                }
                case JamfFilteringTypes.RSQL:
                {
                    try
                    {
                        // RSQL failures are caught here and produce a message and an empty list,
                        // so CreateConnections then returns false rather than true.
                        return jamfClient.GetComputersAsync(syncConnection.Sync.JamfRsqlFilter).GetAwaiter().GetResult();
                    }
                    catch
                    {
                        Context.LogDebug("Failed to fetch computers from Jamf with RSQL filter.");
                        Context.ShowErrorMessage(MsgResources.AnErrorOccuredPleaseVerifyYourRsqlFilter);
                        return new List<JamfComputerInfo>();
                    }
                }
            }

            // A filtering option with no case here yields no computers.
            return new List<JamfComputerInfo>();
        }

        private Connection CreateSession(JamfComputerInfo computerInfo, Connection syncConnection, Connection template)
        {
            if (computerInfo is null)
            {
                return null;
            }

            var fieldsToSynchronize = GetFieldsToSynchronize(syncConnection.Sync.Fields);

            // The template is cloned with its sensitive data and without a vault link; without a
            // template a LiteManagement entry is created instead.
            var connection = template?.Clone(linkedWithVault: false, cloneSensitiveData: true) ?? Context.CreateConnectionInstance(ConnectionType.LiteManagement);

            if (connection is null)
            {
                return null;
            }

            SetHost(syncConnection, connection, fieldsToSynchronize, computerInfo.IpAddress, true);
            // The ??= also writes an empty string back into computerInfo when PrimaryUsername is
            // null.
            SetUsername(connection, fieldsToSynchronize, computerInfo.PrimaryUsername ??= string.Empty);

            connection.OpenEmbedded = true;

            // The Jamf name, the Udid and the destination group are set together.
            SetBasicSettings(syncConnection, connection, computerInfo.Name,
                         computerInfo.Udid, syncConnection.Sync.DestinationGroup);

            return connection;
        }
    }
}
