using Microsoft.Web.WebView2.WinForms;
using RealSonde.Models;
using RealSonde.Services;

namespace RealSonde.Tests;

/// <summary>Reception from the program's start, with the rtlsdr stand-in playing the sonde stand-in's recording.</summary>
public class ReceiverTests
{
    [Fact]
    public void MainFormShowsTheSondeDrawsItAndLogsEachFrame()
    {
        Files.ResetSettings();
        Files.Play(Files.Frame(1, lat: null), Files.Frame(2), Files.Frame(3), Files.Frame(4, alt: 12100));
        var log = Path.Combine(Files.LocalFolder, "telemetry-" + DateTime.UtcNow.ToString("yyyyMMdd") + ".jsonl");
        if (File.Exists(log)) File.Delete(log);
        Ui.RunMainForm(form =>
        {
            Assert.Equal("Real Sonde v1.88", form.Text);
            var frame = Ui.Find<Label>(form, "lblFrameValue");
            // A frame without fix shows the sonde, its frame and battery, but no position.
            Ui.Pump(() => frame.Text == "1", what: "the status-only frame");
            Assert.Equal("S1234567", Ui.Find<Label>(form, "lblSondeId").Text);
            Assert.Equal("2.90", Ui.Find<Label>(form, "lblBatteryValue").Text);
            Assert.Equal("–", Ui.Find<Label>(form, "lblAltitudeValue").Text);
            Ui.Pump(() => frame.Text == "4", what: "frame 4");
            Assert.Equal("12100", Ui.Find<Label>(form, "lblAltitudeValue").Text);
            Assert.Equal("4", Ui.Find<Label>(form, "lblReceivedFramesValue").Text);
            Assert.True(Ui.Find<SignalMeterBar>(form, "signalMeterBar").ValueDb > 10);
            var web = Ui.Field<WebView2>(form, "_web");
            Assert.Contains(web.ExecutedScripts, s => s.StartsWith("window.updateSonde(") && s.Contains("\"id\":\"S1234567\"") &&
                                                       s.Contains("\"frame\":4") && s.Contains("\"lat\":47.") && s.Contains("\"lon\":19."));

            var lines = File.ReadAllLines(log);
            Assert.Equal(new[] { 2, 3, 4 }, lines.Select(l => System.Text.Json.JsonSerializer.Deserialize<SondePacket>(l)!.Frame));
            Assert.Contains("\"Id\":\"S1234567\"", lines[0]);
            Assert.Contains("\"Lat\":47.", lines[0]);
            // The same frame again adds nothing.
            Ui.Call(form, "SaveTelemetryJsonl", System.Text.Json.JsonSerializer.Deserialize<SondePacket>(lines[2]));
            Assert.Equal(3, File.ReadAllLines(log).Length);
        });
    }

    [Fact]
    public async Task ReceiverLosesTheSondeTunedAwayAndReportsAMissingStick()
    {
        Files.Play(Files.Frame(1), Files.Frame(2));
        Environment.SetEnvironmentVariable("RTLSDR_STANDIN_CENTER_HZ", "403700000");
        try
        {
            var receiver = new ReceiverService();
            int packets = 0;
            receiver.PacketReceived += _ => packets++;
            await receiver.RestartAsync(new AppSettings { FrequencyMHz = 403.55m });
            await Task.Delay(3000);
            await receiver.DisposeAsync();
            Assert.Equal(0, packets);

            var missing = await Assert.ThrowsAsync<IOException>(() => receiver.RestartAsync(new AppSettings { DeviceIndex = 1 }));
            Assert.Contains("#1", missing.Message);
        }
        finally { Environment.SetEnvironmentVariable("RTLSDR_STANDIN_CENTER_HZ", null); }
    }
}
