using System.Net.Http;
using System.Text.Json;

namespace RealSonde.Services;

public sealed record PredictionPoint(double Lat, double Lon, double Alt);

/// <summary>A sonde's predicted path; Landing is its last point, PredictedBurst its highest while ascending.</summary>
public sealed record SondePrediction(string Id, IReadOnlyList<PredictionPoint> Points, PredictionPoint? PredictedBurst, PredictionPoint Landing);

/// <summary>Fetches a sonde's flight prediction from SondeHub's predictions API.</summary>
internal sealed class SondeHubPredictionService : IDisposable
{
    private readonly HttpClient _http = new() { BaseAddress = SondeHubUploader.ApiBase, Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>The prediction for this serial; null when SondeHub has none.</summary>
    public async Task<SondePrediction?> GetAsync(string id, CancellationToken cancellationToken)
    {
        using var response = await _http.GetAsync("predictions?vehicles=" + Uri.EscapeDataString(id), cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
            using var doc = JsonDocument.Parse(text);
            if (doc.RootElement.ValueKind != JsonValueKind.Array) return null;
            foreach (var entry in doc.RootElement.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object ||
                    !entry.TryGetProperty("vehicle", out var vehicle) ||
                    !string.Equals(vehicle.GetString(), id, StringComparison.OrdinalIgnoreCase) ||
                    !entry.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.String)
                    continue;
                // The path comes as JSON text inside the entry: time, lat, lon, alt per point.
                using var path = JsonDocument.Parse(data.GetString()!);
                var points = path.RootElement.EnumerateArray()
                    .Select(p => new PredictionPoint(p.GetProperty("lat").GetDouble(), p.GetProperty("lon").GetDouble(),
                        p.GetProperty("alt").GetDouble()))
                    .ToList();
                if (points.Count == 0) return null;
                bool descending = entry.TryGetProperty("descending", out var d) && d.ValueKind == JsonValueKind.True;
                var burst = descending ? null : points.OrderByDescending(p => p.Alt).First();
                return new SondePrediction(id, points, burst, points[points.Count - 1]);
            }
            return null;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or KeyNotFoundException)
        {
            throw new IOException(Localization.T("Hibás SondeHub-előrejelzés: ", "Invalid SondeHub prediction: ") + ex.Message, ex);
        }
    }

    public void Dispose() => _http.Dispose();
}
