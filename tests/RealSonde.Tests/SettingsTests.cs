/*
 * Checks the settings dialog and the settings file store. The first test drives the dialog on the
 * UI thread: an out-of-range gain must be refused with a message box, and valid input must close
 * the dialog with OK and a normalized Result. The second test writes raw settings.json text and
 * checks what AppSettingsStore.Load makes of current, older snake_case, out-of-range and
 * unparseable content.
 */
using RealSonde.Models;

namespace RealSonde.Tests;

/// <summary>The settings dialog and the settings file.</summary>
public class SettingsTests
{
    [Fact]
    public void DialogRefusesBadInputAndReturnsWhatWasTyped()
    {
        Ui.Run(() =>
        {
            using var dialog = new SettingsForm(new AppSettings { Gain = "auto" }, "");
            dialog.Show();
            // The stand-in stick is listed.
            var sticks = Ui.Find<ComboBox>(dialog, "cmbRtl");
            Assert.Equal("0: RTL-SDR stand-in (recording)", Assert.Single(sticks.Items.Cast<object>()).ToString());

            Ui.Find<ComboBox>(dialog, "cmbGain").Text = "55";
            // CloseMessageBox closes the box as it appears, because a modal box would block the
            // only UI thread; 55 is outside the range the message allows.
            var message = Ui.CloseMessageBox(() => Ui.Find<Button>(dialog, "btnOK").PerformClick());
            Assert.Equal("Az erősítés 'auto' vagy 0–50 dB lehet.", message);
            // A DialogResult of None with the dialog still visible means OK was refused.
            Assert.Equal(DialogResult.None, dialog.DialogResult);
            Assert.True(dialog.Visible);

            // Comma and dot both work as decimal separators: "28,0" comes back as "28.0" and
            // "47,43" as 47.43, and the callsign is upper-cased.
            Ui.Find<ComboBox>(dialog, "cmbGain").Text = "28,0";
            Ui.Find<TextBox>(dialog, "txtLatitude").Text = "47,43";
            Ui.Find<TextBox>(dialog, "txtLongitude").Text = "19.18";
            Ui.Find<TextBox>(dialog, "txtCallsign").Text = "ha1test";
            Ui.Find<TextBox>(dialog, "txtEmail").Text = "me@example.com";
            Ui.Find<Button>(dialog, "btnOK").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.Equal("28.0", dialog.Result.Gain);
            Assert.Equal(47.43, dialog.Result.StationLat);
            Assert.Equal(19.18, dialog.Result.StationLon);
            Assert.Equal("HA1TEST", dialog.Result.Callsign);
            Assert.Equal("me@example.com", dialog.Result.Email);
        });
    }

    [Fact]
    public void StoreKeepsTheProtectedPasswordTakesOverTheOldFormatAndCorrectsValues()
    {
        var settings = new AppSettings { Callsign = "HA1TEST", SmtpServer = "localhost" };
        AppSettingsStore.StoreSmtpPassword(settings, "secret");
        AppSettingsStore.Save(settings);
        // The password must not be in the file as plain text, yet ReadSmtpPassword must recover it
        // from the loaded settings.
        Assert.DoesNotContain("secret", File.ReadAllText(Files.Settings));
        var loaded = AppSettingsStore.Load();
        Assert.Equal("HA1TEST", loaded.Callsign);
        Assert.Equal("secret", AppSettingsStore.ReadSmtpPassword(loaded));

        // Old key names map onto the new properties, and a longitude written as the string "19.2"
        // is still read as a number.
        Files.ResetSettings("""{ "frequency": 402.7, "station_lat": 47.1, "station_lon": "19.2", "smtp_host": "mail.example", "upload": true, "callsign": "HA1OLD", "alert_km": 50 }""");
        var old = AppSettingsStore.Load();
        Assert.Equal(402.7m, old.FrequencyMHz);
        Assert.Equal(19.2, old.StationLon);
        Assert.Equal("mail.example", old.SmtpServer);
        Assert.True(old.UploadEnabled);
        Assert.Equal(50m, old.AlertDistanceKm);

        // On load, 399.9 MHz becomes 403.5, a latitude without a longitude becomes null, Ppm 300
        // becomes 150, port 587 becomes 465 and "de" becomes "hu".
        Files.ResetSettings("""{ "FrequencyMHz": 399.9, "StationLat": 47.1, "Ppm": 300, "SmtpPort": 587, "UploadEnabled": true, "Language": "de" }""");
        var corrected = AppSettingsStore.Load();
        Assert.Equal(403.5m, corrected.FrequencyMHz);
        Assert.Null(corrected.StationLat);
        Assert.Equal(150, corrected.Ppm);
        Assert.Equal(465, corrected.SmtpPort);
        Assert.False(corrected.UploadEnabled);
        Assert.Equal("hu", corrected.Language);

        // Unparseable text must not throw; Load returns defaults, which the 403.5 MHz frequency
        // shows.
        Files.ResetSettings("{ broken");
        Assert.Equal(403.5m, AppSettingsStore.Load().FrequencyMHz);
    }
}
