/*
 * Runs a console demo in one of two modes picked by the first argument. "sync" with exactly three
 * more arguments loads a sync entry and a vault from JSON, runs the named synchronizer with a
 * ConsoleContext and writes the vault back, with its result as the exit code. "rdp" drives
 * RDMProxy by sending selector strings through Messaging.SendMessage and prints what comes back.
 * Anything else, including "sync" with a wrong argument count, prints the usage and exits with 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Daldevel.FreeRDP.Wrapper;
using Daldevel.RemoteConnections;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;
using Foundation;
using ObjCRuntime;
using System.Text.Json;
using System.Text.Json.Serialization;

switch (args.Length > 0 ? args[0] : null)
{
    case "rdp":
        Rdp();
        break;
    case "sync" when args.Length == 4:
        return Sync(args[1], args[2], args[3]);
    default:
        Console.Error.WriteLine("usage: rdp | sync keepass|ec2|jamf|lansweeper <entry.json> <vault.json>");
        return 2;
}
// Reached only after "rdp", since the sync branch returns its own code.
return 0;

// Runs the sync entry against the vault, prints what was added or updated and writes the vault back.
static int Sync(string kind, string entryFile, string vaultFile)
{
    // Enums are read and written by name, and null properties are left out when the vault is
    // written back.
    var options = new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Converters = { new JsonStringEnumConverter() } };
    var entry = JsonSerializer.Deserialize<Connection>(File.ReadAllText(entryFile), options);
    // A missing vault file starts an empty vault, which this run then creates.
    var vault = File.Exists(vaultFile) ? JsonSerializer.Deserialize<List<Connection>>(File.ReadAllText(vaultFile), options) : new List<Connection>();
    var context = new ConsoleContext(Console.Out);
    // An unknown kind throws ArgumentException, which ends the program instead of returning an
    // exit code.
    SynchronizerBase synchronizer = kind switch
    {
        "keepass" => new KeePassXmlSynchronizer(context),
        "ec2" => new EC2Synchronizer(context),
        "jamf" => new JamfSynchronizer(context),
        "lansweeper" => new LansweeperSynchronizer(context),
        _ => throw new ArgumentException("unknown synchronizer " + kind)
    };

    // IDs are taken before the sync, so matched entries, which Synchronize returns as the stored
    // objects, print as "updated".
    var existing = vault.Select(c => c.ID).ToHashSet();
    var changed = synchronizer.Synchronize(entry, vault);
    // Null only when the synchronizer refuses the entry; the vault file is then not rewritten.
    if (changed == null)
    {
        Console.Error.WriteLine("the sync entry was refused");
        return 1;
    }
    foreach (var c in changed)
    {
        Console.WriteLine($"{(existing.Contains(c.ID) ? "updated" : "added")}: {c.ConnectionType} {c.Group}\\{c.Name} host={c.Host} user={c.HostUserName} url={c.Url} id={c.SyncID} tags={c.MetaInformation.Keywords} inventory={c.MetaInformation.InventoryManagementUrl}");
    }
    // The vault list already holds the added entries, because Synchronize appends them to it.
    File.WriteAllText(vaultFile, JsonSerializer.Serialize(vault, options));
    return 0;
}

// Plays the native engine's part: sends RDMProxy the selectors that the engine sends.
static void Rdp()
{
    var proxy = new RDMProxy();
    proxy.AuthenticateCallback = (ref string username, ref string password, ref string domain) =>
    {
        username = "alice";
        password = "secret";
        domain = "CORP";
        return true;
    };
    // SendMessage finds the method exported under this selector and converts the three empty
    // strings to its parameter types.
    Console.WriteLine("authentication: " + Messaging.SendMessage(proxy, "onAuthenticationWithUsername:withPassword:withDomain:", "", "", ""));

    // A 2x2 cursor of four bytes a pixel, written where the engine writes it.
    long cursorId = Environment.ProcessId;
    File.WriteAllBytes("/dev/shm/" + cursorId, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
    proxy.NewCursorCallback = (id, data, x, y, w, h, hotX, hotY) =>
    {
        // 2 × 2 × 4 gives 16 bytes, the size of the file written above.
        var pixels = new byte[w * h * 4];
        Marshal.Copy(data, pixels, 0, pixels.Length);
        Console.WriteLine($"new cursor {id}: {w}x{h}, hot spot {hotX},{hotY}, pixels {Convert.ToHexString(pixels)}");
    };
    // The arguments in order are id, data pointer 0, x 0, y 0, width 2, height 2 and hot spot 1,1;
    // SendMessage converts each with Convert.ChangeType to the parameter's type.
    Messaging.SendMessage(proxy, "onNewCursorWithId:withData:withX:withY:withW:withH:withHotX:withHotY:", cursorId, 0L, 0, 0, 2, 2, 1, 1);
    File.Delete("/dev/shm/" + cursorId);

    Console.WriteLine("certificate with no handler: " + Messaging.SendMessage(proxy, "onVerifyCertificateWithSubject:withIssuer:withFingerprint:", "CN=host", "CN=ca", "00:11"));

    var credential = new ServerCredential("host.example", "CORP", "alice", "secret");
    credential.AddObserver("password", (oldValue, newValue) => Console.WriteLine($"password changed: {oldValue} -> {newValue}"));
    credential.Password = "changed";
    // ValueForKey looks properties up by their [Export] selector, so the keys are the exported
    // names, and an unknown key throws KeyNotFoundException.
    Console.WriteLine($"credential: {credential.ValueForKey(new NSString("serverHostname"))} {credential.ValueForKey(new NSString("domain"))}\\{credential.ValueForKey(new NSString("username"))}");
    var drive = new ServerDrive("share", "/tmp");
    Console.WriteLine($"drive: {drive.ValueForKey(new NSString("name"))} = {drive.ValueForKey(new NSString("path"))}");

    var exception = new RdpIpcException(new NSException("NSInvalidArgumentException", "unrecognized selector", new[] { "0 engine 0x10 -[Client start]" }));
    Console.WriteLine("exception: " + exception.Message);
    Console.WriteLine("stack trace: " + exception.StackTrace);
}
