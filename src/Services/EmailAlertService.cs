/*
 * Sends one e-mail alert when a descending sonde comes within the configured distance of the
 * station and then either stays nearly still or falls silent. Observe feeds each packet into a
 * per-id Track, which latches descent and measures how long the sonde has held one spot. Evaluate
 * is called separately: it walks the tracks, applies the distance, landing and signal-loss rules,
 * and starts a background send. Evaluate and SendAsync share the id sets _alreadySent, _sending
 * and _retryAfter. Together they ensure a sonde is alerted once after a success, never twice at
 * the same time, and that failures wait RetryDelay before another try. SendTestEmailAsync uses the
 * same SMTP steps for a manual check and lets errors reach its caller.
 */
using System.Globalization;
using MailKit;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using RealSonde.Models;

namespace RealSonde.Services;

public sealed class EmailAlertService
{
    /// <summary>
    /// Time a descending sonde must hold one spot, measured from its stationary anchor to its last
    /// packet, before it counts as landed.
    /// </summary>
    private static readonly TimeSpan StationaryDuration = TimeSpan.FromMinutes(2);
    /// <summary>
    /// A track whose last packet is at least this old counts as lost. The same limit also decides
    /// how stale a landing may be.
    /// </summary>
    private static readonly TimeSpan SignalLostDuration = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Wait before Evaluate considers an id again after a missing setting or a failed send.
    /// </summary>
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Tracks silent longer than this are discarded, so a signal-loss alert can fire only between 3
    /// and 15 minutes after the last packet.
    /// </summary>
    private static readonly TimeSpan MaximumNotificationAge = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Carries localized status text for successful sends, configuration gaps and send errors.
    /// </summary>
    public event Action<string>? StatusChanged;

    /// <summary>Send a one-off test e-mail using the current settings.</summary>
    public static async Task SendTestEmailAsync(AppSettings cfg, string password)
    {
        // Recipient and server are always required, and a password is required only when a
        // username is set, matching the checks in Evaluate.
        if (string.IsNullOrWhiteSpace(cfg.Email))
            throw new ArgumentException("Hiányzik a címzett e-mail-címe.");
        if (string.IsNullOrWhiteSpace(cfg.SmtpServer))
            throw new ArgumentException("Hiányzik az SMTP-kiszolgáló.");
        if (!string.IsNullOrWhiteSpace(cfg.SmtpUsername) && string.IsNullOrEmpty(password))
            throw new ArgumentException("Hiányzik az SMTP-jelszó.");

        var message = new MimeMessage();
        // The SMTP login is used as the From address when it contains '@'; otherwise the recipient
        // address is used as sender too.
        string sender = cfg.SmtpUsername.Contains('@') ? cfg.SmtpUsername : cfg.Email;
        message.From.Add(MailboxAddress.Parse(sender));
        message.To.Add(MailboxAddress.Parse(cfg.Email));
        message.Subject = "Tesztüzenet";
        message.Body = new TextPart(TextFormat.Plain)
        {
            Text = $"Ez egy tesztüzenet a Real Sonde v{AppInfo.Version} programból.",
        };

        // Timeout is 15 seconds per operation. The client is disposed even when a step throws, and
        // any exception propagates to the caller.
        using var client = new MailKit.Net.Smtp.SmtpClient { Timeout = 15_000 };
        await client.ConnectAsync(cfg.SmtpServer, cfg.SmtpPort, SecureOptions(cfg.SmtpPort));
        if (!string.IsNullOrWhiteSpace(cfg.SmtpUsername))
            await client.AuthenticateAsync(cfg.SmtpUsername, password);
        await client.SendAsync(message);
        await client.DisconnectAsync(true);
    }

    /// <summary>Port 465 is SMTP over TLS from the first byte; other ports upgrade with STARTTLS.</summary>
    private static SecureSocketOptions SecureOptions(int port) =>
        port == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls;

    /// <summary>
    /// Per-sonde motion state built from successive packets: a latched descent flag plus a position
    /// anchor for detecting that the sonde has stopped moving.
    /// </summary>
    private sealed class Track
    {
        public SondePacket Last { get; private set; }
        public bool Descending { get; private set; }
        public DateTimeOffset? StationarySince { get; private set; }
        public int StationaryFrames { get; private set; }
        private double _maximumAltitude;
        private int _downCount;
        private double _stationaryAltitude;
        private double _stationaryLat;
        private double _stationaryLon;

        public Track(SondePacket initial)
        {
            Last = initial;
            _maximumAltitude = initial.Alt;
        }

        public void Add(SondePacket packet)
        {
            // Packets older than the last one are ignored, so out-of-order delivery cannot disturb
            // the counters.
            if (packet.Received < Last.Received)
                return;
            // A positive delta means the sonde dropped since the previous packet.
            double delta = Last.Alt - packet.Alt;
            _maximumAltitude = Math.Max(_maximumAltitude, packet.Alt);
            // A frame counts as falling when VelV is below -2 or the drop exceeds 3, and it is
            // also at least 20 below the highest altitude seen. A clear climb resets the count,
            // and frames matching neither leave it unchanged. Example: with a peak of 1000, frames
            // at 975 (VelV -5) and 960 (VelV -4) give two falling frames and latch Descending.
            if ((packet.VelV is < -2.0 || delta > 3.0) && _maximumAltitude - packet.Alt >= 20.0)
                _downCount++;
            else if (packet.VelV is > 2.0 || delta < -3.0)
                _downCount = 0;
            // Descending is never cleared, so a sonde that later climbs stays eligible for an
            // alert.
            if (_downCount >= 2)
                Descending = true;

            // Stillness is tracked only after descent, and a missing speed value does not prevent
            // it.
            bool nearlyStill = Descending
                && (packet.VelV is null || Math.Abs(packet.VelV.Value) <= 1.5)
                && (packet.VelH is null || packet.VelH.Value <= 2.0);
            if (nearlyStill)
            {
                // A new anchor starts when none exists, or when the sonde has moved more than 8 in
                // altitude or more than 0.08 km horizontally from it. Otherwise the frame extends
                // the current stationary run.
                if (StationarySince is null
                    || Math.Abs(packet.Alt - _stationaryAltitude) > 8.0
                    || Geo.Between(_stationaryLat, _stationaryLon, 0, packet.Lat, packet.Lon, 0).DistanceKm > 0.08)
                {
                    StationarySince = packet.Received;
                    _stationaryAltitude = packet.Alt;
                    _stationaryLat = packet.Lat;
                    _stationaryLon = packet.Lon;
                    StationaryFrames = 1;
                }
                else
                {
                    StationaryFrames++;
                }
            }
            else
            {
                // Any moving frame discards the anchor, so the landing timer restarts from zero.
                StationarySince = null;
                StationaryFrames = 0;
            }
            Last = packet;
        }
    }

    /// <summary>
    /// Ids are compared case-insensitively in all four collections.
    /// </summary>
    private readonly Dictionary<string, Track> _tracks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Ids alerted successfully. This set is never cleared, so each sonde gets at most one alert
    /// per service instance, even after ResetTracking.
    /// </summary>
    private readonly HashSet<string> _alreadySent = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Ids with a send in flight, so a later Evaluate does not start a second one.
    /// </summary>
    private readonly HashSet<string> _sending = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, DateTimeOffset> _retryAfter = new(StringComparer.OrdinalIgnoreCase);
    public string Password { get; set; } = "";

    public void Observe(SondePacket packet)
    {
        // Packets without an id cannot be matched to a track.
        if (string.IsNullOrWhiteSpace(packet.Id))
            return;
        if (_tracks.TryGetValue(packet.Id, out var track))
            track.Add(packet);
        else
            _tracks.Add(packet.Id, new Track(packet));
    }

    /// <summary>Layout changes clear positions; tracking starts again with the next frame.</summary>
    public void ResetTracking() => _tracks.Clear();

    public void Evaluate(AppSettings cfg)
    {
        // While alerts are disabled or no station is set, nothing is sent, but Observe keeps
        // building track state.
        if (!cfg.EmailEnabled || !cfg.HasStation)
            return;
        var now = DateTimeOffset.UtcNow;
        // Iterates a snapshot so stale tracks can be removed inside the loop.
        foreach (var (id, track) in _tracks.ToArray())
        {
            // Tracks that have been silent for too long are dropped.
            if (now - track.Last.Received > MaximumNotificationAge)
            {
                _tracks.Remove(id);
                continue;
            }
            if (!track.Descending || _alreadySent.Contains(id) || _sending.Contains(id))
                continue;
            if (_retryAfter.TryGetValue(id, out var untilTime) && now < untilTime)
                continue;

            var packet = track.Last;
            // Straight-line distance that includes both altitudes, so a sonde's height counts
            // toward the limit. The non-null reads follow the HasStation check.
            double distance = Geo.Between(cfg.StationLat!.Value, cfg.StationLon!.Value,
                cfg.StationAltitude, packet.Lat, packet.Lon, packet.Alt).DistanceKm;
            if (distance > (double)cfg.AlertDistanceKm)
                continue;

            // Landed needs at least five still frames, an anchor at least two minutes older than
            // the last packet, and a last packet that is still fresh. Example: anchor at t, last
            // packet at t+150 s and now at t+170 s is landed; if now is t+330 s instead, the track
            // counts as disappeared.
            bool landed = track.StationarySince is { } stationarySince
                && track.StationaryFrames >= 5
                && packet.Received - stationarySince >= StationaryDuration
                && now - packet.Received < SignalLostDuration;
            bool disappeared = now - packet.Received >= SignalLostDuration;
            if (!landed && !disappeared)
                continue;
            // Missing settings postpone the id by RetryDelay instead of dropping it, so the alert
            // can still go out once Settings are completed.
            if (string.IsNullOrWhiteSpace(cfg.Email) || string.IsNullOrWhiteSpace(cfg.SmtpServer))
            {
                StatusChanged?.Invoke(Localization.T(
                    "E-mail: hiányzó címzett vagy SMTP-kiszolgáló.",
                    "E-mail: recipient or SMTP server is missing."));
                _retryAfter[id] = now + RetryDelay;
                continue;
            }
            if (!string.IsNullOrWhiteSpace(cfg.SmtpUsername) && string.IsNullOrEmpty(Password))
            {
                StatusChanged?.Invoke(Localization.T(
                    "E-mail: az SMTP-jelszót a Beállítások ablakban adja meg.",
                    "E-mail: enter the SMTP password in Settings."));
                _retryAfter[id] = now + RetryDelay;
                continue;
            }

            // Marked before the send starts; SendAsync removes the mark in its finally block.
            _sending.Add(id);
            // Settings are copied so later edits do not change an e-mail in progress. The task is
            // not awaited because SendAsync catches its own errors.
            _ = SendAsync(packet, distance, disappeared, cfg.Copy(), Password);
        }
    }

    private async Task SendAsync(
        SondePacket packet,
        double distanceKm,
        bool disappeared,
        AppSettings cfg,
        string password)
    {
        try
        {
            string language = cfg.Language;
            // Only "en" selects English formatting; any other value uses hu-HU. This changes the
            // decimal separator, so 12.345 km becomes "12.3" or "12,3".
            var culture = CultureInfo.GetCultureInfo(language == "en" ? "en-US" : "hu-HU");
            string distance = distanceKm.ToString("F1", culture);
            string altitude = packet.Alt.ToString("F0", culture);
            var message = new MimeMessage();
            string sender = cfg.SmtpUsername.Contains('@') ? cfg.SmtpUsername : cfg.Email;
            message.From.Add(MailboxAddress.Parse(sender));
            message.To.Add(MailboxAddress.Parse(cfg.Email));
            message.Subject = Localization.For(language,
                $"Szonda {distance} kilométerre",
                $"Sonde {distance} kilometers away");
            message.Body = new TextPart(TextFormat.Plain)
            {
                Text =
                    $"{Localization.For(language, "Távolság", "Distance")}: {distance} km\r\n" +
                    $"{Localization.For(language, "Utolsó magasság", "Last altitude")}: {altitude} m\r\n" +
                    $"{Localization.For(language, "Ideje", "Time")}: {packet.GpsTime.UtcDateTime:yyyy-MM-dd HH:mm:ss} UTC\r\n" +
                    $"https://radiosondy.info/sonde_archive.php?sondenumber={Uri.EscapeDataString(packet.Id)}",
            };

            using var client = new MailKit.Net.Smtp.SmtpClient { Timeout = 15_000 };
            await client.ConnectAsync(cfg.SmtpServer, cfg.SmtpPort, SecureOptions(cfg.SmtpPort));
            if (!string.IsNullOrWhiteSpace(cfg.SmtpUsername))
                await client.AuthenticateAsync(cfg.SmtpUsername, password);
            await client.SendAsync(message);
            await client.DisconnectAsync(true);
            // Recorded only after the server accepted the message, so a failure leaves the id
            // eligible again.
            _alreadySent.Add(packet.Id);
            StatusChanged?.Invoke(Localization.T("E-mail elküldve: ", "E-mail sent: ") + packet.Id);
        }
        catch (Exception exception)
        {
            // Any failure, including an address that does not parse, delays the next attempt for
            // this id by RetryDelay.
            _retryAfter[packet.Id] = DateTimeOffset.UtcNow + RetryDelay;
            StatusChanged?.Invoke(Localization.T("E-mail riasztási hiba: ", "E-mail alert error: ") + exception.Message);
        }
        finally
        {
            // Cleared in every case, so Evaluate can reconsider the id once any retry delay has
            // passed.
            _sending.Remove(packet.Id);
        }
    }
}
