using Microsoft.Web.WebView2.WinForms;
using RealSonde.Models;

namespace RealSonde.Tests;

/// <summary>The map through the WebView2 stand-in: what MainForm tells the page and what the page tells back.</summary>
public class MapTests
{
    [Fact]
    public void RightClickOnTheMapSetsTheStationAndARetuneClearsThePrediction()
    {
        Files.ResetSettings();
        Ui.RunMainForm(form =>
        {
            Ui.Pump(() => Ui.Field<bool>(form, "_mapReady"), what: "the map");
            var web = Ui.Field<WebView2>(form, "_web");
            Ui.Call(form, "ShowPacket", new SondePacket("M1234567", 5, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, 47.5, 19.1, 12000,
                null, null, null, null, null, null, null, null, 403.5, null));
            Assert.Equal("–", Ui.Find<Label>(form, "lblDistanceValue").Text);

            web.CoreWebView2!.PostMessageFromPage("""{"type":"contextmenu","lat":47.43,"lon":19.18}""");
            Ui.Field<ToolStripMenuItem>(form, "menuSetStationPosition").PerformClick();
            Ui.Field<ContextMenuStrip>(form, "stationContextMenu").Close();

            var saved = AppSettingsStore.Load();
            Assert.Equal(47.43, saved.StationLat);
            Assert.Equal(19.18, saved.StationLon);
            var expected = Geo.Between(47.43, 19.18, 0, 47.5, 19.1, 12000).DistanceKm;
            Assert.Equal(expected.ToString("F1", System.Globalization.CultureInfo.InvariantCulture), Ui.Find<Label>(form, "lblDistanceValue").Text);
            Assert.Contains("window.setStation({\"lat\":47.43,\"lon\":19.18});", web.ExecutedScripts);

            Ui.Find<FrequencyUpDown>(form, "numFrequency").Value = 402.5m;
            Assert.Equal("window.clearPrediction();", web.ExecutedScripts.Last());
        });
    }
}
