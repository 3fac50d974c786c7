/*
 * Checks the Lansweeper synchronizer against a local GraphQL endpoint that StandIn starts from
 * lansweeper_server.py with lansweeper-data.json. The fixture points the synchronizer at it
 * through LANSWEEPER_API_URL. The tests follow asset fields into the connection and its
 * MetaInformation, then re-sync to match an entry. They also cover the account option, which takes
 * the identity code from the environment and filters with query parameters. A wrong identity code
 * must give a 401 logged and reported unless silent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

public class LansweeperStandIn : StandIn
{
    public LansweeperStandIn() : base("lansweeper_server.py", "lansweeper-data.json")
    {
        // The path /api/v2/graphql is appended to the base URL, so the variable holds the full
        // endpoint.
        Environment.SetEnvironmentVariable("LANSWEEPER_API_URL", Url + "/api/v2/graphql");
    }
}

public class LansweeperTests : IClassFixture<LansweeperStandIn>
{
    readonly StringWriter output = new();

    /// <summary>
    /// The site ID is fixed; the identity code is what the server checks, and "wrong" yields 401.
    /// </summary>
    static Connection Entry(string identityCode, bool isSilent = false) => new()
    {
        Sync = new SyncSettings { LansweeperSiteID = "3f6b1c2d-site", LansweeperIdentityCode = identityCode, DestinationGroup = "Assets", IsSilent = isSilent }
    };

    [Fact]
    public void SyncMakesEntriesWithTheirAssetFieldsThenUpdatesTheOneMatchedByInventoryLink()
    {
        var entry = Entry("ls-identity-code");
        var vault = new List<Connection>();
        var synchronizer = new LansweeperSynchronizer(new ConsoleContext(output));

        synchronizer.Synchronize(entry, vault);

        Assert.Equal(new[] { "srv-files", "ws-04", "printer-2" }, vault.Select(c => c.Name));
        var server = vault[0];
        Assert.Equal((ConnectionType.Host, "srv-files.corp.example", "File server", "a1", "Assets"), (server.ConnectionType, server.Host, server.Description, server.SyncID, server.Group));
        var meta = server.MetaInformation;
        // The inventory URL ends with the asset key, a1 here, which also becomes the SyncID.
        Assert.Equal((InventoryManagementType.Lansweeper, "https://inventory.example/asset/a1", "192.0.2.21", "CORP", "00:11:22:33:44:55"), (meta.InventoryManagementType, meta.InventoryManagementUrl, meta.IP, meta.Domain, meta.MAC));
        Assert.Equal(("Dell", "R640", "SN-001", "PO-7", new DateTime(2027, 2, 1)), (meta.Manufacturer, meta.ModelInformation, meta.SerialNumber, meta.PONumber, meta.Warranty));
        Assert.Equal("ws-04", vault[1].Host);

        vault[1].SyncID = null;
        vault[1].MetaInformation.IP = "192.0.2.99";
        var changed = synchronizer.Synchronize(entry, vault);

        Assert.Equal(3, vault.Count);
        Assert.Same(vault[1], Assert.Single(changed));
        Assert.Equal("192.0.2.34", vault[1].MetaInformation.IP);
    }

    [Fact]
    public void WithTheAccountOptionTheContextsIdentityCodeAndTheQueryParametersAreUsed()
    {
        // Process-wide variable read when the account option is on; the entry's own code
        // "not-mine" is then not used.
        Environment.SetEnvironmentVariable("LANSWEEPER_IDENTITY_CODE", "ls-identity-code");
        var entry = Entry("not-mine");
        entry.Sync.LansweeperUseMyAcountSettings = true;
        // The parameters narrow the query to asset key a2, the Windows asset ws-04.
        entry.Sync.LansweeperAssetQueryParameters = "assetBasicInfo.type = Windows; key=a2";

        // Item1 of the result holds the created connections.
        var created = new LansweeperSynchronizer(new ConsoleContext(output)).CreateConnections(entry).Item1;

        Assert.Equal("ws-04", Assert.Single(created).Name);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void AWrongIdentityCodeYieldsNoEntriesAndIsReportedUnlessSilent(bool isSilent, bool reported)
    {
        var created = new LansweeperSynchronizer(new ConsoleContext(output)).CreateConnections(Entry("wrong", isSilent)).Item1;

        Assert.Empty(created);
        // The log line carries the HTTP status and its reason phrase.
        Assert.Contains("log: Lansweeper returned 401: Unauthorized", output.ToString());
        Assert.Equal(reported, output.ToString().Contains("error: "));
    }
}
