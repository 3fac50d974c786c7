/*
 * Checks the KeePass XML synchronizer against an export written to a temporary file. The class is
 * IDisposable, so xUnit deletes the file after each test. WriteExport lays out a root group with
 * one entry, mail, and a Servers subgroup with another, build. Only mail's password changes
 * between the two syncs of the main test. The remaining tests cover an empty file name and a file
 * that is XML but not a KeePass export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;
using Xunit;

public class KeePassTests : IDisposable
{
    readonly StringWriter output = new();
    /// <summary>
    /// GetTempFileName creates an empty file with a unique name, so each test instance has its own.
    /// </summary>
    readonly string file = Path.GetTempFileName();

    public void Dispose() => File.Delete(file);

    /// <summary>
    /// The prefix and suffix wrap every created name in brackets, for example "mail" becomes
    /// "[mail]".
    /// </summary>
    Connection Entry(string fileName, bool isSilent = false) => new()
    {
        Sync = new SyncSettings { FileName = fileName, KeePassEntryType = ConnectionType.RemoteDesktop, DestinationGroup = "Vault", SessionNamePrefix = "[", SessionNameSuffix = "]", IsSilent = isSilent }
    };

    /// <summary>
    /// The password is the only varying value, so rewriting the file with a new one changes exactly
    /// one entry.
    /// </summary>
    void WriteExport(string password) => File.WriteAllText(file, $"""
        <KeePassFile><Root><Group><UUID>root</UUID><Name>Database</Name>
          <Entry><UUID>e1</UUID><String><Key>Title</Key><Value>mail</Value></String><String><Key>UserName</Key><Value>alice</Value></String><String><Key>Password</Key><Value>{password}</Value></String></Entry>
          <Group><UUID>g1</UUID><Name>Servers</Name>
            <Entry><UUID>e2</UUID><String><Key>Title</Key><Value>build</Value></String><String><Key>URL</Key><Value>rdp://build</Value></String></Entry>
          </Group>
        </Group></Root></KeePassFile>
        """);

    [Fact]
    public void SyncAddsTheEntriesThenUpdatesTheOneMatchedByUuid()
    {
        WriteExport("one");
        var entry = Entry(file);
        var vault = new List<Connection>();
        var synchronizer = new KeePassXmlSynchronizer(new ConsoleContext(output));

        var added = synchronizer.Synchronize(entry, vault);

        // Three connections: the two entries plus a Group connection for the Servers subgroup.
        Assert.Equal(3, added.Length);
        Assert.Collection(vault,
            mail => Assert.Equal(("[mail]", "Vault", "alice", "one", "e1", entry.IDString), (mail.Name, mail.Group, mail.HostUserName, mail.HostPassword, mail.SyncID, mail.CreationSource)),
            group => Assert.Equal((ConnectionType.Group, "[Servers]", "Vault\\[Servers]"), (group.ConnectionType, group.Name, group.Group)),
            build => Assert.Equal(("[build]", "Vault\\Servers", "rdp://build"), (build.Name, build.Group, build.Url)));

        WriteExport("two");
        // The second sync matches entries by their UUID. Only mail's password differs, so only
        // vault[0] is reported as changed, and no entry is added.
        var changed = synchronizer.Synchronize(entry, vault);

        Assert.Equal(3, vault.Count);
        Assert.Same(vault[0], Assert.Single(changed));
        Assert.Equal("two", vault[0].HostPassword);
    }

    [Fact]
    public void AnEntryWithNoFileNameIsRefused()
    {
        // An empty FileName makes Synchronize return null rather than an empty array.
        Assert.Null(new KeePassXmlSynchronizer(new ConsoleContext(output)).Synchronize(Entry(""), new List<Connection>()));
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void AFileThatCannotBeReadYieldsNothingAndIsReportedUnlessSilent(bool isSilent, bool reported)
    {
        // The file is well-formed XML but lacks the KeePass structure, so reading it fails.
        File.WriteAllText(file, "<notKeePass/>");

        var context = new RecordingContext(output);

        var created = new KeePassXmlSynchronizer(context).CreateConnections(Entry(file, isSilent)).Connections;

        Assert.Empty(created);
        // ProgressShown is false only if the wait progress was never shown or was hidden again, so
        // a failed read leaves no progress display up.
        Assert.False(context.ProgressShown);
        Assert.Contains("log: ", output.ToString());
        Assert.Equal(reported, output.ToString().Contains("error: "));
    }
}
