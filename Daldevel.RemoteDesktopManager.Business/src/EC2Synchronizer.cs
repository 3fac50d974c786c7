/*
 * Turns the running EC2 instances returned by AwsSynchronizerManager into connection entries, and
 * refreshes existing entries from newly built ones. CreateConnections calls ImportFromEC2.
 * ImportFromEC2 builds the call info from the sync entry's region and credentials, fetches the
 * instances and passes each one through GetConnectionFromInstance. That method uses the template
 * when one exists; otherwise it picks a connection type from the platform. It then fills the name,
 * host, tags and username according to the sync entry's per-field import settings, resolved by
 * GetOptionValue. UpdateFields later copies name, host, username, password and tags from a built
 * entry onto its existing match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Daldevel.RemoteDesktopManager.Business.Aws;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Synchronizers
{
    public class EC2Synchronizer : SynchronizerBase
    {
        /// <summary>
        /// Created once in the constructor with the same execution context, and used by
        /// ImportFromEC2 for every instance fetch.
        /// </summary>
        private readonly AwsSynchronizerManager awsManager;

        public EC2Synchronizer(IEC2SynchronizerExecutionContext synchronizerExecutionContext)

            : base(synchronizerExecutionContext, SyncConnectionType.EC2)
        {
            // Enables ID matching; each built entry passes awsInstance.InstanceId to
            // SetBasicSettings.
            SupportIDMatching = true;
            this.awsManager = new AwsSynchronizerManager(synchronizerExecutionContext);
        }

        /// <summary>
        /// A new array is built on each access, listing Name, Host, Username and Tags with
        /// identical flags.
        /// </summary>
        public override SyncField[] FieldsToSynchronize => new SyncField[]
        {
            new SyncField(SyncConnectionType.EC2, SyncFieldName.Name, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.EC2, SyncFieldName.Host, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.EC2, SyncFieldName.Username, SyncMatchingField.None, true, false, false),
            new SyncField(SyncConnectionType.EC2, SyncFieldName.Tags, SyncMatchingField.None, true, false, false)
        };

        protected override string DebugHeader => "EC2Synchronizer";

        /// <summary>
        /// The region display name becomes the endpoint, Sync.UserName becomes the access key id
        /// and Sync.Password becomes the secret key; Endpoint is null when no region display name
        /// matches.
        /// </summary>
        public static AwsApiCallInfo GetAwsApiCallInfo(Connection connection)
        {
            return new AwsApiCallInfo()
            {
                Endpoint = RegionEndPointFromString(connection.Sync.Region),
                AccessKeyId = connection.Sync.UserName,
                SecretAccessKey = connection.Sync.Password
            };
        }

        public override (Connection[] Connections, bool MatchingProperties) CreateConnections(Connection syncConnection)
        {
            // A null sync entry yields an empty result without contacting AWS.
            if (syncConnection == null)
            {
                return (Array.Empty<Connection>(), false);
            }

            LogDebug(nameof(CreateConnections), "Creating connections");

            var connections = new List<Connection>();

            ImportFromEC2(syncConnection, connections);

            // Hides the wait progress that ImportFromEC2 shows, including when ImportFromEC2
            // caught an exception.
            Context.HideProgress();

            // Group entries are added unless virtual groups are both requested and allowed; for
            // example, CreateVirtualGroups true with AllowVirtualGroups false still adds them.
            // They are derived from the imported list, so this must run after the import.
            if (!(syncConnection.Sync.CreateVirtualGroups && Context.AllowVirtualGroups))
            {
                connections.AddRange(CreatePhysicalGroupConnections(syncConnection, connections));
            }

            // MatchingProperties is false on every path here.
            return (connections.ToArray(), false);
        }

        public void ImportFromEC2(Connection connection, List<Connection> connections)
        {
            try
            {
                if (connections == null)
                {
                    connections = new List<Connection>();
                }

                Context.ShowWaitProgress(string.Format(MsgResources.FetchingX, UIResources.lblInstances.ToLower()), WaitProgressMode.Percentage);

                // A null fetch result becomes an empty list, so an error reported through
                // errorInfo still ends with no entries after the message below.
                var awsInstances = this.awsManager.GetRunningInstancesWrapped(GetAwsApiCallInfo(connection), out var errorInfo) ?? new List<AwsInstance>();

                // Shown only when an error code is present, and, unlike the catch block below,
                // regardless of Sync.IsSilent.
                if (errorInfo != null && !String.IsNullOrEmpty(errorInfo.ErrorCode))
                {
                    Context.ShowErrorMessage(
                        MsgResources.TheServerReturnedAnError + Environment.NewLine + Environment.NewLine +
                        errorInfo.Message);
                }

                if (awsInstances == null)
                {
                    return;
                }

                foreach (var awsInstance in awsInstances)
                {
                    var conn = GetConnectionFromInstance(awsInstance, connection);

                    // Instances whose entry could not be built (null) or whose name is empty or
                    // whitespace are left out.
                    if (conn != null && !string.IsNullOrWhiteSpace(conn.Name))
                    {
                        connections.Add(conn);
                    }
                }
            }
            catch (NotImplementedException)
            {
                // NotImplementedException is rethrown so it escapes the general handler below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and a message is shown only for non-silent syncs;
                // entries added before the failure stay in the list.
                Context.LogSilentError(ex);

                if (!connection.Sync.IsSilent)
                {
                    Context.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                }
            }
        }

        public override bool UpdateFields(Connection syncConnection, Connection matchingConnection,
            Connection createdConnection, SyncField[] fieldsToSynchronize)
        {
            // Starts from the base result, and each field that differs sets needSave, so one
            // change is enough to report that a save is needed.
            var needSave = base.UpdateFields(syncConnection, matchingConnection, createdConnection, fieldsToSynchronize);

            if (NeedsUpdate(matchingConnection, SyncFieldName.Name, fieldsToSynchronize, createdConnection.Name))
            {
                SetSessionName(matchingConnection, fieldsToSynchronize, createdConnection.Name);

                needSave = true;
            }

            if (NeedsUpdate(matchingConnection, SyncFieldName.Host, fieldsToSynchronize, createdConnection.Host))
            {
                SetHost(syncConnection, matchingConnection, fieldsToSynchronize, createdConnection.Host, false);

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

            // The keywords are passed through StringUtils.EnsureQuote without forcing quotes, so
            // the comparison and the stored value both use that formatted form.
            var formattedKeywords = StringUtils.EnsureQuote(createdConnection.MetaInformation.Keywords, enforceQuote: false);

            if (NeedsUpdate(matchingConnection, SyncFieldName.Tags, fieldsToSynchronize, formattedKeywords))
            {
                SetTags(matchingConnection, fieldsToSynchronize, formattedKeywords);

                needSave = true;
            }

            return needSave;
        }

        /// <summary>
        /// Maps an import setting to one instance property; Custom resolves AWS variables inside
        /// customValue. A null property value, or a setting with no case here, falls back to
        /// defaultValue. For example, ImportHost = PublicIp with a null IpAddress gives the default
        /// host. An empty string is not null, so it is returned as is.
        /// </summary>
        private static string GetOptionValue(AwsInstance awsInstance, AwsFieldImportSettings property, string defaultValue, string customValue)
        {
            string result = null;

            switch (property)
            {
                case AwsFieldImportSettings.Name:
                    result = awsInstance.Name;
                    break;
                case AwsFieldImportSettings.InstanceId:
                    result = awsInstance.InstanceId;
                    break;
                case AwsFieldImportSettings.Platform:
                    result = awsInstance.Platform;
                    break;
                case AwsFieldImportSettings.InstanceType:
                    result = awsInstance.InstanceType;
                    break;
                case AwsFieldImportSettings.Status:
                    result = awsInstance.StateName;
                    break;
                case AwsFieldImportSettings.SecurityGroup:
                    result = awsInstance.GroupId;
                    break;
                case AwsFieldImportSettings.KeyName:
                    result = awsInstance.KeyName;
                    break;
                case AwsFieldImportSettings.PublicDns:
                    result = awsInstance.PublicDnsName;
                    break;
                case AwsFieldImportSettings.PrivateDns:
                    result = awsInstance.PrivateDnsName;
                    break;
                case AwsFieldImportSettings.PublicIp:
                    result = awsInstance.IpAddress;
                    break;
                case AwsFieldImportSettings.PrivateIp:
                    result = awsInstance.PrivateIpAddress;
                    break;
                case AwsFieldImportSettings.Tags:
                    result = awsInstance.Tags;
                    break;
                case AwsFieldImportSettings.Custom:
                    result = AwsSynchronizerManager.ResolveAWSVariables(awsInstance, customValue);
                    break;
            }

            return result ?? defaultValue;
        }

        private static RegionEndpoint RegionEndPointFromString(string regionName)
        {
            // Exact, case-sensitive match on DisplayName; the result is null when nothing matches.
            return RegionEndpoint.EnumerableAllRegions.FirstOrDefault(region => region.DisplayName == regionName);
        }

        private Connection GetConnectionFromInstance(AwsInstance awsInstance, Connection syncConnection)
        {
            var connection = Context.CreateFromTemplate(syncConnection.Sync.TemplateID, checkForPermissions: true,
                defaultConnectionType: ConnectionType.RemoteDesktop);

            // Computed from the sync entry's selected fields and passed to every setter below.
            var fieldsToSynchronize = this.GetFieldsToSynchronize(syncConnection.Sync.Fields);

            if (connection != null)
            {
                // With a template the type comes from the template; a Remote Desktop one keeps its
                // port, while the "ec2-user" default is applied whatever that type is.
                if (connection.ConnectionType != ConnectionType.RemoteDesktop)
                {
                    connection.HostPort = 22;
                }

                SetUsername(connection, fieldsToSynchronize, GetOptionValue(awsInstance, syncConnection.Sync.ImportUsername, "ec2-user", syncConnection.Sync.CustomImportUsername));
            }
            else
            {
                // Without a template, a Linux platform gives SSHShell; anything else gives
                // RemoteDesktop, including a null platform, which is switched to PuTTY below.
                var connectionType = awsInstance.Platform switch
                {
                    SupportedAwsPlateforms.Linux => ConnectionType.SSHShell,
                    _ => ConnectionType.RemoteDesktop,
                };

                connection = Context.CreateConnectionInstance(connectionType);

                if (connection == null)
                {
                    // A failed creation is logged and the instance is skipped.
                    Context.LogSilentError($"Cannot create connection instance {connectionType}");

                    return null;
                }

                // A null platform is treated as Linux and opened in PuTTY; a "windows" platform
                // keeps the RemoteDesktop instance created above, and the Linux value the SSHShell one.
                if (awsInstance.Platform == null)
                {
                    connection.ConnectionType = ConnectionType.PuTTY;
                    connection.HostPort = 22;

                    // The login name uses the same import setting and the same "ec2-user" default
                    // as the template branch.
                    SetPuttyLoginName(connection, fieldsToSynchronize, GetOptionValue(awsInstance, syncConnection.Sync.ImportUsername, "ec2-user", syncConnection.Sync.CustomImportUsername));
                }
                else if(awsInstance.Platform != SupportedAwsPlateforms.Linux && String.Compare(awsInstance.Platform, "windows", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // Any platform other than the Linux constant (exact match) or "windows"
                    // (case-insensitive) is logged and skipped.
                    Context.LogSilentError("Received unknown platform from AWS EC2");
                    return null;
                }
            }

            connection.OpenEmbedded = true;

            // The name defaults to NameOrDnsName; the instance id and the destination group are
            // passed along with it.
            SetBasicSettings(syncConnection, connection,
                GetOptionValue(awsInstance, syncConnection.Sync.ImportName, awsInstance.NameOrDnsName, syncConnection.Sync.CustomImportName),
                awsInstance.InstanceId, syncConnection.Sync.DestinationGroup);

            // The default host is the public DNS name when it is non-empty, otherwise the private
            // DNS name.
            SetHost(syncConnection, connection, fieldsToSynchronize,
                GetOptionValue(awsInstance, syncConnection.Sync.ImportHost, !String.IsNullOrEmpty(awsInstance.PublicDnsName) ? awsInstance.PublicDnsName : awsInstance.PrivateDnsName, syncConnection.Sync.CustomImportHost), true);

            // When tags are imported from Platform, a null platform would make GetOptionValue fall
            // back to the instance tags, so "Linux" is set directly, matching the PuTTY handling
            // above.
            if (syncConnection.Sync.ImportTags == AwsFieldImportSettings.Platform && awsInstance.Platform == null)
            {
                SetTags(connection, fieldsToSynchronize, "Linux");
            }
            else
            {
                // AWS tags are actually returned comma separated, but we want this to follow the csv format.
                var instanceTags = GetOptionValue(awsInstance, syncConnection.Sync.ImportTags, awsInstance.Tags, !string.IsNullOrWhiteSpace(syncConnection.Sync.CustomImportTags) ? syncConnection.Sync.CustomImportTags : string.Empty).Replace(", ", "\" \"");

                // For example, tags "web, prod" become web" "prod; an empty or whitespace result
                // leaves the tags unset.
                if (!String.IsNullOrWhiteSpace(instanceTags))
                {
                    SetTags(connection, fieldsToSynchronize, instanceTags);
                }
            }

            // Fills the username only when none was set earlier, for example for a Windows
            // instance built without a template; here the default is an empty string instead of
            // "ec2-user".
            if (String.IsNullOrWhiteSpace(connection.HostUserName))
            {
                SetUsername(connection, fieldsToSynchronize, GetOptionValue(awsInstance, syncConnection.Sync.ImportUsername, String.Empty, syncConnection.Sync.CustomImportUsername));
            }

            return connection;
        }
    }
}
