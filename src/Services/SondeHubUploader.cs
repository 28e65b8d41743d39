using System.Globalization;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using RealSonde.Models;

namespace RealSonde.Services;

/// <summary>
/// Uploads decoded packets to SondeHub's telemetry API in gzip-compressed batches, off the UI
/// thread, and reports the station to the listener API when uploads start or its details change.
/// </summary>
internal sealed class SondeHubUploader : IAsyncDisposable
{
    private static readonly TimeSpan UploadInterval = TimeSpan.FromSeconds(5);
    /// <summary>Packets kept while the server can't be reached; the oldest go first beyond it.</summary>
    private const int MaximumQueued = 1000;

    private readonly HttpClient _http = new() { BaseAddress = ApiBase, Timeout = TimeSpan.FromSeconds(20) };
    private readonly object _lock = new();
    private readonly List<Dictionary<string, object?>> _queue = new();
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _loop;
    private AppSettings _settings;
    private bool _listenerDue;

    /// <summary>SondeHub's public API, unless SONDEHUB_API_URL names another one.</summary>
    internal static Uri ApiBase
    {
        get
        {
            var configured = Environment.GetEnvironmentVariable("SONDEHUB_API_URL");
            var address = string.IsNullOrWhiteSpace(configured) ? "https://api.v2.sondehub.org/" : configured!;
            return new Uri(address.EndsWith("/", StringComparison.Ordinal) ? address : address + "/");
        }
    }

    public event Action<string>? StatusChanged;
    public event Action? ServerRejected;

    public SondeHubUploader(AppSettings settings)
    {
        _http.DefaultRequestHeaders.UserAgent.ParseAdd(AppInfo.SondeHubSoftwareName.Replace(" ", "") + "/" + AppInfo.Version);
        _settings = settings.Copy();
        _listenerDue = Enabled(_settings);
        _loop = Task.Run(() => RunAsync(_stop.Token));
    }

    private static bool Enabled(AppSettings s) => s.UploadEnabled && !string.IsNullOrWhiteSpace(s.Callsign);

    public void UpdateSettings(AppSettings settings)
    {
        lock (_lock)
        {
            var old = _settings;
            _settings = settings.Copy();
            if (!Enabled(_settings))
            {
                _queue.Clear();
                _listenerDue = false;
                return;
            }
            if (!Enabled(old) || old.Callsign != _settings.Callsign || old.StationLat != _settings.StationLat ||
                old.StationLon != _settings.StationLon || old.StationAltitude != _settings.StationAltitude ||
                old.Antenna != _settings.Antenna || old.Radio != _settings.Radio)
                _listenerDue = true;
        }
    }

    public void Enqueue(SondePacket packet)
    {
        lock (_lock)
        {
            if (!Enabled(_settings)) return;
            _queue.Add(Telemetry(packet, _settings));
            if (_queue.Count > MaximumQueued) _queue.RemoveRange(0, _queue.Count - MaximumQueued);
        }
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        try { await _loop.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        // What is still queued gets one last try before the program closes.
        await FlushAsync(CancellationToken.None).ConfigureAwait(false);
        _http.Dispose();
        _stop.Dispose();
    }

    private async Task RunAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await FlushAsync(token).ConfigureAwait(false);
            try { await Task.Delay(UploadInterval, token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    private async Task FlushAsync(CancellationToken token)
    {
        Dictionary<string, object?>? listener = null;
        List<Dictionary<string, object?>> batch;
        lock (_lock)
        {
            if (_listenerDue) { listener = Listener(_settings); _listenerDue = false; }
            batch = new List<Dictionary<string, object?>>(_queue);
            _queue.Clear();
        }
        if (listener is not null && !await PutAsync("listeners", listener, token).ConfigureAwait(false))
            lock (_lock) _listenerDue = Enabled(_settings);
        if (batch.Count == 0) return;
        if (!await PutAsync("sondes/telemetry", batch, token).ConfigureAwait(false))
        {
            lock (_lock)
            {
                // Put back in front of what came meanwhile, unless the upload was switched off.
                if (!Enabled(_settings)) return;
                _queue.InsertRange(0, batch);
                if (_queue.Count > MaximumQueued) _queue.RemoveRange(0, _queue.Count - MaximumQueued);
            }
        }
    }

    /// <summary>
    /// True when the server took it, or refused it (4xx: sending it again would not help); false
    /// when it should be tried again later.
    /// </summary>
    private async Task<bool> PutAsync(string path, object body, CancellationToken token)
    {
        try
        {
            using var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionLevel.Optimal, leaveOpen: true))
                JsonSerializer.Serialize(gzip, body);
            using var content = new ByteArrayContent(compressed.ToArray());
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            content.Headers.ContentEncoding.Add("gzip");
            using var request = new HttpRequestMessage(HttpMethod.Put, path) { Content = content };
            using var response = await _http.SendAsync(request, token).ConfigureAwait(false);
            int code = (int)response.StatusCode;
            if (code is >= 400 and < 500)
            {
                var reason = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Trim();
                StatusChanged?.Invoke(Localization.T("A SondeHub elutasította a feltöltést, a feltöltés kikapcsolva: ",
                    "SondeHub rejected the upload, upload switched off: ") + code.ToString(CultureInfo.InvariantCulture) + " " + reason);
                ServerRejected?.Invoke();
                return true;
            }
            if (response.IsSuccessStatusCode) return true;
            ReportRetry(code.ToString(CultureInfo.InvariantCulture));
            return false;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            if (!token.IsCancellationRequested) ReportRetry(ex.Message);
            return false;
        }
    }

    private void ReportRetry(string detail) =>
        StatusChanged?.Invoke(Localization.T("SondeHub-feltöltési hiba, újrapróbálás később: ", "SondeHub upload error, will retry: ") + detail);

    private static Dictionary<string, object?> Station(AppSettings s)
    {
        var station = new Dictionary<string, object?>
        {
            ["software_name"] = AppInfo.SondeHubSoftwareName,
            ["software_version"] = AppInfo.Version,
            ["uploader_callsign"] = s.Callsign,
            ["uploader_antenna"] = s.Antenna,
        };
        if (s.HasStation)
            station["uploader_position"] = new[] { s.StationLat!.Value, s.StationLon!.Value, s.StationAltitude };
        return station;
    }

    private static Dictionary<string, object?> Listener(AppSettings s)
    {
        var listener = Station(s);
        listener["uploader_radio"] = s.Radio;
        listener["mobile"] = false;
        return listener;
    }

    private static Dictionary<string, object?> Telemetry(SondePacket p, AppSettings s)
    {
        var t = Station(s);
        t["time_received"] = p.Received.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        t["manufacturer"] = "Vaisala";
        t["type"] = "RS41";
        if (!string.IsNullOrWhiteSpace(p.Subtype)) t["subtype"] = p.Subtype;
        t["serial"] = p.Id;
        t["frame"] = p.Frame;
        t["datetime"] = p.GpsTime.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        t["lat"] = p.Lat;
        t["lon"] = p.Lon;
        t["alt"] = p.Alt;
        void Optional(string key, double? value) { if (value is { } v && double.IsFinite(v)) t[key] = v; }
        Optional("temp", p.Temp);
        Optional("humidity", p.Humidity);
        Optional("pressure", p.Pressure);
        Optional("vel_h", p.VelH);
        Optional("vel_v", p.VelV);
        Optional("heading", p.Heading);
        Optional("batt", p.Batt);
        if (p.Sats is { } sats) t["sats"] = sats;
        t["frequency"] = p.FrequencyMHz;
        if (p.TimeReference is { } reference) t["ref_datetime"] = reference;
        // The position always comes from the sonde's GPS receiver.
        t["ref_position"] = "GPS";
        return t;
    }
}
