/*
 * Holds the receiver, station, upload and e-mail alert settings and keeps them as JSON under the
 * user's roaming application-data folder. Load accepts either a snake_case key layout, recognised
 * by a "frequency" key, or the layout written by serializing this class. Both results go through
 * Validate, and read or parse failures fall back to a default instance. Save always writes the
 * class layout, so a file saved once is read through the deserializer path afterwards. The SMTP
 * password is kept only as Base64 of DPAPI-protected bytes, which StoreSmtpPassword sets and
 * ReadSmtpPassword reverses.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RealSonde.Models;

public sealed class AppSettings
{
    public decimal FrequencyMHz { get; set; } = 403.500m;
    public int DeviceIndex { get; set; } = 0;
    public int Ppm { get; set; } = 0;
    public string Gain { get; set; } = "auto";
    public string Callsign { get; set; } = "";
    public double? StationLat { get; set; }
    public double? StationLon { get; set; }
    public double StationAltitude { get; set; }
    public string Antenna { get; set; } = "";
    public string Radio { get; set; } = "RTL-SDR";
    public bool UploadEnabled { get; set; }
    public string Language { get; set; } = "hu";
    public string Email { get; set; } = "";
    public decimal AlertDistanceKm { get; set; } = 200m;
    public bool EmailEnabled { get; set; }
    public string SmtpServer { get; set; } = "";
    public int SmtpPort { get; set; } = 465;
    public string SmtpUsername { get; set; } = "";
    /// <summary>
    /// Base64 of DPAPI-protected UTF-8 bytes, or empty when no password is set; write it only
    /// through StoreSmtpPassword so ReadSmtpPassword can reverse it.
    /// </summary>
    public string SmtpPasswordProtected { get; set; } = "";

    /// <summary>
    /// Derived from the coordinates and left out of the JSON, so it can never disagree with them in
    /// a saved file.
    /// </summary>
    [JsonIgnore]
    public bool HasStation => StationLat is not null && StationLon is not null;

    /// <summary>
    /// Every property is a value type or an immutable string, so editing the copy never changes the
    /// original.
    /// </summary>
    public AppSettings Copy() => (AppSettings)MemberwiseClone();
}

public static class AppSettingsStore
{
    public static string ReadSmtpPassword(AppSettings cfg)
    {
        if (string.IsNullOrEmpty(cfg.SmtpPasswordProtected)) return "";
        // A value that is not valid Base64, or one protected by another Windows user, throws here;
        // nothing in this method catches it.
        var protectedBytes = Convert.FromBase64String(cfg.SmtpPasswordProtected);
        var raw = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
        // The decrypted bytes are wiped even if decoding throws, so only the returned string keeps
        // the plaintext.
        try { return System.Text.Encoding.UTF8.GetString(raw); }
        finally { CryptographicOperations.ZeroMemory(raw); }
    }

    public static void StoreSmtpPassword(AppSettings cfg, string password)
    {
        // An empty password clears the stored value instead of protecting zero bytes, and
        // ReadSmtpPassword then returns "".
        if (string.IsNullOrEmpty(password)) { cfg.SmtpPasswordProtected = ""; return; }
        var raw = System.Text.Encoding.UTF8.GetBytes(password);
        try
        {
            // CurrentUser scope ties the ciphertext to this Windows account, so a copied settings
            // file cannot be decrypted by another user.
            var protectedBytes = ProtectedData.Protect(raw, null, DataProtectionScope.CurrentUser);
            cfg.SmtpPasswordProtected = Convert.ToBase64String(protectedBytes);
        }
        finally { CryptographicOperations.ZeroMemory(raw); }
    }

    /// <summary>
    /// For example, C:\Users\&lt;name&gt;\AppData\Roaming\RealSonde\settings.json on a typical
    /// Windows profile.
    /// </summary>
    private static string ConfigFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RealSonde", "settings.json");

    /// <summary>
    /// Only I/O, access and JSON errors are caught; any other exception reaches the caller.
    /// </summary>
    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(ConfigFile))
            {
                var raw = File.ReadAllText(ConfigFile);
                using var doc = JsonDocument.Parse(raw);

                // Régi formátum (Python-os dict): "frequency" kulccsal indul.
                if (doc.RootElement.TryGetProperty("frequency", out _))
                {
                    // Old keys are mapped one by one, and a missing or unparsable key takes the
                    // same default as the class. The language and the protected password are not
                    // read on this path, so they keep "hu" and "".
                    var root = doc.RootElement;
                    var cfg = new AppSettings
                    {
                        FrequencyMHz = (decimal)(OldNum(root, "frequency") ?? 403.5),
                        DeviceIndex = (int)(OldNum(root, "device") ?? 0),
                        Ppm = (int)(OldNum(root, "ppm") ?? 0),
                        Gain = OldString(root, "gain") ?? "auto",
                        StationLat = OldNum(root, "station_lat"),
                        StationLon = OldNum(root, "station_lon"),
                        StationAltitude = OldNum(root, "station_alt") ?? 0,
                        Callsign = OldString(root, "callsign") ?? "",
                        Antenna = OldString(root, "antenna") ?? "",
                        Radio = OldString(root, "radio") ?? "RTL-SDR",
                        UploadEnabled = OldBool(root, "upload"),
                        Email = OldString(root, "email") ?? "",
                        AlertDistanceKm = (decimal)(OldNum(root, "alert_km") ?? 200),
                        EmailEnabled = OldBool(root, "alert_enabled"),
                        SmtpServer = OldString(root, "smtp_host") ?? "",
                        SmtpPort = (int)(OldNum(root, "smtp_port") ?? 465),
                        SmtpUsername = OldString(root, "smtp_user") ?? "",
                    };
                    return Validate(cfg);
                }
                // Property names are matched exactly as the class spells them, and a file holding
                // only the literal null deserializes to null and falls through to the defaults.
                var loaded = JsonSerializer.Deserialize<AppSettings>(raw);
                if (loaded is not null) return Validate(loaded);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // fallback defaults below
        }
        return new AppSettings();
    }

    // Bármely betöltési útvonalon lefut: a számok tartománya is érvényesül.
    private static AppSettings Validate(AppSettings cfg)
    {
        // Values outside 400–406 MHz are reset, e.g. 432.0 becomes 403.500.
        if (cfg.FrequencyMHz < 400m || cfg.FrequencyMHz > 406m)
            cfg.FrequencyMHz = 403.500m;
        if (cfg.StationLat is { } lat && (lat < -90 || lat > 90)) cfg.StationLat = null;
        if (cfg.StationLon is { } lon && (lon < -180 || lon > 180)) cfg.StationLon = null;
        // Keeps the pair all-or-nothing, e.g. lat 47.5 with lon 200 first loses lon, then lat too,
        // so HasStation is false.
        if (cfg.StationLat is null != (cfg.StationLon is null))
            cfg.StationLat = cfg.StationLon = null;
        // Upload is forced off without a callsign, even when the file enables it.
        if (string.IsNullOrWhiteSpace(cfg.Callsign))
            cfg.UploadEnabled = false;
        // A JSON null for a string property overrides the initializer, so the string defaults are
        // restored here.
        cfg.Radio ??= "RTL-SDR";
        // Any value other than "en", null included, becomes "hu".
        if (cfg.Language != "en") cfg.Language = "hu";
        cfg.Antenna ??= "";
        // Port 587 is mapped to 465, and any port outside 1–65535 also becomes 465.
        if (cfg.SmtpPort == 587) cfg.SmtpPort = 465;
        if (cfg.SmtpPort is < 1 or > 65535) cfg.SmtpPort = 465;
        // Clamping keeps the nearest bound, e.g. a ppm of 200 becomes 150 and a device index of -3
        // becomes 0.
        cfg.DeviceIndex = Math.Clamp(cfg.DeviceIndex, 0, 15);
        cfg.Ppm = Math.Clamp(cfg.Ppm, -150, 150);
        return cfg;
    }

    /// <summary>
    /// JsonElement.ToString returns the raw text of a number, so 403.5 and "403.5" both reach
    /// OldNum as the same string.
    /// </summary>
    private static string? OldString(JsonElement obj, string key) =>
        obj.TryGetProperty(key, out var v) && v.ValueKind != JsonValueKind.Null ? v.ToString() : null;

    /// <summary>
    /// NaN and infinities parse successfully but are rejected here, so they fall back to the
    /// caller's default.
    /// </summary>
    private static double? OldNum(JsonElement obj, string key)
    {
        if (!double.TryParse(OldString(obj, key),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var d)
            || !double.IsFinite(d))
            return null;
        return d;
    }

    /// <summary>
    /// Only a JSON true counts; "true", 1 or a missing key all read as false.
    /// </summary>
    private static bool OldBool(JsonElement obj, string key) =>
        obj.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;

    public static void Save(AppSettings cfg)
    {
        var file = ConfigFile;
        // CreateDirectory does nothing if the folder exists; any write error propagates, unlike
        // Load.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var json = JsonSerializer.Serialize(cfg, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(file, json);
    }
}
