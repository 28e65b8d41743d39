/*
 * Holds the application name and a version string read from an embedded text resource, which
 * together form the display name.
 */
using System.Text.RegularExpressions;

namespace RealSonde;

internal static class AppInfo
{
    public const string Name = "Real Sonde";
    public const string SondeHubSoftwareName = "Real Sonde";

    private static string ReadEmbeddedVersion()
    {
        using var stream = typeof(AppInfo).Assembly.GetManifestResourceStream("RealSonde.version.txt");
        if (stream == null) return "0.0";

        using var reader = new StreamReader(stream);
        var version = reader.ReadToEnd().Trim();
        // Accepts two to four dot-separated numeric parts, so "1.2.3" is kept while "1.2-beta" or
        // an empty resource falls back to "0.0".
        return Regex.IsMatch(version, @"^\d+\.\d+(?:\.\d+){0,2}$") ? version : "0.0";
    }

    /// <summary>
    /// Read once, when the class is first used.
    /// </summary>
    public static string Version { get; } = ReadEmbeddedVersion();

    public static string DisplayName => "Real Sonde v" + Version;
}
