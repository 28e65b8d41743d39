using System.Globalization;
using RealSonde.Models;

namespace RealSonde.Services;

/// <summary>
/// Drives one RTL-SDR stick: tunes it 200 kHz above the wanted frequency (the channel the signal
/// meter and the decoder's fs/6 mixer expect), reads I/Q blocks off the UI thread and hands each
/// block to the signal meter and to an RS41 decoder made for the tuned frequency.
/// </summary>
internal sealed class ReceiverService : IAsyncDisposable
{
    private const uint SampleRate = 1_200_000;
    private const double ChannelOffsetMHz = 0.2;
    /// <summary>About a tenth of a second of samples; the driver wants a multiple of 512 bytes.</summary>
    private const int BlockBytes = 256 * 1024;

    private readonly SemaphoreSlim _gate = new(1, 1);
    private IntPtr _device;
    private CancellationTokenSource? _stop;
    private Task? _loop;

    public event Action<double>? SignalLevelChanged;
    public event Action<SondePacket>? PacketReceived;
    public event Action<SondeStatus>? StatusReceived;
    public event Action<string>? StatusChanged;

    /// <summary>The sticks found; empty when there are none or the rtlsdr library is missing.</summary>
    public static List<(int Index, string Name)> GetDevices()
    {
        var devices = new List<(int Index, string Name)>();
        try
        {
            uint count = RtlSdrNative.GetDeviceCount();
            for (uint i = 0; i < count; i++)
                devices.Add(((int)i, RtlSdrNative.GetDeviceName(i)));
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
        }
        return devices;
    }

    /// <summary>
    /// Stops what runs, then opens the configured stick and starts reading on the settings'
    /// frequency. Failures that stop reception throw FileNotFoundException (no library),
    /// InvalidOperationException (no stick) or IOException (open or setup failed).
    /// </summary>
    public async Task RestartAsync(AppSettings settings)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            await StopAsync().ConfigureAwait(false);
            var device = await Task.Run(() => Open(settings)).ConfigureAwait(false);
            _device = device;
            _stop = new CancellationTokenSource();
            var token = _stop.Token;
            double tunedMHz = (double)settings.FrequencyMHz;
            _loop = Task.Factory.StartNew(() => Run(device, tunedMHz, token), token,
                TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        finally { _gate.Release(); }
    }

    public async ValueTask DisposeAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try { await StopAsync().ConfigureAwait(false); }
        finally { _gate.Release(); }
    }

    private async Task StopAsync()
    {
        _stop?.Cancel();
        if (_loop is not null)
            await _loop.ConfigureAwait(false);
        _loop = null;
        _stop?.Dispose();
        _stop = null;
        if (_device != IntPtr.Zero)
        {
            RtlSdrNative.Close(_device);
            _device = IntPtr.Zero;
        }
    }

    private static IntPtr Open(AppSettings settings)
    {
        IntPtr device;
        try
        {
            if (RtlSdrNative.GetDeviceCount() == 0)
                throw new InvalidOperationException(Localization.T("Nem található RTL-SDR eszköz.", "No RTL-SDR device found."));
            if (RtlSdrNative.Open(out device, (uint)settings.DeviceIndex) < 0 || device == IntPtr.Zero)
                throw new IOException(Localization.T("Az RTL-SDR eszköz nem nyitható meg: #", "Cannot open the RTL-SDR device: #") +
                                      settings.DeviceIndex.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
            throw new FileNotFoundException(Localization.T("Az rtlsdr könyvtár nem található.", "The rtlsdr library was not found."), "rtlsdr", ex);
        }

        try
        {
            uint center = (uint)Math.Round(((double)settings.FrequencyMHz + ChannelOffsetMHz) * 1_000_000.0);
            Check(RtlSdrNative.SetSampleRate(device, SampleRate), Localization.T("mintavételi frekvencia", "sample rate"));
            Check(RtlSdrNative.SetCenterFrequency(device, center), Localization.T("frekvencia", "frequency"));
            // The driver refuses to set the correction it already has (0 after opening).
            if (settings.Ppm != 0)
                Check(RtlSdrNative.SetPpm(device, settings.Ppm), "ppm");
            if (settings.Gain == "auto")
                Check(RtlSdrNative.SetGainMode(device, 0), Localization.T("erősítés", "gain"));
            else
            {
                Check(RtlSdrNative.SetGainMode(device, 1), Localization.T("erősítés", "gain"));
                double gainDb = double.Parse(settings.Gain, NumberStyles.Float, CultureInfo.InvariantCulture);
                Check(RtlSdrNative.SetGainTenthsDb(device, (int)Math.Round(gainDb * 10)), Localization.T("erősítés", "gain"));
            }
            Check(RtlSdrNative.ResetBuffer(device), "reset");
            return device;
        }
        catch
        {
            RtlSdrNative.Close(device);
            throw;
        }
    }

    private static void Check(int result, string what)
    {
        if (result < 0)
            throw new IOException(Localization.T("RTL-SDR beállítási hiba (", "RTL-SDR setup error (") + what + "): " +
                                  result.ToString(CultureInfo.InvariantCulture));
    }

    private void Run(IntPtr device, double tunedMHz, CancellationToken token)
    {
        var meter = new RtlSignalMeter();
        var decoder = new Rs41Decoder(tunedMHz);
        decoder.PacketReceived += packet => PacketReceived?.Invoke(packet);
        decoder.StatusReceived += status => StatusReceived?.Invoke(status);
        var buffer = new byte[BlockBytes];
        while (!token.IsCancellationRequested)
        {
            int result = RtlSdrNative.ReadSync(device, buffer, buffer.Length, out int received);
            if (result < 0)
            {
                StatusChanged?.Invoke(Localization.T("RTL-SDR olvasási hiba: ", "RTL-SDR read error: ") +
                                      result.ToString(CultureInfo.InvariantCulture));
                return;
            }
            var block = new ReadOnlySpan<byte>(buffer, 0, Math.Min(received, buffer.Length));
            if (block.Length == 0)
                continue;
            SignalLevelChanged?.Invoke(meter.Measure(block));
            decoder.Process(block);
        }
    }
}
