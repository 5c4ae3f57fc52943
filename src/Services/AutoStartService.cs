/*
 * Switches the app's start at login on or off by writing or removing one named value under the
 * current user's Run registry key. IsAan only checks whether that value exists. If the key cannot
 * be opened, each method silently does nothing.
 */
using System;
using Microsoft.Win32;

namespace SolteLor.Services;

/// <summary>
/// Laat Windows de app automatisch starten bij het inloggen.
/// Gebruikt de officiële Run-sleutel (per gebruiker, geen admin nodig).
/// </summary>
public static class AutoStartService
{
    private const string RunSleutel = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string WaardeNaam = "SolteLor";

    public static bool IsAan()
    {
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunSleutel);
        return key?.GetValue(WaardeNaam) != null;
    }

    public static void ZetAan()
    {
        string? pad = Environment.ProcessPath;
        // Without a known executable path, nothing is written.
        if (string.IsNullOrEmpty(pad)) return;

        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunSleutel, writable: true);
        // The path is quoted so that Windows can still start it when it contains spaces.
        key?.SetValue(WaardeNaam, $"\"{pad}\"");
    }

    public static void ZetUit()
    {
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunSleutel, writable: true);
        // Removing a value that is not there does not throw an error.
        key?.DeleteValue(WaardeNaam, throwOnMissingValue: false);
    }

    public static void Toepassen(bool aan)
    {
        if (aan) ZetAan(); else ZetUit();
    }
}
