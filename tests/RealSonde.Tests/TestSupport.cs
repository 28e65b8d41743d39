using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using SondeStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RealSonde.Tests;

/// <summary>Runs Windows Forms work on one UI thread, as the program does, and pumps its messages.</summary>
internal static class Ui
{
    private static readonly BlockingCollection<Action> Work = new();

    static Ui()
    {
        var thread = new Thread(() => { foreach (var action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static void Run(Action action)
    {
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            try { action(); }
            catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            finally { done.Set(); }
        });
        done.Wait();
        error?.Throw();
    }

    /// <summary>Opens the main window as the program does, runs the body on the UI thread, then closes it.</summary>
    public static void RunMainForm(Action<MainForm> body) => Run(() =>
    {
        using var form = new MainForm();
        form.Show();
        body(form);
        form.Close();
    });

    /// <summary>Pumps messages until the condition holds; fails after the timeout.</summary>
    public static void Pump(Func<bool> condition, int timeoutMs = 20000, string what = "condition")
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.ElapsedMilliseconds < timeoutMs, "Timed out waiting for " + what);
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static void Wait(int milliseconds)
    {
        var clock = Stopwatch.StartNew();
        Pump(() => clock.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
    }

    public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target)!;

    public static object? Call(object target, string name, params object?[] args) =>
        target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, args);

    /// <summary>Runs the action on the first visible T once it is open (as a modal dialog, say).</summary>
    public static void OnForm<T>(Action<T> action) where T : Form
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            if (Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible) is not { } form) return;
            timer.Dispose();
            action(form);
        };
        timer.Start();
    }

    /// <summary>
    /// Runs the action and pumps until it has shown a message box, which is closed (it would block
    /// this thread); returns the box's text.
    /// </summary>
    public static string CloseMessageBox(Action action, int timeoutMs = 20000)
    {
        string? text = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
            {
                text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string ?? box.Text;
                box.Close();
            }
        };
        timer.Start();
        action();
        Pump(() => text is not null, timeoutMs, "a message box");
        timer.Stop();
        return text!;
    }
}

/// <summary>The program's files under the test run's fresh HOME.</summary>
internal static class Files
{
    public static string Settings => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RealSonde", "settings.json");
    public static string LocalFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RealSonde");

    /// <summary>Starts from the given settings file text, or from none.</summary>
    public static void ResetSettings(string? json = null)
    {
        if (File.Exists(Settings)) File.Delete(Settings);
        if (json is null) return;
        Directory.CreateDirectory(Path.GetDirectoryName(Settings)!);
        File.WriteAllText(Settings, json);
    }

    /// <summary>Writes a flight as the sonde stand-in transmits it and lets the rtlsdr stand-in play it.</summary>
    public static void Play(params FlightFrame[] flight)
    {
        var path = Path.Combine(Path.GetTempPath(), "realsonde-" + Guid.NewGuid().ToString("N") + ".iq");
        using (var file = File.Create(path))
            SondeTransmitter.Modulate(SondeTransmitter.BuildFlight(flight, DateTimeOffset.UtcNow), file);
        Environment.SetEnvironmentVariable("RTLSDR_STANDIN_IQ", path);
    }

    /// <summary>The messages the SMTP stand-in stored for this recipient.</summary>
    public static List<MimeKit.MimeMessage> Mails(string recipient)
    {
        var folder = Path.Combine(Environment.GetEnvironmentVariable("SMTP_STANDIN_DIR") ?? "/tmp/realsonde-smtp", "mailbox", "new");
        return Directory.GetFiles(folder).Select(f => MimeKit.MimeMessage.Load(f)).Where(m => m.To.ToString() == recipient).ToList();
    }

    public static FlightFrame Frame(int frame, double? lat = 47.5, double alt = 12000, double up = 6) =>
        new("S1234567", frame, lat, lat is null ? null : 19.1, lat is null ? null : alt, 10, -5, up, 8, 2.9, -40.5, 42, 190.5);
}
