/*
 * Turns one JSON decoder line into an immutable SondePacket, or null when it is not an acceptable
 * RS41 frame. FromDecoderLine rejects the frame over its type, encryption flag, identifier,
 * timestamp, position or frame number. It then reads the optional telemetry through GetNumber,
 * which nulls an out-of-range reading instead of dropping the whole frame.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RealSonde.Models;

public sealed record SondePacket(
    string Id,
    int Frame,
    DateTimeOffset GpsTime,
    DateTimeOffset Received,
    double Lat,
    double Lon,
    double Alt,
    double? Temp,
    double? Humidity,
    double? Pressure,
    double? VelH,
    double? VelV,
    double? Heading,
    double? Batt,
    int? Sats,
    double FrequencyMHz,
    string? Subtype)
{
    /// <summary>
    /// Set to the same instant as GpsTime by FromDecoderLine.
    /// </summary>
    public DateTimeOffset? SondeTime { get; init; }
    public string? TimeReference { get; init; }

    /// <summary>Egy radiosonde_auto_rx decoder-sor SondePacket-té alakítása; null, ha nem frame vagy hibás.</summary>
    public static SondePacket? FromDecoderLine(string json, double tunedMHz)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object || GetString(root, "type") != "RS41")
                return null;
            // Titkosított (encrypted) frame nem kezelt eset.
            if (root.TryGetProperty("encrypted", out var enc) &&
                enc.ValueKind == JsonValueKind.True)
                return null;

            // Falls back from "id" to "serial"; numeric values are ignored because GetString
            // accepts only JSON strings.
            var id = GetString(root, "id") ?? GetString(root, "serial") ?? "";
            var dt = GetString(root, "datetime");
            // Időzóna-jelölés is kell (Z vagy eltolás) — Unspecified/zóna nélküli idő
            // helyi időként parse-olódna, inkonzisztens forrásidővel.
            if (string.IsNullOrWhiteSpace(id) ||
                dt is null ||
                (!dt.EndsWith("Z", StringComparison.OrdinalIgnoreCase) &&
                 !Regex.IsMatch(dt, @"[+-]\d{2}:?\d{2}$")) ||
                !DateTimeOffset.TryParse(dt, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                    out var gps) ||
                gps.Year < 2020 ||
                gps > DateTimeOffset.UtcNow.AddDays(1))
                return null;

            // Bounds are inclusive; a missing, non-numeric or out-of-range required field rejects
            // the frame.
            var lat = GetNumber(root, "lat", -90, 90);
            var lon = GetNumber(root, "lon", -180, 180);
            var alt = GetNumber(root, "alt", -500, 60000);
            var frame = GetNumber(root, "frame", 0, int.MaxValue);
            // A 0,0 position is rejected, and the frame must be whole, so 12.5 fails while 12.0
            // becomes 12.
            if (lat is null || lon is null || alt is null || frame is null ||
                (lat == 0 && lon == 0) || Math.Floor(frame.Value) != frame.Value)
                return null;

            // The value is divided by 1000, so 403500 becomes 403.5; if it is absent or outside
            // the range, the tuned frequency is used.
            var freqHz = GetNumber(root, "freq", 100_000, 1_000_000);
            var refTime = GetString(root, "ref_datetime");
            return new SondePacket(
                id.Trim(),
                (int)frame.Value,
                gps,
                DateTimeOffset.UtcNow,
                lat.Value, lon.Value, alt.Value,
                GetNumber(root, "temp", -150, 85),
                GetNumber(root, "humidity", 0, 100),
                GetNumber(root, "pressure", 0, 1200),
                GetNumber(root, "vel_h", 0, 250),
                GetNumber(root, "vel_v", -200, 200),
                GetNumber(root, "heading", 0, 360),
                GetNumber(root, "batt", 0, 25),
                GetNumber(root, "sats", 0, 64) is { } s ? (int)s : null,
                freqHz is not null ? freqHz.Value / 1000.0 : tunedMHz,
                GetString(root, "subtype"))
            {
                // The reference is kept only when it is exactly "GPS" or "UTC"; any other text
                // becomes null.
                SondeTime = gps,
                TimeReference = refTime is "GPS" or "UTC" ? refTime : null,
            };
        }
        catch (JsonException)
        {
            return null; // nem érvényes JSON → nem frame
        }
    }

    private static string? GetString(JsonElement obj, string key) =>
        obj.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString()
            : null;

    /// <summary>
    /// Accepts a JSON number or a numeric string, so both 12.5 and "12.5" give 12.5, while true,
    /// "abc" or humidity 101 give null.
    /// </summary>
    private static double? GetNumber(JsonElement obj, string key, double min, double max)
    {
        if (!obj.TryGetProperty(key, out var v))
            return null;

        if (v.ValueKind != JsonValueKind.Number || !v.TryGetDouble(out var d))
        {
            if (v.ValueKind != JsonValueKind.String ||
                !double.TryParse(v.GetString(),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return null;
        }

        return double.IsFinite(d) && d >= min && d <= max ? d : null;
    }
}
