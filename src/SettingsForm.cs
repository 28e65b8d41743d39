/*
 * Runs a settings dialog that edits a copy of the settings. The constructor fills every control
 * from that copy and hooks up the language combo, the e-mail button and OK. Commit validates each
 * field back into the copy and closes with DialogResult.OK only if every check passes; otherwise
 * it shows a warning and the dialog stays open. The caller reads Result and EmailPassword after
 * ShowDialog returns. The designer sets btnOK's DialogResult to None, so Commit alone decides when
 * the dialog closes.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using RealSonde.Models;
using RealSonde.Services;

namespace RealSonde;

public partial class SettingsForm : Form
{
    private readonly AppSettings _working = new();
    private string _password = "";

    /// <summary>
    /// Result is the same instance that Commit and OpenEmailSettings change, so it is only
    /// meaningful after an OK result.
    /// </summary>
    public AppSettings Result => _working;
    public string EmailPassword => _password;

    public SettingsForm() => InitializeComponent();

    public SettingsForm(AppSettings cfg, string transientPassword) : this()
    {
        // Edits go to the object returned by Copy rather than to cfg.
        _working = cfg.Copy();
        _password = transientPassword;

        // Stick lista – csak a valóban talált készülékek.
        var devices = ReceiverService.GetDevices();
        foreach (var (idx, name) in devices)
            cmbRtl.Items.Add(new DeviceChoice(idx, name));
        foreach (DeviceChoice item in cmbRtl.Items)
            if (item.Index == cfg.DeviceIndex) { cmbRtl.SelectedItem = item; break; }
        if (cmbRtl.SelectedIndex < 0 && cmbRtl.Items.Count > 0) cmbRtl.SelectedIndex = 0;
        // With no devices the combo stays empty and disabled, and Commit keeps the previous
        // DeviceIndex.
        cmbRtl.Enabled = devices.Count > 0;

        // Clamped because setting a NumericUpDown's Value outside its Minimum/Maximum (-150..150
        // here) throws ArgumentOutOfRangeException.
        numPpm.Value = Math.Clamp(cfg.Ppm, -150, 150);
        cmbGain.Items.AddRange(new object[] { "auto", "0", "9.9", "19.7", "28.0", "38.6", "49.6" });
        // The gain combo is a free-text DropDown, so any saved or typed text is accepted here and
        // checked only in Commit.
        cmbGain.Text = cfg.Gain;

        txtLatitude.Text = FormatCoord(cfg.StationLat);
        txtLongitude.Text = FormatCoord(cfg.StationLon);
        // The "0.#" format keeps at most one decimal, so 120 shows as "120" and 120.5 as "120.5".
        txtStationAlt.Text = cfg.StationAltitude.ToString("0.#", CultureInfo.InvariantCulture);
        txtCallsign.Text = cfg.Callsign;
        txtEmail.Text = cfg.Email;
        numDistance.Value = Math.Clamp(cfg.AlertDistanceKm, 1, 20000);

        txtAntenna.Text = cfg.Antenna;
        txtRadio.Text = cfg.Radio;
        lblSoftwareValue.Text = AppInfo.DisplayName + " (by N0CALL)";

        // Any language other than "en" selects Hungarian. The handler is attached after this line,
        // so the explicit ApplyLanguage call sets the initial texts.
        cmbLanguage.SelectedIndex = cfg.Language == "en" ? 1 : 0;
        cmbLanguage.SelectedIndexChanged += (_, _) => ApplyLanguage();
        ApplyLanguage();

        btnEmailSettings.Click += (_, _) => OpenEmailSettings();
        btnOK.Click += (_, _) => Commit();
    }

    /// <summary>
    /// Chooses by the combo's current, unsaved selection, so labels and error messages follow the
    /// language being picked.
    /// </summary>
    private string L(string hu, string en) =>
        Localization.For(cmbLanguage.SelectedIndex == 1 ? "en" : "hu", hu, en);

    private void ApplyLanguage()
    {
        Text = L("Beállítások", "Settings");
        lblRtl.Text = "RTL stick:";
        lblPpm.Text = "PPM:";
        lblGain.Text = L("Erősítés:", "Gain:");
        lblPosition.Text = L("Saját pozíció:", "Station position:");
        lblLatitude.Text = L("Szélesség:", "Latitude:");
        lblLongitude.Text = L("Hosszúság:", "Longitude:");
        lblAltitude.Text = L("Magasság:", "Altitude:");
        lblCallsign.Text = L("SondeHub azonosító:", "SondeHub callsign:");
        lblEmail.Text = L("E-mail cím:", "E-mail address:");
        lblDistance.Text = L("Értesítés:", "Alert:");
        btnEmailSettings.Text = L("E-mail beállítások...", "E-mail settings...");
        lblAntenna.Text = "Antenna:";
        lblRadio.Text = "Radio:";
        lblSoftware.Text = "Software:";
        lblSoftwareValue.Text = AppInfo.DisplayName + " (by N0CALL)";
        lblLanguage.Text = L("Nyelv:", "Language:");
        btnCancel.Text = L("Mégse", "Cancel");
    }

    /// <summary>
    /// A missing coordinate becomes an empty box, and 47.5 becomes "47.5000000".
    /// </summary>
    private static string FormatCoord(double? v) =>
        v?.ToString("0.0000000", CultureInfo.InvariantCulture) ?? "";

    /// <summary>Üres mezőből null; egyébként a számot tartomány-ellenőrzéssel olvassa be.</summary>
    private double? ReadOptional(string text, double min, double max)
    {
        // A decimal comma is accepted, so "47,5" parses as 47.5. An empty box yields null, and an
        // out-of-range or non-finite value throws, which Commit reports.
        text = text.Trim().Replace(',', '.');
        if (text.Length == 0) return null;
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
            || !double.IsFinite(v) || v < min || v > max)
            throw new ArgumentException(L("Hibás koordináta", "Invalid coordinate") + ": " + text);
        return v;
    }

    private void OpenEmailSettings()
    {
        // The sub-dialog gets the typed but unsaved address and language. Only an OK result writes
        // its values into _working and replaces the password.
        var tmp = _working.Copy();
        tmp.Email = txtEmail.Text.Trim();
        tmp.Language = cmbLanguage.SelectedIndex == 1 ? "en" : "hu";
        using var dlg = new EmailSettingsForm(tmp, _password);
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            dlg.ApplyTo(_working);
            _password = dlg.Password;
        }
    }

    private void Commit()
    {
        try
        {
            _working.DeviceIndex = (cmbRtl.SelectedItem as DeviceChoice)?.Index ?? _working.DeviceIndex;
            _working.Ppm = (int)numPpm.Value;
            string gain = cmbGain.Text.Trim().Replace(',', '.');
            // Only lowercase "auto" is exempt. "19,7" becomes "19.7" and passes, while "55" or
            // "Auto" throw.
            if (gain != "auto" && (!double.TryParse(gain, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                || double.Parse(gain, CultureInfo.InvariantCulture) is < 0 or > 50))
                throw new ArgumentException(L("Az erősítés 'auto' vagy 0–50 dB lehet.", "Gain must be 'auto' or 0–50 dB."));
            _working.Gain = gain;

            _working.StationLat = ReadOptional(txtLatitude.Text, -90, 90);
            _working.StationLon = ReadOptional(txtLongitude.Text, -180, 180);
            // Latitude and longitude must both be given or both be left empty.
            if (_working.StationLat.HasValue != _working.StationLon.HasValue)
                throw new ArgumentException(L("A saját pozícióhoz a szélesség és a hosszúság is szükséges.", "Both latitude and longitude are required."));
            // An empty altitude is stored as 0.
            _working.StationAltitude = ReadOptional(txtStationAlt.Text, -500, 10_000) ?? 0;

            // The callsign is upper-cased before the pattern check, so "ab1/x" is stored as
            // "AB1/X". An empty callsign is allowed.
            string callsign = txtCallsign.Text.Trim().ToUpperInvariant();
            if (callsign.Length > 30 || (callsign.Length > 0 && !Regex.IsMatch(callsign, @"^[A-Z0-9_\-/]+$")))
                throw new ArgumentException(L("Az állomásazonosító csak latin betűt, számot, kötőjelet, perjelet vagy aláhúzást tartalmazhat.", "Callsign may contain only Latin letters, digits, hyphens, slashes or underscores."));
            _working.Callsign = callsign;

            _working.Email = txtEmail.Text.Trim();
            if (_working.Email.Length > 0 && !_working.Email.Contains('@'))
                throw new ArgumentException(L("Hibás e-mail-cím.", "Invalid e-mail address."));
            _working.AlertDistanceKm = numDistance.Value;

            _working.Antenna = txtAntenna.Text.Trim();
            _working.Radio = txtRadio.Text.Trim();
            _working.Language = cmbLanguage.SelectedIndex == 1 ? "en" : "hu";

            // Closing has to happen here because btnOK carries no DialogResult of its own.
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (ArgumentException ex)
        {
            // Fields assigned before the failing check are already written to _working.
            MessageBox.Show(this, ex.Message, L("Beállítások", "Settings"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private sealed record DeviceChoice(int Index, string Description)
    {
        /// <summary>
        /// The combo displays this string, index first, as "0: &lt;description&gt;".
        /// </summary>
        public override string ToString() => $"{Index}: {Description}";
    }
}
