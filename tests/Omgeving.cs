using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The services share their files in ApplicationData, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolteLor.Tests;

/// <summary>
/// Points ApplicationData (XDG_CONFIG_HOME on Linux) at a fresh temporary folder before any
/// service reads its paths.
/// </summary>
internal static class Omgeving
{
    [ModuleInitializer]
    internal static void Zet()
    {
        string map = Path.Combine(Path.GetTempPath(), "SolteLorTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(map);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", map);
    }
}
