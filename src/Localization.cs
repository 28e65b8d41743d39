namespace RealSonde;

/// <summary>
/// Small helper for choosing between the Hungarian and English text of a UI string.
/// </summary>
internal static class Localization
{
    public static string CurrentLanguage { get; set; } = "hu";

    public static bool English => CurrentLanguage == "en";

    /// <summary>
    /// Only an exact, case-sensitive "en" gives English; any other value, null included, gives
    /// Hungarian.
    /// </summary>
    public static string For(string language, string hungarian, string english)
        => language == "en" ? english : hungarian;

    public static string T(string hungarian, string english) => For(CurrentLanguage, hungarian, english);
}
