/*
 * Checks the Jamf synchronizer against a local server that StandIn starts from jamf_server.py with
 * jamf-data.json. xUnit injects the shared fixture, and Entry passes its URL directly in the sync
 * settings. The tests cover each filtering option: all computers, computer groups matched by any
 * or all, advanced search IDs, and RSQL filters, including one the server rejects. A wrong
 * password must give no connections and set the failure flag. Names runs CreateConnections alone,
 * so only the selection and its order are compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Jamf;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;
using Xunit;

public class JamfStandIn : StandIn
{
    public JamfStandIn() : base("jamf_server.py", "jamf-data.json")
    {
    }
}

public class JamfTests : IClassFixture<JamfStandIn>
{
    readonly StringWriter output = new();
    readonly JamfStandIn server;

    public JamfTests(JamfStandIn server)
    {
        this.server = server;
    }

    /// <summary>
    /// "jamf-pass" is the password these tests expect the server to accept; passing anything else,
    /// as "wrong" does, gives the failure case.
    /// </summary>
    Connection Entry(JamfFilteringTypes filtering, string password = "jamf-pass") => new()
    {
        Sync = new SyncSettings { JamfUrl = server.Url, UserName = "admin", Password = password, JamfSelectedFilteringOption = filtering, DestinationGroup = "Macs" }
    };

    /// <summary>
    /// Each call builds a new synchronizer but writes into the shared output, so tests can read its
    /// error lines afterwards.
    /// </summary>
    string[] Names(Connection entry) => new JamfSynchronizer(new ConsoleContext(output)).CreateConnections(entry).Connections.Select(c => c.Name).ToArray();

    [Fact]
    public void SyncMakesAnEntryForEveryComputer()
    {
        var vault = new List<Connection>();

        new JamfSynchronizer(new ConsoleContext(output)).Synchronize(Entry(JamfFilteringTypes.AllComputers), vault);

        // The expected order is the order of the computers in the data file.
        Assert.Equal(new[] { "mac-design", "mac-build", "mac-lab" }, vault.Select(c => c.Name));
        Assert.Equal((ConnectionType.LiteManagement, "192.0.2.11", "alice", "0A1B2C3D-0000-4000-8000-000000000001", "Macs"), (vault[0].ConnectionType, vault[0].Host, vault[0].HostUserName, vault[0].SyncID, vault[0].Group));
        // A computer with no user name gets an empty HostUserName rather than null.
        Assert.Equal("", vault[2].HostUserName);
    }

    [Theory]
    [InlineData(JamfGroupMatchOption.Any, new[] { "mac-design", "mac-build", "mac-lab" })]
    [InlineData(JamfGroupMatchOption.All, new[] { "mac-build" })]
    public void AGroupSelectionKeepsTheComputersOfAnyOrOfAllGroups(JamfGroupMatchOption matchOption, string[] expected)
    {
        var entry = Entry(JamfFilteringTypes.ComputerGroup);
        entry.Sync.JamfComputerGroups = new[] { "Design", "Office" };
        // With groups Design and Office, Any keeps every computer that is in either group. All
        // keeps only mac-build, the one computer in both.
        entry.Sync.JamfSelectedGroupMatchOption = matchOption;

        Assert.Equal(expected, Names(entry));
    }

    [Fact]
    public void AnAdvancedSearchSelectionSkipsIdsThatAreNotNumbers()
    {
        var entry = Entry(JamfFilteringTypes.AdvancedSearch);
        // "builders" cannot be parsed as a number and is skipped; only search 7 is used, and it
        // yields mac-build.
        entry.Sync.JamfAdvancedComputerSearchIds = new[] { "7", "builders" };

        Assert.Equal(new[] { "mac-build" }, Names(entry));
    }

    [Fact]
    public void AnRsqlFilterSelectsTheComputers()
    {
        var entry = Entry(JamfFilteringTypes.RSQL);
        // In RSQL ";" means AND. mac-design is dropped because its user is alice, and mac-build
        // and mac-lab both pass the name pattern.
        entry.Sync.JamfRsqlFilter = "general.name==mac-*;userAndLocation.username!=alice";

        Assert.Equal(new[] { "mac-build", "mac-lab" }, Names(entry));
    }

    [Fact]
    public void ABadRsqlFilterShowsTheRsqlMessageAndYieldsNoComputers()
    {
        var entry = Entry(JamfFilteringTypes.RSQL);
        // The server refuses this filter. The synchronizer must turn that into its fixed error
        // message and an empty result.
        entry.Sync.JamfRsqlFilter = "general.name=~mac";

        Assert.Empty(Names(entry));
        Assert.Contains("error: An error occurred, please verify your RSQL filter.", output.ToString());
    }

    [Fact]
    public void WrongCredentialsGiveNoConnectionsAndTheFailureFlag()
    {
        // CreateConnections returns a pair that can be deconstructed; the second item marks that
        // the request failed.
        var (connections, failed) = new JamfSynchronizer(new ConsoleContext(output)).CreateConnections(Entry(JamfFilteringTypes.AllComputers, "wrong"));

        Assert.Empty(connections);
        Assert.True(failed);
    }
}
