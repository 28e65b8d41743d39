/*
 * Runs the main window of a radiosonde receiver. It starts the receiver service and shows its
 * decoded packets and status frames in a sidebar. It draws the sonde, the station and SondeHub
 * predictions on an embedded WebView2 map, and passes each packet to the SondeHub uploader and the
 * e-mail alert service. Receiver events are queued onto the UI thread through OnUi, and the
 * _retuning flag drops them while the frequency changes. A frequency edit waits 400 ms and then
 * restarts the receiver. Predictions are fetched per sonde id, cached, and checked against a
 * sequence counter so stale answers are discarded.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using RealSonde.Models;
using RealSonde.Services;
using System.Globalization;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Linq;
using System.Windows.Forms;

namespace RealSonde;

public partial class MainForm : Form
{
    /// <summary>
    /// Forwards to Localization.T with the Hungarian text first and the English text second; it is
    /// internal static so other classes can share it.
    /// </summary>
    internal static string Translate(string hu, string en) => Localization.T(hu, en);
    private readonly ReceiverService _receiver = new();
    private readonly EmailAlertService _email = new();
    private readonly SondeHubPredictionService _predictions = new();
    /// <summary>
    /// Refreshes the prediction for _predictionId once a minute.
    /// </summary>
    private readonly System.Windows.Forms.Timer _predictionTimer = new() { Interval = 60000 };
    /// <summary>
    /// Calls the e-mail service's Evaluate every 10 seconds.
    /// </summary>
    private readonly System.Windows.Forms.Timer _emailCheckTimer = new() { Interval = 10000 };
    /// <summary>
    /// Ticks every second so the seconds-since-last-frame label keeps counting between frames.
    /// </summary>
    private readonly System.Windows.Forms.Timer _signalAgeTimer = new() { Interval = 1000 };
    /// <summary>
    /// Id of the sonde whose prediction is shown, compared case-insensitively; empty means none is
    /// selected.
    /// </summary>
    private string _predictionId = "";
    private CancellationTokenSource? _predictionCancellation;
    private SondePrediction? _lastPrediction;
    /// <summary>
    /// Last prediction per sonde id, matched case-insensitively. This code only adds or replaces
    /// entries, so a prediction survives sonde changes and map reloads.
    /// </summary>
    private readonly Dictionary<string, SondePrediction> _predictionCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Raised for each prediction request and on every clear; a response whose captured value no
    /// longer matches is thrown away.
    /// </summary>
    private int _predictionSequence;
    /// <summary>
    /// Null until a frame arrives after the last clear; UpdateSignalAge then leaves the age label
    /// empty.
    /// </summary>
    private DateTimeOffset? _lastSignalReceivedUtc;
    private readonly SondeHubUploader _uploader;
    /// <summary>
    /// True after a receiver start or a clear until the next packet. While it is true, a status
    /// frame from another sonde id may still switch the prediction in ShowStatusOnly.
    /// </summary>
    private bool _awaitingNewSonde = true;
    /// <summary>
    /// Debounce period between the last frequency edit and the receiver restart.
    /// </summary>
    private readonly System.Windows.Forms.Timer _tuningDelay = new() { Interval = 400 };
    /// <summary>
    /// True from a frequency edit until the matching restart finishes. Packet, status and signal
    /// events are dropped meanwhile, so frames from the old frequency cannot refill the cleared
    /// display.
    /// </summary>
    private bool _retuning;
    /// <summary>
    /// Counts frequency edits; a restart clears _retuning only if no newer edit happened while it
    /// awaited.
    /// </summary>
    private int _tuneSequence;
    /// <summary>
    /// Dedup keys: "id:frame:gpsUnixSeconds" for packets and "status:id:frame" for status frames.
    /// The set is emptied whole once it holds more than 5000 keys.
    /// </summary>
    private readonly HashSet<string> _seen = new();
    /// <summary>
    /// Flight history per sonde id, using the default case-sensitive string comparer.
    /// </summary>
    private readonly Dictionary<string, FlightState> _flights = new();
    private WebView2? _web;
    private bool _mapReady;
    private AppSettings _settings = new();
    private SondePacket? _lastPacket;
    private int _receivedPackets;
    /// <summary>
    /// While true, the switch and frequency handlers ignore changes, so values set from code are
    /// not treated as user edits.
    /// </summary>
    private bool _initializing;
    /// <summary>
    /// Map point from the last right-click, kept until the context menu item uses it.
    /// </summary>
    private (double Lat, double Lon)? _pendingStationPosition;

    private IContainer? components;
    private MenuStrip mainMenu;
    private ToolStripMenuItem menuFile;
    private ToolStripMenuItem menuExit;
    private ToolStripMenuItem menuSettings;
    private ToolStripMenuItem menuStations;
    private ToolStripMenuItem menuHelp;
    private Panel sidebarPanel;
    private Panel mapPanel;
    private Panel frequencyPanel;
    private FrequencyUpDown numFrequency;
    private Label labelMHz;
    private Label lblSondeId;
    private TableLayoutPanel telemetryTable;
    private Panel switchesPanel;
    private Label lblUpload;
    private Label lblEmail;
    private Label lblMultiplexReception;
    private Label lblRotator;
    private MiniSwitch swUpload;
    private MiniSwitch swEmail;
    private MiniSwitch swMultiplexReception;
    private MiniSwitch swRotator;
    private Label lblStatus;
    private ContextMenuStrip stationContextMenu;
    private ToolStripMenuItem menuSetStationPosition;
    private Label lblAltitudeName;
    private Label lblAltitudeValue;
    private Label lblAltitudeUnit;
    private Label lblMaximumAltitudeName;
    private Label lblMaximumAltitudeValue;
    private Label lblMaximumAltitudeUnit;
    private Label lblHorizontalSpeedName;
    private Label lblHorizontalSpeedValue;
    private Label lblHorizontalSpeedUnit;
    private Label lblVerticalSpeedName;
    private Label lblVerticalSpeedValue;
    private Label lblVerticalSpeedUnit;
    private Label lblTemperatureName;
    private Label lblTemperatureValue;
    private Label lblTemperatureUnit;
    private Label lblHumidityName;
    private Label lblHumidityValue;
    private Label lblHumidityUnit;
    private Label lblPressureName;
    private Label lblPressureValue;
    private Label lblPressureUnit;
    private Label lblCoordinates;
    private Label lblHeadingName;
    private Label lblHeadingValue;
    private Label lblHeadingUnit;
    private Label lblBatteryName;
    private Label lblBatteryValue;
    private Label lblBatteryUnit;
    private Label lblSatellitesName;
    private Label lblSatellitesValue;
    private Label lblSatellitesUnit;
    private Label lblGpsTimeName;
    private Label lblGpsTimeValue;
    private Label lblGpsTimeUnit;
    private Label lblLastReceivedName;
    private Label lblLastReceivedValue;
    private Label lblLastReceivedUnit;
    private Label lblFrameName;
    private Label lblFrameValue;
    private Label lblFrameUnit;
    private Label lblReceivedFramesName;
    private Label lblReceivedFramesValue;
    private Label lblReceivedFramesUnit;
    private SignalMeterBar signalMeterBar;
    private Label lblDistanceName;
    private Label lblDistanceValue;
    private Label lblDistanceUnit;
    private Label lblVerticalAngleName;
    private Label lblVerticalAngleValue;
    private Label lblVerticalAngleUnit;
    private Label lblHorizontalAngleName;
    private Label lblHorizontalAngleValue;
    private Label lblHorizontalAngleUnit;

    public MainForm()
    {
        // The flag stays raised until the stored settings have been applied to the controls below.
        _initializing = true;
        InitializeComponent();
        // In the designer, stops after layout, so no settings, services or events are set up.
        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;
        // The embedded icon replaces the designer icon only when the resource exists.
        using (var iconStream = typeof(MainForm).Assembly.GetManifestResourceStream("RealSonde.rs41.ico"))
            if (iconStream is not null) Icon = new Icon(iconStream);
        lblStatus.Visible = false;
        _settings = AppSettingsStore.Load();
        // A password that cannot be decrypted or decoded is reported in the status line, and
        // loading continues.
        try { _email.Password = AppSettingsStore.ReadSmtpPassword(_settings); }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or FormatException or PlatformNotSupportedException)
        {
            SetStatus("SMTP-jelszó visszaolvasási hiba: " + ex.Message);
        }
        // The language is set before ApplyLanguage runs, because every label text is chosen
        // through Localization.
        Localization.CurrentLanguage = _settings.Language;
        ApplyLanguage();
        _uploader = new SondeHubUploader(_settings);
        // Clamped to the 400–406 MHz range that InitializeComponent gives the control; for
        // example, a stored 410 becomes 406.
        numFrequency.Value = Math.Clamp(_settings.FrequencyMHz, 400m, 406m);
        swUpload.Checked = _settings.UploadEnabled;
        swEmail.Checked = _settings.EmailEnabled;
        // The rotator switch always starts off and is not saved.
        swRotator.Checked = false;
        _initializing = false;

        menuExit.Click += (_, _) => Close();
        menuSettings.Click += (_, _) => ShowSettings();
        menuStations.DropDownOpening += (_, _) => PopulateStationsMenu();
        menuSetStationPosition.Click += (_, _) => SetStationFromContextMenu();
        menuHelp.Click += (_, _) => { using var helpForm = new HelpForm(); helpForm.ShowDialog(this); };
        // Refreshes only while a sonde is selected.
        _predictionTimer.Tick += async (_, _) => { if (!string.IsNullOrWhiteSpace(_predictionId)) await UpdatePredictionAsync(_predictionId); };
        _emailCheckTimer.Tick += (_, _) => _email.Evaluate(_settings);
        _signalAgeTimer.Tick += (_, _) => UpdateSignalAge();
        // Runs once per debounce. It stops itself, resets e-mail tracking, saves the new frequency
        // and restarts the receiver.
        _tuningDelay.Tick += async (_, _) =>
        {
            _tuningDelay.Stop();
            _email.ResetTracking();
            _settings.FrequencyMHz = numFrequency.Value;
            SaveSettings();
            // Captured before the await so the finally block can tell whether another edit came in
            // meanwhile. Example: edit 1 is restarting when edit 2 arrives; edit 1's finally sees
            // 1 ≠ 2 and leaves _retuning set until edit 2 finishes.
            var tuneSequence = _tuneSequence;
            try { await StartReceiverAsync(); }
            finally { if (tuneSequence == _tuneSequence) _retuning = false; }
        };
        // Each edit clears the display at once and restarts the 400 ms timer with Stop and Start.
        // Spinning through several values therefore restarts the receiver only once, 400 ms after
        // the last change.
        numFrequency.ValueChanged += (_, _) =>
        {
            if (_initializing) return;
            _retuning = true;
            _tuneSequence++;
            ClearCurrentSondeTelemetry();
            _tuningDelay.Stop();
            _tuningDelay.Start();
        };
        swUpload.CheckedChanged += (_, _) =>
        {
            if (_initializing) return;
            // Upload needs a callsign. The switch is turned back off with _initializing raised, so
            // this handler does not run again and save.
            if (swUpload.Checked && string.IsNullOrWhiteSpace(_settings.Callsign))
            {
                _initializing = true;
                swUpload.Checked = false;
                _initializing = false;
                MessageBox.Show(this, Localization.T("A SondeHub-feltöltéshez előbb adjon meg állomásazonosítót a Beállítások menüben.", "Enter your station callsign in Settings before enabling SondeHub upload."), "SondeHub", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            _settings.UploadEnabled = swUpload.Checked;
            _uploader.UpdateSettings(_settings);
            SaveSettings();
        };
        swEmail.CheckedChanged += (_, _) => { if (_initializing) return; _settings.EmailEnabled = swEmail.Checked; SaveSettings(); };
        // The _retuning check runs on the UI thread when the queued action executes, so events
        // queued just before a retune began are dropped as well.
        _receiver.SignalLevelChanged += level => OnUi(() => { if (!_retuning) signalMeterBar.ValueDb = level; });
        _receiver.PacketReceived += p => OnUi(() => { if (!_retuning) ShowPacket(p); });
        _receiver.StatusReceived += status => OnUi(() => { if (!_retuning) ShowStatusOnly(status); });
        // Status messages are shown even while retuning.
        _receiver.StatusChanged += s => OnUi(() => SetStatus(s));
        _uploader.StatusChanged += s => OnUi(() => SetStatus(s));
        // Rejection turns upload off and saves that choice. Setting the switch from here also runs
        // its CheckedChanged handler with the switch off.
        _uploader.ServerRejected += () => OnUi(() =>
        {
            _settings.UploadEnabled = false;
            swUpload.Checked = false;
            SaveSettings();
        });
        // Messages about a sent e-mail, in either language, are suppressed so they do not
        // overwrite the status line. All other e-mail messages are shown.
        _email.StatusChanged += s =>
        {
            OnUi(() =>
            {
                if (s.StartsWith("E-mail elküldve: ", StringComparison.Ordinal) ||
                    s.StartsWith("E-mail sent: ", StringComparison.Ordinal)) return;
                SetStatus(s);
            });
        };
        // Timers, the receiver and the map start only once the form is shown, when its handle
        // exists; OnUi drops any action before that.
        Shown += (_, _) =>
        {
            _predictionTimer.Start();
            _emailCheckTimer.Start();
            _signalAgeTimer.Start();
            _ = StartReceiverAsync();
            _ = SetupMapAsync();
        };
    }

    /// <summary>
    /// Rewrites every fixed caption in the current language and tells the map. It is called at
    /// startup and after the settings dialog.
    /// </summary>
    private void ApplyLanguage()
    {
        Text = AppInfo.DisplayName;
        menuFile.Text = Translate("Fájl", "File");
        menuExit.Text = Translate("Kilépés", "Exit");
        menuSettings.Text = Translate("Beállítások", "Settings");
        menuStations.Text = Translate("Állomások", "Stations");
        menuSetStationPosition.Text = Translate("Saját pozíció beállítása", "Set receiver position");
        menuHelp.Text = Translate("Súgó", "Help");
        lblAltitudeName.Text = Translate("Magasság:", "Altitude:");
        lblMaximumAltitudeName.Text = Translate("Maximális magasság:", "Maximum altitude:");
        lblHorizontalSpeedName.Text = Translate("Vízszintes sebesség:", "Horizontal speed:");
        lblVerticalSpeedName.Text = Translate("Függőleges sebesség:", "Vertical speed:");
        lblTemperatureName.Text = Translate("Hőmérséklet:", "Temperature:");
        lblHumidityName.Text = Translate("Páratartalom:", "Humidity:");
        lblPressureName.Text = Translate("Légnyomás:", "Pressure:");
        lblHeadingName.Text = Translate("Haladási irány:", "Heading:");
        lblBatteryName.Text = Translate("Akkufeszültség:", "Battery:");
        lblSatellitesName.Text = Translate("GPS-műholdak:", "GPS satellites:");
        lblGpsTimeName.Text = Translate("GPS-idő:", "GPS time:");
        lblLastReceivedName.Text = Translate("Utolsó vétel:", "Last received:");
        lblFrameName.Text = Translate("Küldött keret:", "Sonde frame:");
        lblReceivedFramesName.Text = Translate("Vett adatkeretek:", "Received frames:");
        lblDistanceName.Text = Translate("Távolság:", "Distance:");
        lblVerticalAngleName.Text = Translate("V-irány:", "Elevation:");
        lblHorizontalAngleName.Text = Translate("H-irány:", "Azimuth:");
        lblUpload.Text = Translate("SondeHub feltöltés", "SondeHub upload");
        lblEmail.Text = Translate("E-mail riasztás", "E-mail alert");
        lblMultiplexReception.Text = Translate("Multiplikált vétel", "Multi-sonde reception");
        lblRotator.Text = Translate("Forgatóvezérlés", "Rotator control");
        UpdateMapLanguage();
        // Restores the sonde id and the maximum altitude of the current packet; the maximum is
        // shown only once the flight is descending.
        if (_lastPacket is not null && _flights.TryGetValue(_lastPacket.Id, out var flight))
        {
            lblSondeId.Text = _lastPacket.Id;
            lblMaximumAltitudeValue.Text = flight.Descending ? Format(flight.Maximum, 0) : "–";
        }
    }

    /// <summary>
    /// Queues the action with BeginInvoke and silently drops it when the form is disposed,
    /// disposing or has no handle. InvalidOperationException is swallowed for the case where the
    /// handle goes away between the check and the call.
    /// </summary>
    private void OnUi(Action action) { if (!IsDisposed && !Disposing && IsHandleCreated) try { BeginInvoke(action); } catch (InvalidOperationException) { } }
    /// <summary>
    /// An empty or blank message hides the label; Tag keeps the full text while AutoEllipsis
    /// shortens what is shown.
    /// </summary>
    private void SetStatus(string s) { lblStatus.Text = s; lblStatus.Visible = !string.IsNullOrWhiteSpace(s); lblStatus.Tag = s; lblStatus.AutoEllipsis = true; }

    /// <summary>
    /// Takes the frequency from the control, marks a new sonde as awaited and restarts the receiver
    /// with a copy of the settings. The status line is cleared on success. Only the listed startup
    /// exception types are shown; any others leave this method.
    /// </summary>
    private async Task StartReceiverAsync()
    {
        try { _settings.FrequencyMHz = numFrequency.Value; _awaitingNewSonde = true; await _receiver.RestartAsync(_settings.Copy()); SetStatus(string.Empty); }
        catch (Exception ex) when (ex is FileNotFoundException or IOException or System.ComponentModel.Win32Exception or InvalidOperationException) { SetStatus(ex.Message); }
    }

    /// <summary>
    /// Applies the settings dialog. The SMTP password is stored first, and if that fails nothing
    /// else is applied.
    /// </summary>
    private void ShowSettings()
    {
        using var f = new SettingsForm(_settings, _email.Password);
        if (f.ShowDialog(this) != DialogResult.OK) return;
        var old = _settings;
        try
        {
            AppSettingsStore.StoreSmtpPassword(f.Result, f.EmailPassword);
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or PlatformNotSupportedException)
        {
            MessageBox.Show(this, "Az SMTP-jelszó biztonságos mentése nem sikerült: " + ex.Message, "Real Sonde", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        _settings = f.Result;
        Localization.CurrentLanguage = _settings.Language;
        ApplyLanguage();
        _email.Password = f.EmailPassword;
        // Compared against the previous settings object; the receiver restarts only when device
        // index, ppm or gain changed.
        var receiverChanged = old.DeviceIndex != _settings.DeviceIndex || old.Ppm != _settings.Ppm || old.Gain != _settings.Gain;
        // The switches are set with _initializing raised, so their handlers do not save again;
        // SaveSettings below stores everything once.
        _initializing = true;
        swUpload.Checked = _settings.UploadEnabled;
        swEmail.Checked = _settings.EmailEnabled;
        _initializing = false;
        _uploader.UpdateSettings(_settings);
        SaveSettings();
        SetStationOnMap();
        RefreshGeometry();
        if (receiverChanged) { _email.ResetTracking(); _ = StartReceiverAsync(); }
    }
    /// <summary>
    /// Per-user file under the local application data folder.
    /// </summary>
    private static string StationsCsvPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RealSonde", "Stations.csv");
    /// <summary>
    /// Copies the embedded default list only when the file is missing. FileMode.CreateNew throws
    /// IOException if the file appears in the meantime, and callers catch IOException.
    /// </summary>
    private static void EnsureStationsCsv()
    {
        var path = StationsCsvPath;
        if (File.Exists(path)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var resource = typeof(MainForm).Assembly.GetManifestResourceStream("RealSonde.Stations.csv")
            ?? throw new FileNotFoundException("Embedded Stations.csv not found.");
        using var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        resource.CopyTo(file);
    }
    /// <summary>
    /// Drops everything shown for the current sonde. Bumping the sequence discards any prediction
    /// still in flight. _flights and the prediction cache are kept, so a returning sonde still has
    /// its history.
    /// </summary>
    private void ClearCurrentSondeTelemetry()
    {
        _predictionCancellation?.Cancel();
        _predictionSequence++;
        _predictionId = string.Empty;
        _lastPrediction = null;
        ClearPredictionOnMap();
        _lastPacket = null;
        _lastSignalReceivedUtc = null;
        _awaitingNewSonde = true;
        _receivedPackets = 0;
        _seen.Clear();
        _email.ResetTracking();
        lblSondeId.Text = "–";
        lblCoordinates.Text = "lat. –    lon. –";
        foreach (var label in new[] { lblAltitudeValue, lblMaximumAltitudeValue, lblHorizontalSpeedValue, lblVerticalSpeedValue, lblTemperatureValue, lblHumidityValue, lblPressureValue, lblHeadingValue, lblBatteryValue, lblSatellitesValue, lblGpsTimeValue, lblLastReceivedValue, lblFrameValue, lblReceivedFramesValue, lblDistanceValue, lblVerticalAngleValue, lblHorizontalAngleValue }) label.Text = "–";
        lblLastReceivedUnit.Text = string.Empty;
        signalMeterBar.ValueDb = null;
    }

    /// <summary>
    /// Rebuilt each time the menu opens, so edits to the file show up without a restart. Each data
    /// line is "name;frequency". An empty name continues the previous station and is indented. For
    /// example, "Alpha;402.3" followed by ";403,5" gives "Alpha 402.3MHz" and an indented
    /// "403.5MHz". A format error stops the list: the entries before it stay, followed by a
    /// disabled error entry.
    /// </summary>
    private void PopulateStationsMenu()
    {
        menuStations.DropDownItems.Clear();
        try
        {
            EnsureStationsCsv();
            var currentName = string.Empty;
            int lineNumber = 0;
            foreach (var line in File.ReadLines(StationsCsvPath))
            {
                lineNumber++;
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith('#')) continue;
                var fields = line.Split(';');
                // Exactly one semicolon per data line is allowed.
                if (fields.Length != 2) throw new FormatException($"Stations.csv: invalid column count on line {lineNumber}.");
                // Removes a byte order mark that would otherwise stick to the first name.
                var name = fields[0].Trim().TrimStart('\uFEFF');
                // A comma decimal separator is accepted by turning it into a point.
                var valueText = fields[1].Trim().Replace(',', '.');
                if (name.Equals("Állomás", StringComparison.OrdinalIgnoreCase) || name.Equals("Station", StringComparison.OrdinalIgnoreCase)) continue;
                var continuation = name.Length == 0;
                if (continuation && currentName.Length == 0) throw new FormatException($"Stations.csv: missing station name on line {lineNumber}.");
                // Only digits and a decimal point are parsed, so signs and thousands separators
                // fail. The value must lie within the control's range so that the click can assign
                // it.
                if (!decimal.TryParse(valueText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var selectedFrequency) || selectedFrequency < numFrequency.Minimum || selectedFrequency > numFrequency.Maximum)
                    throw new FormatException($"Stations.csv: invalid frequency on line {lineNumber}.");
                if (!continuation) currentName = name;
                // "0.###" drops trailing zeros: 402.300 is shown as "402.3".
                var text = (continuation ? "\u00A0\u00A0\u00A0\u00A0" : name + " ") + selectedFrequency.ToString("0.###", CultureInfo.InvariantCulture) + "MHz";
                var item = new ToolStripMenuItem(text);
                // Setting Value fires ValueChanged, which clears the display and starts the
                // debounced retune.
                item.Click += (_, _) => numFrequency.Value = selectedFrequency;
                menuStations.DropDownItems.Add(item);
            }
            if (menuStations.DropDownItems.Count == 0) { var empty = menuStations.DropDownItems.Add(Localization.T("Üres állomáslista", "Empty station list")); empty.Enabled = false; }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException)
        {
            SetStatus(Localization.T("Állomáslista-hiba: ", "Station list error: ") + ex.Message);
            var error = menuStations.DropDownItems.Add(Localization.T("A lista nem tölthető be", "Unable to load stations"));
            error.Enabled = false;
        }
        // The edit entry is always appended, even after an error, so a broken file can still be
        // opened.
        menuStations.DropDownItems.Add(new ToolStripSeparator());
        menuStations.DropDownItems.Add(Localization.T("Lista szerkesztése", "Edit list"), null, (_, _) => OpenStationsCsv());
    }
    /// <summary>
    /// Opens the file in the program the shell links to .csv files, creating the default copy first
    /// if needed.
    /// </summary>
    private void OpenStationsCsv()
    {
        try { EnsureStationsCsv(); System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StationsCsvPath) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception or InvalidOperationException)
        { SetStatus(Localization.T("Állomáslista-megnyitási hiba: ", "Cannot open station list: ") + ex.Message); }
    }
    /// <summary>
    /// Save failures are shown in the status line and not thrown.
    /// </summary>
    private void SaveSettings() { try { AppSettingsStore.Save(_settings); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { SetStatus(Localization.T("Beállításmentési hiba: ", "Settings save error: ") + ex.Message); } }
    /// <summary>
    /// Hosts the map in WebView2 with its own user data folder. The page comes from an embedded
    /// resource, served by intercepting requests for a fixed https address. All map methods check
    /// _mapReady, which is set only when navigation succeeds.
    /// </summary>
    private async Task SetupMapAsync()
    {
        try
        {
            _web = new WebView2 { Dock = DockStyle.Fill };
            mapPanel.Controls.Add(_web);
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RealSonde", "WebView2");
            Directory.CreateDirectory(data);
            var env = await CoreWebView2Environment.CreateAsync(null, data);
            await _web.EnsureCoreWebView2Async(env);
            // The default menus are turned off so a right-click reaches the page, which posts the
            // point back to OnMapMessage.
            _web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            _web.CoreWebView2.WebMessageReceived += OnMapMessage;
            _web.CoreWebView2.NavigationCompleted += (_, e) =>
            {
                // On a reload, the station, language, last sonde, burst and prediction are sent to
                // the page again.
                _mapReady = e.IsSuccess;
                if (!_mapReady) { SetStatus(Localization.T("Térképbetöltési hiba: ", "Map loading error: ") + e.WebErrorStatus); return; }
                SetStationOnMap();
                UpdateMapLanguage();
                // A saját küldött koordináták visszaolvasása helyett a mentett szondapozíciót helyezzük vissza.
                if (_lastPacket is not null)
                {
                    PutPacketOnMap(_lastPacket);
                    if (_flights.TryGetValue(_lastPacket.Id, out var flight) &&
                        flight.BurstPosition is { } burst)
                        SetActualBurstOnMap(_lastPacket.Id, burst.Lat, burst.Lon);
                }
                // Shows the cached prediction of the current sonde. With no packet yet, it shows
                // the last prediction, which a status-only frame may have started.
                if (_lastPacket is { } selected && _predictionCache.TryGetValue(selected.Id, out var selectedPrediction))
                    PutPredictionOnMap(selectedPrediction);
                else if (_lastPacket is null && _lastPrediction is not null) PutPredictionOnMap(_lastPrediction);
            };
            const string mapUrl = "https://realsonde.local/map.html";
            using var mapStream = typeof(MainForm).Assembly.GetManifestResourceStream("RealSonde.map.html")
                ?? throw new FileNotFoundException("Embedded map.html resource not found.");
            using var mapMemory = new System.IO.MemoryStream();
            await mapStream.CopyToAsync(mapMemory);
            // The page bytes are read once; each request gets a new read-only stream over them.
            var mapBytes = mapMemory.ToArray();
            // Only document requests for this address are sent to the handler, and the handler
            // checks the address again.
            _web.CoreWebView2.AddWebResourceRequestedFilter(mapUrl, CoreWebView2WebResourceContext.Document);
            _web.CoreWebView2.WebResourceRequested += (_, args) =>
            {
                if (!string.Equals(args.Request.Uri, mapUrl, StringComparison.OrdinalIgnoreCase)) return;
                // Replies 200 with no-store, so the page is always taken from the resource.
                args.Response = _web.CoreWebView2.Environment.CreateWebResourceResponse(
                    new System.IO.MemoryStream(mapBytes, writable: false), 200, "OK",
                    "Content-Type: text/html; charset=utf-8\r\nCache-Control: no-store");
            };
            _web.CoreWebView2.Navigate(mapUrl);
        }
        catch (Exception ex) { SetStatus(Localization.T("Térkép/WebView2 nem indítható: ", "Map/WebView2 startup error: ") + ex.Message); }
    }

    /// <summary>
    /// The map posts {type: "contextmenu", lat, lon} on a right-click; the point is kept until the
    /// menu item takes it as the station position.
    /// </summary>
    private void OnMapMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            using var doc = JsonDocument.Parse(e.WebMessageAsJson);
            var root = doc.RootElement;
            // Any message that is not an object with type "contextmenu" and both coordinates is
            // silently ignored.
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("type", out var type) || type.ValueKind != JsonValueKind.String ||
                type.GetString() != "contextmenu" || !root.TryGetProperty("lat", out var lat) || !root.TryGetProperty("lon", out var lon))
                return;
            // GetDouble throws when a coordinate is not a number; the catch below ignores such a
            // message.
            _pendingStationPosition = (lat.GetDouble(), lon.GetDouble());
            // The menu opens at the mouse position on screen.
            stationContextMenu.Show(Cursor.Position);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException) { }
    }

    /// <summary>
    /// Uses the stored right-click point once. The station position is saved, passed to the
    /// uploader, and the map and distance or angle readouts are updated.
    /// </summary>
    private void SetStationFromContextMenu()
    {
        if (_pendingStationPosition is not { } position) return;
        _pendingStationPosition = null;
        _settings.StationLat = position.Lat;
        _settings.StationLon = position.Lon;
        _uploader?.UpdateSettings(_settings);
        SaveSettings();
        SetStationOnMap();
        RefreshGeometry();
    }

    /// <summary>
    /// Returns at once as async void. Script failures with InvalidOperationException are swallowed,
    /// and the language is serialized into a quoted JavaScript string.
    /// </summary>
    private async void UpdateMapLanguage()
    {
        if (!_mapReady || _web?.CoreWebView2 is null) return;
        try { await _web.ExecuteScriptAsync("window.setLanguage(" + JsonSerializer.Serialize(_settings.Language) + ");"); }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Sends the station coordinates as a JSON object to the page's setStation function.
    /// </summary>
    private async void SetStationOnMap()
    {
        if (!_mapReady || _web?.CoreWebView2 is null) return;
        try
        {
            var json = JsonSerializer.Serialize(new { lat = _settings.StationLat, lon = _settings.StationLon });
            await _web.ExecuteScriptAsync($"window.setStation({json});");
        }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Sends the sonde position, with the GPS time as Unix seconds, to the page's updateSonde
    /// function.
    /// </summary>
    private async void PutPacketOnMap(SondePacket p)
    {
        if (!_mapReady || _web?.CoreWebView2 is null) return;
        try
        {
            var json = JsonSerializer.Serialize(new { id = p.Id, frame = p.Frame, time = p.GpsTime.ToUnixTimeSeconds(), lat = p.Lat, lon = p.Lon, alt = p.Alt });
            await _web.ExecuteScriptAsync($"window.updateSonde({json});");
        }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Does nothing for an empty id or for the sonde already selected. Otherwise it shows any
    /// cached prediction at once and then requests a fresh one.
    /// </summary>
    private void StartPredictionForSonde(string id)
    {
        if (string.IsNullOrWhiteSpace(id) || string.Equals(_predictionId, id, StringComparison.OrdinalIgnoreCase)) return;
        _predictionId = id;
        _lastPrediction = _predictionCache.TryGetValue(id, out var cached) ? cached : null;
        if (_lastPrediction is not null) PutPredictionOnMap(_lastPrediction);
        _ = UpdatePredictionAsync(id);
    }

    /// <summary>
    /// Each call cancels the previous request. A result is used only if its sequence is still the
    /// latest and the sonde is still selected. Example: a request with sequence 5 for sonde X is
    /// running when a clear raises the sequence to 6; when 5 returns, it is dropped. A null result
    /// keeps the previous prediction.
    /// </summary>
    private async Task UpdatePredictionAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return;
        var sequence = ++_predictionSequence;
        _predictionCancellation?.Cancel();
        _predictionCancellation?.Dispose();
        var cancellation = _predictionCancellation = new CancellationTokenSource();
        try
        {
            var prediction = await _predictions.GetAsync(id, _predictionCancellation.Token);
            // Checked after the await because the form or the selection may have changed while the
            // request ran.
            if (IsDisposed || Disposing || sequence != _predictionSequence || !string.Equals(_predictionId, id, StringComparison.OrdinalIgnoreCase)) return;
            if (prediction is null) return;
            _predictionCache[id] = prediction;
            _lastPrediction = prediction;
            PutPredictionOnMap(prediction);
        }
        // Only this program's own cancellation is silent; a request that timed out is reported.
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            // Errors are shown only for the most recent request.
            if (sequence == _predictionSequence)
                SetStatus(Localization.T("SondeHub előrejelzés nem érhető el", "SondeHub prediction unavailable") + ": " + ex.Message);
        }
    }

    private async void ClearPredictionOnMap()
    {
        if (!_mapReady || _web?.CoreWebView2 is null) return;
        try { await _web.ExecuteScriptAsync("window.clearPrediction();"); }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Sends the path as [lat, lon] pairs; burst is null when the prediction has no predicted burst
    /// point.
    /// </summary>
    private async void PutPredictionOnMap(SondePrediction prediction)
    {
        if (!_mapReady || _web?.CoreWebView2 is null) return;
        var id = prediction.Id;
        var points = prediction.Points.Select(pt => new[] { pt.Lat, pt.Lon }).ToArray();
        var burst = prediction.PredictedBurst is { } b ? new { lat = b.Lat, lon = b.Lon } : null;
        var landing = prediction.Landing;
        var json = JsonSerializer.Serialize(new { id, points, burst, landing = new { lat = landing.Lat, lon = landing.Lon } });
        try { await _web.ExecuteScriptAsync("window.setPrediction(" + json + ");"); }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Marks the burst point observed in the received flight.
    /// </summary>
    private async void SetActualBurstOnMap(string id, double lat, double lon)
    {
        if (!_mapReady || _web?.CoreWebView2 is null) return;
        var json = JsonSerializer.Serialize(new { id, lat, lon });
        try { await _web.ExecuteScriptAsync("window.setActualBurst(" + json + ");"); }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Rounds down to whole seconds and never goes below zero. For example, 12.9 s gives "12s", and
    /// a frame timestamp slightly in the future gives "0s".
    /// </summary>
    private void UpdateSignalAge()
    {
        if (_lastSignalReceivedUtc is not { } received) { lblLastReceivedUnit.Text = string.Empty; return; }
        var elapsed = (long)Math.Max(0, Math.Floor((DateTimeOffset.UtcNow - received).TotalSeconds));
        lblLastReceivedUnit.Text = elapsed.ToString(CultureInfo.InvariantCulture) + "s";
    }

    /// <summary>
    /// Handles frames that carry status but no position. A different sonde is ignored unless a new
    /// one is awaited, and then it only switches the prediction. A frame older than the last packet
    /// is ignored. Otherwise the frame, battery, receive time and frame counter are updated.
    /// </summary>
    private void ShowStatusOnly(SondeStatus status)
    {
        var differentSonde = _lastPacket is not null && !string.Equals(_lastPacket.Id, status.Id, StringComparison.OrdinalIgnoreCase);
        if (differentSonde && !_awaitingNewSonde) return;
        if (!differentSonde && _lastPacket is not null && status.Received < _lastPacket.Received) return;
        StartPredictionForSonde(status.Id);
        if (differentSonde) return;
        var key = "status:" + status.Id + ":" + status.Frame;
        if (!_seen.Add(key)) return;
        // Emptying the set caps its size; after that, an old key can pass the check once more.
        if (_seen.Count > 5000) _seen.Clear();
        if (_lastPacket is not null && status.Received < _lastPacket.Received) return;
        // Before any packet, the id comes from the status frame.
        if (_lastPacket is null) lblSondeId.Text = status.Id;
        lblFrameValue.Text = status.Frame.ToString(CultureInfo.InvariantCulture);
        if (status.Battery is { } battery) lblBatteryValue.Text = Format(battery, 2);
        lblLastReceivedValue.Text = status.Received.ToLocalTime().ToString("HH:mm:ss");
        _lastSignalReceivedUtc = status.Received.ToUniversalTime();
        UpdateSignalAge();
        lblReceivedFramesValue.Text = (++_receivedPackets).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Shows a new packet. The dedup key includes the GPS time as well as the frame number. The
    /// flight state is updated, and the burst marker is sent once, on the packet where a burst
    /// first appears. The label, geometry and map are then refreshed, the packet is queued for
    /// upload and passed to the e-mail alerts.
    /// </summary>
    private void ShowPacket(SondePacket p)
    {
        var key = p.Id + ":" + p.Frame + ":" + p.GpsTime.ToUnixTimeSeconds(); if (!_seen.Add(key)) return;
        if (_seen.Count > 5000) _seen.Clear();
        // differentSonde is worked out before _lastPacket is replaced. A packet also ends the wait
        // for a new sonde.
        var differentSonde = _lastPacket is not null && !string.Equals(_lastPacket.Id, p.Id, StringComparison.OrdinalIgnoreCase); _lastPacket = p; _awaitingNewSonde = false;
        if (!_flights.TryGetValue(p.Id, out var flight)) { flight = new FlightState(); _flights[p.Id] = flight; }
        var hadBurst = flight.BurstPosition is not null; flight.Add(p);
        StartPredictionForSonde(p.Id);
        if (!hadBurst && flight.BurstPosition is { } burst) SetActualBurstOnMap(p.Id, burst.Lat, burst.Lon);
        lblSondeId.Text = p.Id;
        lblAltitudeValue.Text = Format(p.Alt, 0); lblMaximumAltitudeValue.Text = flight.Descending ? Format(flight.Maximum, 0) : "–";
        // Converts m/s to km/h; for example, 10 m/s shows "36". For the same sonde a missing value
        // keeps the previous text, and for a new sonde it shows a dash.
        SetOptionalValue(lblHorizontalSpeedValue, p.VelH is { } h ? h * 3.6 : null, 0, differentSonde);
        SetOptionalValue(lblVerticalSpeedValue, p.VelV, 1, differentSonde); SetOptionalValue(lblTemperatureValue, p.Temp, 1, differentSonde); SetOptionalValue(lblHumidityValue, p.Humidity, 0, differentSonde); SetOptionalValue(lblPressureValue, p.Pressure, 1, differentSonde);
        lblCoordinates.Text = $"lat. {p.Lat:0.0000000}  lon. {p.Lon:0.0000000}";
        SetOptionalValue(lblHeadingValue, p.Heading, 0, differentSonde); SetOptionalValue(lblBatteryValue, p.Batt, 2, differentSonde);
        // The satellite count follows the same keep-or-dash rule as SetOptionalValue.
        if (p.Sats is not null || differentSonde) lblSatellitesValue.Text = p.Sats?.ToString(CultureInfo.InvariantCulture) ?? "–";
        // The GPS time is shown in UTC and the receive time in local time.
        lblGpsTimeValue.Text = p.GpsTime.ToUniversalTime().ToString("HH:mm:ss");
        lblLastReceivedValue.Text = p.Received.ToLocalTime().ToString("HH:mm:ss");
        _lastSignalReceivedUtc = p.Received.ToUniversalTime();
        UpdateSignalAge();
        lblFrameValue.Text = p.Frame.ToString(CultureInfo.InvariantCulture);
        lblReceivedFramesValue.Text = (++_receivedPackets).ToString(CultureInfo.InvariantCulture);
        RefreshGeometry();
        PutPacketOnMap(p);
        _uploader.Enqueue(p);
        _email.Observe(p);
    }

    /// <summary>
    /// Distance, elevation and azimuth need both a packet and a station. The ! operators assume
    /// HasStation means both station coordinates are set.
    /// </summary>
    private void RefreshGeometry()
    {
        if (_lastPacket is null || !_settings.HasStation) { lblDistanceValue.Text = "–"; lblVerticalAngleValue.Text = "–"; lblHorizontalAngleValue.Text = "–"; return; }
        var (distanceKilometers, azimuthDegrees, elevationDegrees) = Geo.Between(_settings.StationLat!.Value, _settings.StationLon!.Value, _settings.StationAltitude, _lastPacket.Lat, _lastPacket.Lon, _lastPacket.Alt);
        lblDistanceValue.Text = Format(distanceKilometers, 1);
        lblVerticalAngleValue.Text = Format(elevationDegrees, 0);
        lblHorizontalAngleValue.Text = Format(azimuthDegrees, 0);
    }
    /// <summary>
    /// NaN and infinity count as missing. A missing value clears the label only when the sonde has
    /// changed.
    /// </summary>
    private static void SetOptionalValue(Label label, double? newValue, int digits, bool differentSonde)
    { if (newValue is { } value && double.IsFinite(value)) label.Text = Format(value, digits); else if (differentSonde) label.Text = "–"; }
    /// <summary>
    /// Fixed-point with invariant culture; for example, 12.345 with one digit gives "12.3", and
    /// null gives a dash.
    /// </summary>
    private static string Format(double? value, int digits) => value is null ? "–" : value.Value.ToString("F" + digits, CultureInfo.InvariantCulture);
    /// <summary>
    /// Timers are stopped first so no tick runs during teardown. The receiver and uploader are
    /// disposed inside Task.Run, so their awaits do not need the blocked UI thread. Wait gives up
    /// after 5 seconds, and failures there are swallowed.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        _tuningDelay.Stop();
        _predictionTimer.Stop();
        _emailCheckTimer.Stop();
        _signalAgeTimer.Stop();
        _predictionCancellation?.Cancel();
        try
        {
            Task.Run(async () =>
            {
                await _receiver.DisposeAsync();
                if (_uploader is not null) await _uploader.DisposeAsync();
            }).Wait(TimeSpan.FromSeconds(5));
        }
        catch (AggregateException)
        {
        }
        _predictionCancellation?.Dispose();
        _predictions.Dispose();
        _predictionTimer.Dispose();
        _emailCheckTimer.Dispose();
        _signalAgeTimer.Dispose();
        base.OnFormClosing(e);
    }
    protected override void Dispose(bool disposing)
    {
        // Frees the designer container, which owns the station context menu.
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }
    /// <summary>
    /// Ensures the logger is attached only once, even if the window handle is created again.
    /// </summary>
    private bool _telemetryLoggingAttached;
    /// <summary>
    /// Limits write-error reports to the first one.
    /// </summary>
    private bool _telemetryLoggingErrorShown;
    private readonly object _telemetryLogLock = new();
    /// <summary>
    /// Dedup keys "id:frame" for the log. This set is separate from _seen because it is used on the
    /// receiver's thread. It is emptied once it holds more than 5000 keys.
    /// </summary>
    private readonly HashSet<string> _telemetryLoggedFrames = new(StringComparer.Ordinal);

    /// <summary>
    /// Attaches the logger directly, without OnUi, when the handle is created. This happens before
    /// Shown starts the receiver.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        if (_telemetryLoggingAttached || LicenseManager.UsageMode == LicenseUsageMode.Designtime || DesignMode || _receiver is null)
            return;
        _telemetryLoggingAttached = true;
        _receiver.PacketReceived += SaveTelemetryJsonl;
    }

    /// <summary>
    /// Appends each new frame as one JSON line to the day's telemetry log; runs on the receiver's
    /// thread.
    /// </summary>
    private void SaveTelemetryJsonl(SondePacket packet)
    {
        // The lock guards the key set and the file append when events overlap.
        lock (_telemetryLogLock)
        {
            if (!_telemetryLoggedFrames.Add(packet.Id + ":" + packet.Frame)) return;
            if (_telemetryLoggedFrames.Count > 5000) _telemetryLoggedFrames.Clear();
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RealSonde");
                Directory.CreateDirectory(folder);
                // One file per UTC day of the receive time. A frame received shortly after local
                // midnight east of UTC goes into the previous UTC day's file.
                var file = Path.Combine(folder, "telemetry-" + packet.Received.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".jsonl");
                File.AppendAllText(file, JsonSerializer.Serialize(packet) + "\n");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                if (_telemetryLoggingErrorShown) return;
                _telemetryLoggingErrorShown = true;
                // The message is queued to the UI thread because this method runs on the
                // receiver's thread.
                OnUi(() => SetStatus(Localization.T("Telemetrianapló-írási hiba: ", "Telemetry log write error: ") + ex.Message));
            }
        }
    }

    /// <summary>
    /// Layout helper for the telemetry table. With Dock set to Fill, the table cell decides the
    /// real bounds.
    /// </summary>
    private static void ConfigureTelemetryLabel(Label label, string name, int tabIndex, Point location, Size size, Padding margin, string text, ContentAlignment align)
    {
        label.Dock = DockStyle.Fill;
        label.Location = location;
        label.Margin = margin;
        label.Name = name;
        label.Size = size;
        label.TabIndex = tabIndex;
        label.Text = text;
        label.TextAlign = align;
    }

    /// <summary>
    /// Builds the window: a menu strip, a map panel filling the rest, and a left sidebar. The
    /// sidebar holds the frequency box, the sonde id, and a 24-row, three-column telemetry table
    /// with name, value and unit columns; 13-pixel rows separate the groups. Status and switches
    /// sit at the bottom. The frequency box runs from 400 to 406 MHz in 0.005 steps. The
    /// multi-sonde and rotator switches are disabled. Captions start in Hungarian until
    /// ApplyLanguage replaces them.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        var resources = new ComponentResourceManager(typeof(MainForm));
        mainMenu = new MenuStrip();
        menuFile = new ToolStripMenuItem();
        menuExit = new ToolStripMenuItem();
        menuSettings = new ToolStripMenuItem();
        menuStations = new ToolStripMenuItem();
        menuHelp = new ToolStripMenuItem();
        sidebarPanel = new Panel();
        telemetryTable = new TableLayoutPanel();
        lblAltitudeName = new Label();
        lblAltitudeValue = new Label();
        lblAltitudeUnit = new Label();
        lblMaximumAltitudeName = new Label();
        lblMaximumAltitudeValue = new Label();
        lblMaximumAltitudeUnit = new Label();
        lblHorizontalSpeedName = new Label();
        lblHorizontalSpeedValue = new Label();
        lblHorizontalSpeedUnit = new Label();
        lblVerticalSpeedName = new Label();
        lblVerticalSpeedValue = new Label();
        lblVerticalSpeedUnit = new Label();
        lblTemperatureName = new Label();
        lblTemperatureValue = new Label();
        lblTemperatureUnit = new Label();
        lblHumidityName = new Label();
        lblHumidityValue = new Label();
        lblHumidityUnit = new Label();
        lblPressureName = new Label();
        lblPressureValue = new Label();
        lblPressureUnit = new Label();
        lblCoordinates = new Label();
        lblHeadingName = new Label();
        lblHeadingValue = new Label();
        lblHeadingUnit = new Label();
        lblBatteryName = new Label();
        lblBatteryValue = new Label();
        lblBatteryUnit = new Label();
        lblSatellitesName = new Label();
        lblSatellitesValue = new Label();
        lblSatellitesUnit = new Label();
        lblGpsTimeName = new Label();
        lblGpsTimeValue = new Label();
        lblGpsTimeUnit = new Label();
        lblLastReceivedName = new Label();
        lblLastReceivedValue = new Label();
        lblLastReceivedUnit = new Label();
        lblFrameName = new Label();
        lblFrameValue = new Label();
        lblFrameUnit = new Label();
        lblReceivedFramesName = new Label();
        lblReceivedFramesValue = new Label();
        lblReceivedFramesUnit = new Label();
        signalMeterBar = new SignalMeterBar();
        lblDistanceName = new Label();
        lblDistanceValue = new Label();
        lblDistanceUnit = new Label();
        lblVerticalAngleName = new Label();
        lblVerticalAngleValue = new Label();
        lblVerticalAngleUnit = new Label();
        lblHorizontalAngleName = new Label();
        lblHorizontalAngleValue = new Label();
        lblHorizontalAngleUnit = new Label();
        lblSondeId = new Label();
        frequencyPanel = new Panel();
        labelMHz = new Label();
        numFrequency = new FrequencyUpDown();
        lblStatus = new Label();
        switchesPanel = new Panel();
        lblUpload = new Label();
        lblEmail = new Label();
        lblMultiplexReception = new Label();
        lblRotator = new Label();
        swUpload = new MiniSwitch();
        swEmail = new MiniSwitch();
        swMultiplexReception = new MiniSwitch();
        swRotator = new MiniSwitch();
        mapPanel = new Panel();
        stationContextMenu = new ContextMenuStrip(components);
        menuSetStationPosition = new ToolStripMenuItem();
        mainMenu.SuspendLayout();
        sidebarPanel.SuspendLayout();
        telemetryTable.SuspendLayout();
        frequencyPanel.SuspendLayout();
        ((ISupportInitialize)numFrequency).BeginInit();
        switchesPanel.SuspendLayout();
        stationContextMenu.SuspendLayout();
        SuspendLayout();

        mainMenu.Items.AddRange(new ToolStripItem[] { menuFile, menuSettings, menuStations, menuHelp });
        mainMenu.Location = new Point(0, 0);
        mainMenu.Name = "mainMenu";
        mainMenu.Size = new Size(1500, 24);
        mainMenu.TabIndex = 3;

        menuFile.DropDownItems.AddRange(new ToolStripItem[] { menuExit });
        menuFile.Name = "menuFile";
        menuFile.Size = new Size(37, 20);
        menuFile.Text = "Fájl";

        menuExit.Name = "menuExit";
        menuExit.Size = new Size(111, 22);
        menuExit.Text = "Kilépés";

        menuSettings.Name = "menuSettings";
        menuSettings.Size = new Size(75, 20);
        menuSettings.Text = "Beállítások";

        menuStations.Name = "menuStations";
        menuStations.Size = new Size(75, 20);
        menuStations.Text = "Állomások";

        menuHelp.Name = "menuHelp";
        menuHelp.Size = new Size(46, 20);
        menuHelp.Text = "Súgó";

        sidebarPanel.BackColor = SystemColors.Control;
        sidebarPanel.BorderStyle = BorderStyle.Fixed3D;
        sidebarPanel.Controls.Add(telemetryTable);
        sidebarPanel.Controls.Add(lblSondeId);
        sidebarPanel.Controls.Add(frequencyPanel);
        sidebarPanel.Controls.Add(lblStatus);
        sidebarPanel.Controls.Add(switchesPanel);
        sidebarPanel.Dock = DockStyle.Left;
        sidebarPanel.Location = new Point(0, 24);
        sidebarPanel.MinimumSize = new Size(240, 0);
        sidebarPanel.Name = "sidebarPanel";
        sidebarPanel.Size = new Size(253, 771);
        sidebarPanel.TabIndex = 2;

        telemetryTable.ColumnCount = 3;
        telemetryTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140f));
        telemetryTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 62f));
        telemetryTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        telemetryTable.Controls.Add(lblAltitudeName, 0, 0);
        telemetryTable.Controls.Add(lblAltitudeValue, 1, 0);
        telemetryTable.Controls.Add(lblAltitudeUnit, 2, 0);
        telemetryTable.Controls.Add(lblMaximumAltitudeName, 0, 1);
        telemetryTable.Controls.Add(lblMaximumAltitudeValue, 1, 1);
        telemetryTable.Controls.Add(lblMaximumAltitudeUnit, 2, 1);
        telemetryTable.Controls.Add(lblHorizontalSpeedName, 0, 2);
        telemetryTable.Controls.Add(lblHorizontalSpeedValue, 1, 2);
        telemetryTable.Controls.Add(lblHorizontalSpeedUnit, 2, 2);
        telemetryTable.Controls.Add(lblVerticalSpeedName, 0, 3);
        telemetryTable.Controls.Add(lblVerticalSpeedValue, 1, 3);
        telemetryTable.Controls.Add(lblVerticalSpeedUnit, 2, 3);
        telemetryTable.Controls.Add(lblTemperatureName, 0, 5);
        telemetryTable.Controls.Add(lblTemperatureValue, 1, 5);
        telemetryTable.Controls.Add(lblTemperatureUnit, 2, 5);
        telemetryTable.Controls.Add(lblHumidityName, 0, 6);
        telemetryTable.Controls.Add(lblHumidityValue, 1, 6);
        telemetryTable.Controls.Add(lblHumidityUnit, 2, 6);
        telemetryTable.Controls.Add(lblPressureName, 0, 7);
        telemetryTable.Controls.Add(lblPressureValue, 1, 7);
        telemetryTable.Controls.Add(lblPressureUnit, 2, 7);
        telemetryTable.Controls.Add(lblCoordinates, 0, 9);
        telemetryTable.Controls.Add(lblHeadingName, 0, 10);
        telemetryTable.Controls.Add(lblHeadingValue, 1, 10);
        telemetryTable.Controls.Add(lblHeadingUnit, 2, 10);
        telemetryTable.Controls.Add(lblBatteryName, 0, 12);
        telemetryTable.Controls.Add(lblBatteryValue, 1, 12);
        telemetryTable.Controls.Add(lblBatteryUnit, 2, 12);
        telemetryTable.Controls.Add(lblSatellitesName, 0, 13);
        telemetryTable.Controls.Add(lblSatellitesValue, 1, 13);
        telemetryTable.Controls.Add(lblSatellitesUnit, 2, 13);
        telemetryTable.Controls.Add(lblGpsTimeName, 0, 14);
        telemetryTable.Controls.Add(lblGpsTimeValue, 1, 14);
        telemetryTable.Controls.Add(lblGpsTimeUnit, 2, 14);
        telemetryTable.Controls.Add(lblLastReceivedName, 0, 15);
        telemetryTable.Controls.Add(lblLastReceivedValue, 1, 15);
        telemetryTable.Controls.Add(lblLastReceivedUnit, 2, 15);
        telemetryTable.Controls.Add(lblFrameName, 0, 17);
        telemetryTable.Controls.Add(lblFrameValue, 1, 17);
        telemetryTable.Controls.Add(lblFrameUnit, 2, 17);
        telemetryTable.Controls.Add(lblReceivedFramesName, 0, 18);
        telemetryTable.Controls.Add(lblReceivedFramesValue, 1, 18);
        telemetryTable.Controls.Add(lblReceivedFramesUnit, 2, 18);
        telemetryTable.Controls.Add(signalMeterBar, 0, 20);
        telemetryTable.Controls.Add(lblDistanceName, 0, 21);
        telemetryTable.Controls.Add(lblDistanceValue, 1, 21);
        telemetryTable.Controls.Add(lblDistanceUnit, 2, 21);
        telemetryTable.Controls.Add(lblVerticalAngleName, 0, 22);
        telemetryTable.Controls.Add(lblVerticalAngleValue, 1, 22);
        telemetryTable.Controls.Add(lblVerticalAngleUnit, 2, 22);
        telemetryTable.Controls.Add(lblHorizontalAngleName, 0, 23);
        telemetryTable.Controls.Add(lblHorizontalAngleValue, 1, 23);
        telemetryTable.Controls.Add(lblHorizontalAngleUnit, 2, 23);
        telemetryTable.Dock = DockStyle.Top;
        telemetryTable.Location = new Point(0, 98);
        telemetryTable.Margin = new Padding(0);
        telemetryTable.Name = "telemetryTable";
        telemetryTable.Padding = new Padding(8, 0, 1, 0);
        telemetryTable.RowCount = 24;
        foreach (var rowHeight in new[] { 21f, 21f, 21f, 21f, 13f, 21f, 21f, 21f, 13f, 21f, 21f, 13f, 21f, 21f, 21f, 21f, 13f, 21f, 21f, 13f, 30f, 21f, 21f, 21f })
            telemetryTable.RowStyles.Add(new RowStyle(SizeType.Absolute, rowHeight));
        telemetryTable.Size = new Size(249, 473);
        telemetryTable.TabIndex = 0;

        var nameSize = new Size(140, 21);
        var valueSize = new Size(62, 21);
        var unitSize = new Size(38, 21);
        var narrowUnitSize = new Size(37, 21);
        var noMargin = new Padding(0);
        var unitMargin = new Padding(1, 0, 0, 0);
        var left = ContentAlignment.MiddleLeft;
        var right = ContentAlignment.MiddleRight;

        ConfigureTelemetryLabel(lblAltitudeName, "lblAltitudeName", 0, new Point(8, 0), nameSize, noMargin, "Magasság:", left);
        ConfigureTelemetryLabel(lblAltitudeValue, "lblAltitudeValue", 1, new Point(148, 0), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblAltitudeUnit, "lblAltitudeUnit", 2, new Point(210, 0), unitSize, noMargin, "m", left);
        ConfigureTelemetryLabel(lblMaximumAltitudeName, "lblMaximumAltitudeName", 3, new Point(8, 21), nameSize, noMargin, "Maximális magasság:", left);
        ConfigureTelemetryLabel(lblMaximumAltitudeValue, "lblMaximumAltitudeValue", 4, new Point(148, 21), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblMaximumAltitudeUnit, "lblMaximumAltitudeUnit", 5, new Point(210, 21), unitSize, noMargin, "m", left);
        ConfigureTelemetryLabel(lblHorizontalSpeedName, "lblHorizontalSpeedName", 6, new Point(8, 42), nameSize, noMargin, "Vízszintes sebesség:", left);
        ConfigureTelemetryLabel(lblHorizontalSpeedValue, "lblHorizontalSpeedValue", 7, new Point(148, 42), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblHorizontalSpeedUnit, "lblHorizontalSpeedUnit", 8, new Point(210, 42), unitSize, noMargin, "km/h", left);
        ConfigureTelemetryLabel(lblVerticalSpeedName, "lblVerticalSpeedName", 9, new Point(8, 63), nameSize, noMargin, "Függőleges sebesség:", left);
        ConfigureTelemetryLabel(lblVerticalSpeedValue, "lblVerticalSpeedValue", 10, new Point(148, 63), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblVerticalSpeedUnit, "lblVerticalSpeedUnit", 11, new Point(210, 63), unitSize, noMargin, "m/s", left);
        ConfigureTelemetryLabel(lblTemperatureName, "lblTemperatureName", 12, new Point(8, 97), nameSize, noMargin, "Hőmérséklet:", left);
        ConfigureTelemetryLabel(lblTemperatureValue, "lblTemperatureValue", 13, new Point(148, 97), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblTemperatureUnit, "lblTemperatureUnit", 14, new Point(210, 97), unitSize, noMargin, "°C", left);
        ConfigureTelemetryLabel(lblHumidityName, "lblHumidityName", 15, new Point(8, 118), nameSize, noMargin, "Páratartalom:", left);
        ConfigureTelemetryLabel(lblHumidityValue, "lblHumidityValue", 16, new Point(148, 118), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblHumidityUnit, "lblHumidityUnit", 17, new Point(210, 118), unitSize, noMargin, "%", left);
        ConfigureTelemetryLabel(lblPressureName, "lblPressureName", 18, new Point(8, 139), nameSize, noMargin, "Légnyomás:", left);
        ConfigureTelemetryLabel(lblPressureValue, "lblPressureValue", 19, new Point(148, 139), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblPressureUnit, "lblPressureUnit", 20, new Point(210, 139), unitSize, noMargin, "hPa", left);

        telemetryTable.SetColumnSpan(lblCoordinates, 3);
        lblCoordinates.Dock = DockStyle.Fill;
        lblCoordinates.Font = new Font("Segoe UI", 8.5f);
        lblCoordinates.Location = new Point(11, 173);
        lblCoordinates.Name = "lblCoordinates";
        lblCoordinates.Size = new Size(234, 21);
        lblCoordinates.TabIndex = 21;
        lblCoordinates.Text = "lat. –    lon. –";
        lblCoordinates.TextAlign = ContentAlignment.MiddleLeft;

        ConfigureTelemetryLabel(lblHeadingName, "lblHeadingName", 22, new Point(8, 194), nameSize, noMargin, "Haladási irány:", left);
        ConfigureTelemetryLabel(lblHeadingValue, "lblHeadingValue", 23, new Point(148, 194), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblHeadingUnit, "lblHeadingUnit", 24, new Point(210, 194), unitSize, noMargin, "°", left);
        ConfigureTelemetryLabel(lblBatteryName, "lblBatteryName", 25, new Point(8, 228), nameSize, noMargin, "Akkufeszültség:", left);
        ConfigureTelemetryLabel(lblBatteryValue, "lblBatteryValue", 26, new Point(148, 228), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblBatteryUnit, "lblBatteryUnit", 27, new Point(210, 228), unitSize, noMargin, "V", left);
        ConfigureTelemetryLabel(lblSatellitesName, "lblSatellitesName", 28, new Point(8, 249), nameSize, noMargin, "GPS-műholdak:", left);
        ConfigureTelemetryLabel(lblSatellitesValue, "lblSatellitesValue", 29, new Point(148, 249), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblSatellitesUnit, "lblSatellitesUnit", 30, new Point(211, 249), narrowUnitSize, unitMargin, string.Empty, left);
        ConfigureTelemetryLabel(lblGpsTimeName, "lblGpsTimeName", 31, new Point(8, 270), nameSize, noMargin, "GPS-idő:", left);
        ConfigureTelemetryLabel(lblGpsTimeValue, "lblGpsTimeValue", 32, new Point(148, 270), valueSize, noMargin, "–", right);
        lblGpsTimeValue.Font = new Font("Segoe UI", 8f);
        ConfigureTelemetryLabel(lblGpsTimeUnit, "lblGpsTimeUnit", 33, new Point(211, 270), narrowUnitSize, unitMargin, string.Empty, left);
        ConfigureTelemetryLabel(lblLastReceivedName, "lblLastReceivedName", 34, new Point(8, 291), nameSize, noMargin, "Utolsó vétel:", left);
        ConfigureTelemetryLabel(lblLastReceivedValue, "lblLastReceivedValue", 35, new Point(148, 291), valueSize, noMargin, "–", right);
        lblLastReceivedValue.Font = new Font("Segoe UI", 8f);
        ConfigureTelemetryLabel(lblLastReceivedUnit, "lblLastReceivedUnit", 36, new Point(211, 291), narrowUnitSize, unitMargin, string.Empty, ContentAlignment.MiddleCenter);
        ConfigureTelemetryLabel(lblFrameName, "lblFrameName", 37, new Point(8, 325), nameSize, noMargin, "Küldött keret:", left);
        ConfigureTelemetryLabel(lblFrameValue, "lblFrameValue", 38, new Point(148, 325), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblFrameUnit, "lblFrameUnit", 39, new Point(211, 325), narrowUnitSize, unitMargin, string.Empty, left);
        ConfigureTelemetryLabel(lblReceivedFramesName, "lblReceivedFramesName", 40, new Point(8, 346), nameSize, noMargin, "Vett adatkeretek:", left);
        ConfigureTelemetryLabel(lblReceivedFramesValue, "lblReceivedFramesValue", 41, new Point(148, 346), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblReceivedFramesUnit, "lblReceivedFramesUnit", 42, new Point(211, 346), narrowUnitSize, unitMargin, string.Empty, left);

        signalMeterBar.AccessibleRole = AccessibleRole.ProgressBar;
        signalMeterBar.BackColor = SystemColors.Control;
        telemetryTable.SetColumnSpan(signalMeterBar, 3);
        signalMeterBar.Dock = DockStyle.Fill;
        signalMeterBar.Location = new Point(8, 380);
        signalMeterBar.Margin = new Padding(0, 0, 5, 8);
        signalMeterBar.MinimumSize = new Size(60, 18);
        signalMeterBar.Name = "signalMeterBar";
        signalMeterBar.Size = new Size(235, 22);
        signalMeterBar.TabIndex = 44;
        signalMeterBar.TabStop = false;

        ConfigureTelemetryLabel(lblDistanceName, "lblDistanceName", 46, new Point(8, 410), nameSize, noMargin, "Távolság:", left);
        ConfigureTelemetryLabel(lblDistanceValue, "lblDistanceValue", 47, new Point(148, 410), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblDistanceUnit, "lblDistanceUnit", 48, new Point(210, 410), unitSize, noMargin, "km", left);
        ConfigureTelemetryLabel(lblVerticalAngleName, "lblVerticalAngleName", 49, new Point(8, 431), nameSize, noMargin, "V-irány:", left);
        ConfigureTelemetryLabel(lblVerticalAngleValue, "lblVerticalAngleValue", 50, new Point(148, 431), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblVerticalAngleUnit, "lblVerticalAngleUnit", 51, new Point(210, 431), unitSize, noMargin, "°", left);
        ConfigureTelemetryLabel(lblHorizontalAngleName, "lblHorizontalAngleName", 52, new Point(8, 452), nameSize, noMargin, "H-irány:", left);
        ConfigureTelemetryLabel(lblHorizontalAngleValue, "lblHorizontalAngleValue", 53, new Point(148, 452), valueSize, noMargin, "–", right);
        ConfigureTelemetryLabel(lblHorizontalAngleUnit, "lblHorizontalAngleUnit", 54, new Point(210, 452), unitSize, noMargin, "°", left);

        lblSondeId.Dock = DockStyle.Top;
        lblSondeId.Font = new Font("Segoe UI", 10f, FontStyle.Bold);
        lblSondeId.ImageAlign = ContentAlignment.TopCenter;
        lblSondeId.Location = new Point(0, 56);
        lblSondeId.Name = "lblSondeId";
        lblSondeId.Padding = new Padding(9, 8, 0, 0);
        lblSondeId.Size = new Size(249, 42);
        lblSondeId.TabIndex = 1;
        lblSondeId.Text = "–";

        frequencyPanel.Controls.Add(labelMHz);
        frequencyPanel.Controls.Add(numFrequency);
        frequencyPanel.Dock = DockStyle.Top;
        frequencyPanel.Location = new Point(0, 0);
        frequencyPanel.Name = "frequencyPanel";
        frequencyPanel.Padding = new Padding(8, 7, 8, 4);
        frequencyPanel.Size = new Size(249, 56);
        frequencyPanel.TabIndex = 2;

        labelMHz.AutoSize = true;
        labelMHz.BackColor = SystemColors.Window;
        labelMHz.Font = new Font("Segoe UI", 10f);
        labelMHz.Location = new Point(154, 24);
        labelMHz.Name = "labelMHz";
        labelMHz.Size = new Size(38, 19);
        labelMHz.TabIndex = 1;
        labelMHz.Text = "MHz";

        numFrequency.DecimalPlaces = 3;
        numFrequency.Font = new Font("Segoe UI", 16f);
        numFrequency.Increment = 0.005m;
        numFrequency.Location = new Point(36, 13);
        numFrequency.Maximum = 406m;
        numFrequency.Minimum = 400m;
        numFrequency.Name = "numFrequency";
        numFrequency.Size = new Size(176, 36);
        numFrequency.TabIndex = 0;
        numFrequency.TextAlign = HorizontalAlignment.Center;
        numFrequency.Value = 403.500m;

        lblStatus.AutoEllipsis = true;
        lblStatus.Dock = DockStyle.Bottom;
        lblStatus.ForeColor = SystemColors.GrayText;
        lblStatus.Location = new Point(0, 625);
        lblStatus.Name = "lblStatus";
        lblStatus.Padding = new Padding(8, 2, 4, 2);
        lblStatus.Size = new Size(249, 35);
        lblStatus.TabIndex = 3;

        switchesPanel.Controls.Add(lblUpload);
        switchesPanel.Controls.Add(lblEmail);
        switchesPanel.Controls.Add(lblMultiplexReception);
        switchesPanel.Controls.Add(lblRotator);
        switchesPanel.Controls.Add(swUpload);
        switchesPanel.Controls.Add(swEmail);
        switchesPanel.Controls.Add(swMultiplexReception);
        switchesPanel.Controls.Add(swRotator);
        switchesPanel.Dock = DockStyle.Bottom;
        switchesPanel.Location = new Point(0, 660);
        switchesPanel.Name = "switchesPanel";
        switchesPanel.Size = new Size(249, 107);
        switchesPanel.TabIndex = 4;

        lblUpload.Location = new Point(10, 8);
        lblUpload.Name = "lblUpload";
        lblUpload.Size = new Size(178, 20);
        lblUpload.TabIndex = 0;
        lblUpload.Text = "SondeHub feltöltés";

        lblEmail.Location = new Point(10, 32);
        lblEmail.Name = "lblEmail";
        lblEmail.Size = new Size(178, 20);
        lblEmail.TabIndex = 1;
        lblEmail.Text = "E-mail riasztás";

        lblMultiplexReception.Enabled = false;
        lblMultiplexReception.Location = new Point(10, 56);
        lblMultiplexReception.Name = "lblMultiplexReception";
        lblMultiplexReception.Size = new Size(178, 20);
        lblMultiplexReception.TabIndex = 2;
        lblMultiplexReception.Text = "Multiplikált vétel";

        lblRotator.Enabled = false;
        lblRotator.Location = new Point(10, 80);
        lblRotator.Name = "lblRotator";
        lblRotator.Size = new Size(178, 20);
        lblRotator.TabIndex = 3;
        lblRotator.Text = "Forgatóvezérlés";

        swUpload.Location = new Point(205, 8);
        swUpload.Name = "swUpload";
        swUpload.Size = new Size(35, 24);
        swUpload.TabIndex = 4;

        swEmail.Location = new Point(205, 32);
        swEmail.Name = "swEmail";
        swEmail.Size = new Size(35, 24);
        swEmail.TabIndex = 5;

        swMultiplexReception.Enabled = false;
        swMultiplexReception.Location = new Point(205, 56);
        swMultiplexReception.Name = "swMultiplexReception";
        swMultiplexReception.Size = new Size(35, 24);
        swMultiplexReception.TabIndex = 6;

        swRotator.Enabled = false;
        swRotator.Location = new Point(205, 80);
        swRotator.Name = "swRotator";
        swRotator.Size = new Size(35, 24);
        swRotator.TabIndex = 7;

        mapPanel.BackColor = Color.FromArgb(245, 245, 245);
        mapPanel.Dock = DockStyle.Fill;
        mapPanel.Location = new Point(253, 24);
        mapPanel.Name = "mapPanel";
        mapPanel.Size = new Size(1247, 771);
        mapPanel.TabIndex = 1;

        stationContextMenu.Items.AddRange(new ToolStripItem[] { menuSetStationPosition });
        stationContextMenu.Name = "stationContextMenu";
        stationContextMenu.Size = new Size(193, 26);

        menuSetStationPosition.Name = "menuSetStationPosition";
        menuSetStationPosition.Size = new Size(192, 22);
        menuSetStationPosition.Text = "Saját pozíció beállítása";

        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1500, 795);
        Controls.Add(mapPanel);
        Controls.Add(sidebarPanel);
        Controls.Add(mainMenu);
        Font = new Font("Segoe UI", 9f);
        Icon = (Icon)resources.GetObject("$this.Icon")!;
        MainMenuStrip = mainMenu;
        MinimumSize = new Size(960, 650);
        Name = "MainForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Real Sonde v1.88";
        mainMenu.ResumeLayout(false);
        mainMenu.PerformLayout();
        sidebarPanel.ResumeLayout(false);
        telemetryTable.ResumeLayout(false);
        frequencyPanel.ResumeLayout(false);
        frequencyPanel.PerformLayout();
        ((ISupportInitialize)numFrequency).EndInit();
        switchesPanel.ResumeLayout(false);
        stationContextMenu.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
