/*
 * Tests SondeHub upload and prediction against a local server. SondeHubStandIn starts
 * stubs/sondehub/server.py with python3, points SONDEHUB_API_URL at it and reads back what was
 * posted. Through IClassFixture, xUnit creates one SondeHubStandIn for the SondeHubTests class and
 * disposes it afterwards, so both tests share one server and its collected telemetry. The first
 * test feeds packets to the main window's private ShowPacket; the second uploads through
 * SondeHubUploader and then asks SondeHubPredictionService for a prediction.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using RealSonde.Models;
using RealSonde.Services;

namespace RealSonde.Tests;

/// <summary>Starts the SondeHub stand-in on a free port of this machine and points the program at it.</summary>
public sealed class SondeHubStandIn : IDisposable
{
    private readonly Process _server;
    /// <summary>
    /// Read before the constructor changes the variable, so Dispose can put it back; setting it to
    /// null removes it.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("SONDEHUB_API_URL");

    public SondeHubStandIn()
    {
        // Walks up from the test output folder one directory at a time until the server script is
        // found.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "sondehub", "server.py"))) root = Path.GetDirectoryName(root)!;
        // -u keeps Python's output unbuffered so the address line arrives at once, and port 0 lets
        // the server pick a free port.
        _server = Process.Start(new ProcessStartInfo("python3", "-u \"" + Path.Combine(root, "stubs", "sondehub", "server.py") + "\" 0")
        { RedirectStandardOutput = true, UseShellExecute = false })!;
        // "SondeHub stand-in on http://127.0.0.1:PORT/"
        Address = _server.StandardOutput.ReadLine()!.Split(' ').Last();
        Environment.SetEnvironmentVariable("SONDEHUB_API_URL", Address);
    }

    public string Address { get; }

    public JsonElement Uploaded()
    {
        using var http = new HttpClient();
        // Returns everything the server has received so far; Clone gives an element independent of
        // the parsed document.
        return JsonDocument.Parse(http.GetStringAsync(Address + "sondes/telemetry").Result).RootElement.Clone();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SONDEHUB_API_URL", _previous);
        _server.Kill();
        _server.Dispose();
    }
}

public class SondeHubTests : IClassFixture<SondeHubStandIn>
{
    private readonly SondeHubStandIn _sondeHub;

    public SondeHubTests(SondeHubStandIn sondeHub) => _sondeHub = sondeHub;

    /// <summary>
    /// The first time argument is the GPS time under test, and the upload is expected to carry
    /// frame, temperature -40.5 and frequency 403.5 from these arguments.
    /// </summary>
    private static SondePacket Packet(string id, int frame, DateTimeOffset time, double velV = 5) =>
        new(id, frame, time, DateTimeOffset.UtcNow, 47.5, 19.1, 12000, -40.5, 42, 190.5, 10, velV, 90, 2.9, 8, 403.5, null)
        { TimeReference = "GPS" };

    [Fact]
    public void ShownPacketsAreUploadedWithTheStationAndARefusalSwitchesTheUploadOff()
    {
        Files.ResetSettings("""{ "Callsign": "HA1TEST", "UploadEnabled": true, "StationLat": 47.43, "StationLon": 19.18, "Antenna": "Yagi" }""");
        Ui.RunMainForm(form =>
        {
            // ShowPacket is private and called by reflection; the upload happens off the UI
            // thread, so Pump keeps messages flowing while it polls the server for up to 15 s.
            Ui.Call(form, "ShowPacket", Packet("U1234567", 7, DateTimeOffset.UtcNow));
            Ui.Pump(() => _sondeHub.Uploaded().GetProperty("telemetry").TryGetProperty("U1234567", out _), 15000, "the upload");
            var sent = _sondeHub.Uploaded().GetProperty("telemetry").GetProperty("U1234567")[0];
            Assert.Equal("HA1TEST", sent.GetProperty("uploader_callsign").GetString());
            Assert.Equal(47.43, sent.GetProperty("uploader_position")[0].GetDouble());
            Assert.Equal("Yagi", sent.GetProperty("uploader_antenna").GetString());
            Assert.Equal("RS41", sent.GetProperty("type").GetString());
            Assert.Equal(7, sent.GetProperty("frame").GetInt32());
            Assert.Equal(-40.5, sent.GetProperty("temp").GetDouble());
            Assert.Equal(403.5, sent.GetProperty("frequency").GetDouble());
            // The station itself is also posted as a listener keyed by its callsign.
            Assert.Equal("HA1TEST", _sondeHub.Uploaded().GetProperty("listeners").GetProperty("HA1TEST").GetProperty("uploader_callsign").GetString());

            // A GPS time years away from reception is refused: the upload switches off and is saved so.
            var upload = Ui.Find<MiniSwitch>(form, "swUpload");
            // A fixed past GPS time far from the reception time makes the server refuse the
            // packet.
            Ui.Call(form, "ShowPacket", Packet("U1234567", 8, new DateTimeOffset(2021, 1, 1, 0, 0, 0, TimeSpan.Zero)));
            Ui.Pump(() => !upload.Checked, 15000, "the upload switched off");
            // The switch-off is saved, so the settings file now holds UploadEnabled false.
            Assert.Contains("\"UploadEnabled\": false", File.ReadAllText(Files.Settings));
            Assert.Contains("SondeHub", Ui.Find<Label>(form, "lblStatus").Text);
        });
    }

    [Fact]
    public async Task PredictionFollowsTheSondesTelemetry()
    {
        var uploader = new SondeHubUploader(new AppSettings { Callsign = "HA1TEST", UploadEnabled = true });
        uploader.Enqueue(Packet("P1234567", 1, DateTimeOffset.UtcNow));
        // Awaiting DisposeAsync is what the test relies on to have the queued packet sent before
        // the prediction is requested.
        await uploader.DisposeAsync();
        using var predictions = new SondeHubPredictionService();

        var prediction = await predictions.GetAsync("P1234567", CancellationToken.None);

        Assert.NotNull(prediction);
        Assert.Equal("P1234567", prediction!.Id);
        Assert.True(prediction.Points.Count > 10);
        // The path starts at the packet's latitude, bursts at 30000 m and lands at 0 m; with
        // heading 90 the landing lies east of the burst.
        Assert.Equal(47.5, prediction.Points[0].Lat, 3);
        Assert.Equal(30000, prediction.PredictedBurst!.Alt, 0);
        Assert.Equal(0, prediction.Landing.Alt, 0);
        Assert.True(prediction.Landing.Lon > prediction.PredictedBurst.Lon, "drifts east with heading 90°");
        // An id the server has no telemetry for yields null.
        Assert.Null(await predictions.GetAsync("X0000000", CancellationToken.None));
    }
}
