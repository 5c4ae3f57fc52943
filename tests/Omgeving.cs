using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

// The services share their files in ApplicationData, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolteLor.Tests;

/// <summary>
/// Points ApplicationData (XDG_CONFIG_HOME on Linux) at a fresh temporary folder before any
/// service reads its paths, and the licence server at a closed port on this machine.
/// </summary>
internal static class Omgeving
{
    [ModuleInitializer]
    internal static void Zet()
    {
        string map = Path.Combine(Path.GetTempPath(), "SolteLorTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(map);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", map);

        // A port that was free a moment ago: nothing listens there, so a connection is refused.
        var luisteraar = new TcpListener(IPAddress.Loopback, 0);
        luisteraar.Start();
        int poort = ((IPEndPoint)luisteraar.LocalEndpoint).Port;
        luisteraar.Stop();
        Environment.SetEnvironmentVariable("LICENTIESERVER_URL", $"http://127.0.0.1:{poort}/controleer.php");
    }
}
