using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Runs one of the Python stand-ins in stubs/ on a free loopback port, with a data file of example/,
/// until disposed.
/// </summary>
public class StandIn : IDisposable
{
    readonly Process process;

    public StandIn(string script, string exampleData)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        process = Process.Start(new ProcessStartInfo("python3", $"{Path.Combine(root, "stubs", script)} {Port} {Path.Combine(root, "example", exampleData)}") { RedirectStandardOutput = true });
        if (process.StandardOutput.ReadLine() != "ready")
        {
            throw new InvalidOperationException(script + " did not start");
        }
    }

    public int Port { get; }

    public string Url => $"http://127.0.0.1:{Port}";

    public void Dispose() => process.Kill(true);
}
