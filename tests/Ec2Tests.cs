/*
 * Checks the EC2 synchronizer against a local HTTP server that StandIn starts from ec2_server.py
 * with ec2-seed.json. xUnit builds one Ec2StandIn before the class's tests run and shares it
 * across them. Its constructor points the AWS SDK's EC2 endpoint at that server. The main test
 * reads the instances straight from the server to learn the IDs and DNS names it assigned. It then
 * compares the synchronized entries with them, changes a tag and syncs again. Every test writes
 * through ConsoleContext into its own StringWriter, then searches that text for "log: " and
 * "error: ".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.EC2;
using Amazon.EC2.Model;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;
using Xunit;

public class Ec2StandIn : StandIn
{
    public Ec2StandIn() : base("ec2_server.py", "ec2-seed.json")
    {
        // The variable is process-wide and is set before any test builds an AmazonEC2Client, so
        // each client created in these tests reaches the local server.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_EC2", Url);
    }
}

public class Ec2Tests : IClassFixture<Ec2StandIn>
{
    /// <summary>
    /// xUnit makes a new class instance per test, so each test reads only its own output.
    /// </summary>
    readonly StringWriter output = new();

    /// <summary>
    /// The region is passed as a display name for the synchronizer to resolve; the unknown-region
    /// test gives it "Atlantis" instead.
    /// </summary>
    static Connection Entry(string region, bool isSilent = false) => new()
    {
        Sync = new SyncSettings { Region = region, UserName = "key", Password = "secret", DestinationGroup = "AWS", IsSilent = isSilent }
    };

    [Fact]
    public async Task SyncMakesRdpAndPuttyEntriesThenUpdatesTheTagsOfTheOneMatchedByInstanceId()
    {
        using var ec2 = new AmazonEC2Client("key", "secret", Amazon.RegionEndpoint.USEast1);
        // The instances are keyed by their Name tag value; First throws if an instance has no Name
        // tag, and ToDictionary throws on a repeated name.
        var instances = (await ec2.DescribeInstancesAsync(new DescribeInstancesRequest())).Reservations.SelectMany(r => r.Instances)
            .ToDictionary(i => i.Tags.First(t => t.Key == "Name").Value);
        var entry = Entry("US East (N. Virginia)");
        var vault = new List<Connection>();
        var synchronizer = new EC2Synchronizer(new ConsoleContext(output));

        synchronizer.Synchronize(entry, vault);

        var web = vault.Single(c => c.Name == "web-01");
        var build = vault.Single(c => c.Name == "build-01");
        // Keywords are the tag values, each in double quotes and separated by spaces, such as
        // "web-01" "prod".
        Assert.Equal((ConnectionType.RemoteDesktop, instances["web-01"].InstanceId, instances["web-01"].PublicDnsName, "\"web-01\" \"prod\"", "AWS"), (web.ConnectionType, web.SyncID, web.Host, web.MetaInformation.Keywords, web.Group));
        Assert.Equal((ConnectionType.PuTTY, 22, "ec2-user", instances["build-01"].InstanceId, "\"build-01\" \"ci\" \"dev\""), (build.ConnectionType, build.HostPort, build.PuttyLoginName, build.SyncID, build.MetaInformation.Keywords));
        // The destination group is added to the vault as a Group connection, so the vault holds
        // three entries: two instances and "AWS".
        Assert.Equal(ConnectionType.Group, vault.Single(c => c.Name == "AWS").ConnectionType);

        // The env tag of build-01 becomes "staging". The next sync must find the existing entry
        // through its SyncID, the instance ID, rather than add one. So the vault stays at three,
        // and the result holds only the changed entry, with "staging" replacing "ci" in its
        // keywords.
        await ec2.CreateTagsAsync(new CreateTagsRequest { Resources = new List<string> { instances["build-01"].InstanceId }, Tags = new List<Tag> { new("env", "staging") } });
        var changed = synchronizer.Synchronize(entry, vault);

        Assert.Equal(3, vault.Count);
        Assert.Same(build, Assert.Single(changed));
        Assert.Equal("\"build-01\" \"staging\" \"dev\"", build.MetaInformation.Keywords);

        // As after the instance was re-addressed: the entry's host is brought back to the instance's.
        web.Host = "old-host.example";
        Assert.Same(web, Assert.Single(synchronizer.Synchronize(entry, vault)));
        Assert.Equal(instances["web-01"].PublicDnsName, web.Host);
    }

    [Fact]
    public void ARemoteDesktopTemplateKeepsItsPort()
    {
        // RecordingContext answers CreateFromTemplate with a clone of this template, so the
        // synchronizer starts from an RDP connection already on port 3389.
        var context = new RecordingContext(output) { Template = new Connection { ConnectionType = ConnectionType.RemoteDesktop, HostPort = 3389 } };

        // CreateConnections builds the connections without a vault, so nothing is matched or
        // merged here.
        var created = new EC2Synchronizer(context).CreateConnections(Entry("US East (N. Virginia)")).Connections;

        var web = created.Single(c => c.Name == "web-01");
        Assert.Equal((ConnectionType.RemoteDesktop, 3389), (web.ConnectionType, web.HostPort));
    }

    /// <summary>
    /// Each row pairs IsSilent with whether an "error: " line is expected; the "log: " line is
    /// written in both cases.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void AnUnknownRegionIsLoggedAndReportedUnlessSilent(bool isSilent, bool reported)
    {
        var created = new EC2Synchronizer(new ConsoleContext(output)).CreateConnections(Entry("Atlantis", isSilent)).Connections;

        Assert.Empty(created);
        Assert.Contains("log: ", output.ToString());
        Assert.Equal(reported, output.ToString().Contains("error: "));
    }
}
