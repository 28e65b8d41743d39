using RealSonde.Models;
using RealSonde.Services;

namespace RealSonde.Tests;

/// <summary>E-mail alerts and test messages against the SMTP stand-in (aiosmtpd on localhost:465 and :2525).</summary>
public class EmailTests
{
    private static AppSettings AlertSettings(string recipient) => new()
    {
        EmailEnabled = true, StationLat = 47.43, StationLon = 19.18, Email = recipient, SmtpServer = "localhost", SmtpPort = 465,
    };

    /// <summary>Rises, then descends near the station; the last frame was heard minutes ago.</summary>
    private static IEnumerable<SondePacket> Flight(string id, double lat)
    {
        var start = DateTimeOffset.UtcNow.AddMinutes(-10);
        var altitudes = new[] { 1000.0, 1500, 2000, 1900, 1700, 1500 };
        return altitudes.Select((alt, i) => new SondePacket(id, i + 1, start.AddSeconds(10 * i), start.AddSeconds(10 * i), lat, 19.2, alt,
            null, null, null, 5, i < 3 ? 5 : -15, 90, 2.9, 8, 403.5, null));
    }

    [Fact]
    public void SilentSondeNearTheStationSendsOneAlert()
    {
        var recipient = "alert-" + Guid.NewGuid().ToString("N") + "@example.com";
        var settings = AlertSettings(recipient);
        Files.ResetSettings(System.Text.Json.JsonSerializer.Serialize(settings));
        Ui.RunMainForm(form =>
        {
            foreach (var packet in Flight("E1234567", 47.45)) Ui.Call(form, "ShowPacket", packet);
            // The form's 10 s timer evaluates the rules.
            Ui.Pump(() => Files.Mails(recipient).Count > 0, 30000, "the alert");
            Ui.Field<EmailAlertService>(form, "_email").Evaluate(Ui.Field<AppSettings>(form, "_settings"));
            Ui.Wait(2000);
        });
        var mail = Assert.Single(Files.Mails(recipient));
        var distance = Geo.Between(47.43, 19.18, 0, 47.45, 19.2, 1500).DistanceKm.ToString("F1", System.Globalization.CultureInfo.GetCultureInfo("hu-HU"));
        Assert.Equal("Szonda " + distance + " kilométerre", mail.Subject);
        Assert.Contains("Távolság: " + distance + " km", mail.TextBody);
    }

    [Fact]
    public void NoAlertBeyondTheDistanceAndMissingServerIsReported()
    {
        var recipient = "far-" + Guid.NewGuid().ToString("N") + "@example.com";
        var far = new EmailAlertService();
        foreach (var packet in Flight("F1234567", 50.5)) far.Observe(packet);
        far.Evaluate(AlertSettings(recipient));

        var noServer = new EmailAlertService();
        var statuses = new List<string>();
        noServer.StatusChanged += statuses.Add;
        foreach (var packet in Flight("G1234567", 47.45)) noServer.Observe(packet);
        var settings = AlertSettings(recipient);
        settings.SmtpServer = "";
        noServer.Evaluate(settings);

        Thread.Sleep(2000);
        Assert.Empty(Files.Mails(recipient));
        Assert.Equal(new[] { "E-mail: hiányzó címzett vagy SMTP-kiszolgáló." }, statuses);
    }

    [Theory]
    [InlineData(465)]
    [InlineData(2525)]
    public void TestMessageFromTheDialogReachesTheServer(int port)
    {
        var recipient = "test-" + Guid.NewGuid().ToString("N") + "@example.com";
        string text = "";
        Ui.Run(() =>
        {
            using var dialog = new EmailSettingsForm(new AppSettings { Email = recipient }, "");
            dialog.Show();
            Ui.Field<TextBox>(dialog, "txtServer").Text = "localhost";
            Ui.Field<NumericUpDown>(dialog, "numPort").Value = port;
            text = Ui.CloseMessageBox(() => Ui.Find<Button>(dialog, "btnTest").PerformClick());
            dialog.Close();
        });
        Assert.Equal("Tesztüzenet elküldve.", text);
        Assert.Single(Files.Mails(recipient));
    }

    [Fact]
    public void TestMessageWithoutRecipientShowsTheError()
    {
        string text = "";
        Ui.Run(() =>
        {
            using var dialog = new EmailSettingsForm(new AppSettings { Email = "", SmtpServer = "localhost" }, "");
            dialog.Show();
            text = Ui.CloseMessageBox(() => Ui.Find<Button>(dialog, "btnTest").PerformClick());
            dialog.Close();
        });
        Assert.Equal("Tesztüzenet küldési hiba: Hiányzik a címzett e-mail-címe.", text);
    }
}
