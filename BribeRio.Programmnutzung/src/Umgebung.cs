using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace BribeRio.Programmnutzung;

/// <summary>
/// Angaben über Betriebssystem und Land dieses Rechners.
/// </summary>
public static class Umgebung
{
    /// <summary>
    /// Welches Windows auf diesem Rechner läuft.
    /// </summary>
    /// <returns>
    /// <c>"10"</c> oder <c>"11"</c> für Windows 10 und Windows 11, <c>"server"</c> für
    /// einen Windows-Server, sonst <c>"andere"</c>.
    /// </returns>
    public static string Windows()
    {
        // Off Windows, OSVersion describes another system, so its numbers are not compared.
        if (!OperatingSystem.IsWindows())
        {
            return "andere";
        }
        // Checked before the version because servers also report major version 10.
        if (IstServer())
        {
            return "server";
        }
        var version = Environment.OSVersion.Version;
        if (version.Major != 10)
        {
            return "andere";
        }
        // Windows 11 still reports major version 10; builds from 22000 on are Windows 11, so build
        // 19045 gives "10".
        return version.Build < 22000 ? "10" : "11";
    }

    // Ob es sich um einen Server handelt, steht in der Registry unter
    // »InstallationType«. Ist sie nicht lesbar, gilt der Rechner nicht als Server.
    private static bool IstServer()
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            var art = key?.GetValue("InstallationType") as string;
            // Prefix match, so "Server Core" also counts; a missing key or value gives false.
            return art is not null && art.StartsWith("Server", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (
            ex is System.Security.SecurityException
            or UnauthorizedAccessException
            or IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Die zwei Buchstaben des Landes, aus den Spracheinstellungen dieses Rechners.
    /// </summary>
    /// <returns>
    /// Landkennzeichen in Großbuchstaben, zum Beispiel <c>DE</c> oder <c>AT</c>; ist
    /// kein Land bestimmbar, <c>""</c>.
    /// </returns>
    public static string Land()
    {
        try
        {
            var land = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpperInvariant();
            // Only exactly two ASCII capitals pass; any other region name gives "".
            return land.Length == 2 && land.All(char.IsAsciiLetterUpper)
                ? land
                : "";
        }
        catch (Exception ex) when (
            ex is ArgumentException
            or InvalidOperationException
            or PlatformNotSupportedException)
        {
            return "";
        }
    }
}
