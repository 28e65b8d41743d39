using System.Reflection;
using Microsoft.Web.WebView2.WinForms;
using RealSonde.Models;

namespace RealSonde.Tests;

/// <summary>The main window's own jobs: start, exit, stations, frequency, language and help.</summary>
public class AppTests
{
    [Fact]
    public void ProgramStartsTheMainWindowAndExitClosesIt()
    {
        Files.ResetSettings();
        string title = "", menus = "";
        Ui.Run(() =>
        {
            Ui.OnForm<MainForm>(form =>
            {
                title = form.Text;
                menus = string.Join("/", form.MainMenuStrip!.Items.Cast<ToolStripItem>().Select(i => i.Text));
                Ui.Field<ToolStripMenuItem>(form, "menuExit").PerformClick();
            });
            // Returns once Exit has closed the main window.
            typeof(MainForm).Assembly.GetType("RealSonde.Program")!.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
        });
        Assert.Equal("Real Sonde v1.88", title);
        Assert.Equal("Fájl/Beállítások/Állomások/Súgó", menus);
    }

    [Fact]
    public void StationsMenuTunesAndReportsABadList()
    {
        Files.ResetSettings();
        var list = Path.Combine(Files.LocalFolder, "Stations.csv");
        if (File.Exists(list)) File.Delete(list);
        Ui.RunMainForm(form =>
        {
            var stations = Ui.Field<ToolStripMenuItem>(form, "menuStations");
            stations.ShowDropDown();
            var items = stations.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToList();
            Assert.Equal("Budapest 402.2MHz", items[0]);
            Assert.Equal("\u00A0\u00A0\u00A0\u00A0403.7MHz", items[1]);
            stations.DropDownItems[2].PerformClick();
            stations.HideDropDown();
            Assert.Equal(403.000m, Ui.Find<FrequencyUpDown>(form, "numFrequency").Value);

            File.WriteAllText(list, "Állomás;Frekvencia\nBudapest;412.5\n");
            stations.ShowDropDown();
            Assert.False(stations.DropDownItems[0].Enabled);
            Assert.Equal("A lista nem tölthető be", stations.DropDownItems[0].Text);
            Assert.StartsWith("Állomáslista-hiba: ", Ui.Find<Label>(form, "lblStatus").Text);
            stations.HideDropDown();
        });
    }

    private static void Xdotool(string arguments)
    {
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", arguments) { UseShellExecute = false })!;
        process.WaitForExit();
    }

    [Fact]
    public void FrequencyChangeClearsTheSidebarAndIsSavedAfterThePause()
    {
        Files.ResetSettings();
        Ui.RunMainForm(form =>
        {
            var frequency = Ui.Find<FrequencyUpDown>(form, "numFrequency");
            typeof(FrequencyUpDown).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(frequency, [new MouseEventArgs(MouseButtons.None, 0, 0, 0, -240)]);
            Assert.Equal(403.490m, frequency.Value);
            // Ctrl held (a real key press on the X display) switches to 0.001 steps.
            var origin = frequency.PointToScreen(new Point(10, 10));
            Xdotool($"mousemove {origin.X} {origin.Y} keydown ctrl");
            try
            {
                Ui.Pump(() => Control.ModifierKeys.HasFlag(Keys.Control), 5000, "Ctrl");
                typeof(FrequencyUpDown).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .Invoke(frequency, [new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120)]);
            }
            finally { Xdotool("keyup ctrl"); }
            Assert.Equal(403.491m, frequency.Value);

            Ui.Call(form, "ShowPacket", new SondePacket("F1234567", 5, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, 47.5, 19.1, 12000,
                null, null, null, null, null, null, null, null, 403.49, null));
            Assert.Equal("F1234567", Ui.Find<Label>(form, "lblSondeId").Text);
            frequency.Value = 402.5m;
            Assert.Equal("–", Ui.Find<Label>(form, "lblSondeId").Text);
            Assert.Equal("–", Ui.Find<Label>(form, "lblAltitudeValue").Text);
            Ui.Wait(1000);
            Assert.Equal(402.5m, AppSettingsStore.Load().FrequencyMHz);
        });
    }

    [Fact]
    public void LanguageSwitchesToEnglishAndHelpShowsTheEnglishPage()
    {
        Files.ResetSettings();
        bool englishHelp = false;
        Ui.RunMainForm(form =>
        {
            Ui.Pump(() => Ui.Field<bool>(form, "_mapReady"), what: "the map");
            Ui.OnForm<SettingsForm>(dialog =>
            {
                Ui.Find<ComboBox>(dialog, "cmbLanguage").SelectedIndex = 1;
                Ui.Find<Button>(dialog, "btnOK").PerformClick();
            });
            Ui.Field<ToolStripMenuItem>(form, "menuSettings").PerformClick();
            Assert.Equal("File", Ui.Field<ToolStripMenuItem>(form, "menuFile").Text);
            Assert.Equal("Altitude:", Ui.Find<Label>(form, "lblAltitudeName").Text);
            Assert.Equal("SondeHub upload", Ui.Find<Label>(form, "lblUpload").Text);
            Assert.Equal("window.setLanguage(\"en\");", Ui.Field<WebView2>(form, "_web").ExecutedScripts.Last(s => s.Contains("setLanguage")));
            Assert.Equal("en", AppSettingsStore.Load().Language);

            Ui.OnForm<HelpForm>(help =>
            {
                englishHelp = help.Controls.Find("helpTextEnglish", true).Single().Visible &&
                              !help.Controls.Find("helpTextHungarian", true).Single().Visible && help.Text.StartsWith("Help");
                help.Close();
            });
            Ui.Field<ToolStripMenuItem>(form, "menuHelp").PerformClick();
        });
        Localization.CurrentLanguage = "hu";
        Assert.True(englishHelp);
    }
}
