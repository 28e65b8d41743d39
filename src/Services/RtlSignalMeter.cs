/*
 * Measures a channel's signal-to-noise ratio from raw RTL-SDR I/Q bytes and declares native
 * bindings to the rtlsdr library. RtlSignalMeter windows up to four evenly spaced blocks and
 * transforms each with its own in-place FFT. It accumulates energy in signal and noise bands
 * across all blocks before forming a single ratio. RtlSdrNative maps library entry points and
 * installs a resolver that looks for the library in the application directory first.
 */
using System.Numerics;

namespace RealSonde.Services;

/// <summary>
/// Estimates the signal-to-noise ratio of the channel 200 kHz below the tuned
/// center. 4096-point spectra at 1.2 MS/s compare the energy within 12 kHz of the
/// channel with the energy 30–70 kHz away from it.
/// </summary>
internal sealed class RtlSignalMeter
{
    private const int FftSize = 4096;
    private const double SampleRate = 1_200_000.0;
    /// <summary>
    /// Negative offset: the wanted channel appears in the negative half of the spectrum, near
    /// signed bin -683.
    /// </summary>
    private const double ChannelOffsetHz = -200_000.0;

    /// <summary>Bytes of interleaved I/Q samples per spectrum frame.</summary>
    internal const int IqByteCount = FftSize * 2;

    /// <summary>
    /// Hann window, computed once and applied to every frame.
    /// </summary>
    private readonly double[] _window = new double[FftSize];
    /// <summary>
    /// Scratch buffer overwritten for every frame of every Measure call.
    /// </summary>
    private readonly Complex[] _bins = new Complex[FftSize];

    internal RtlSignalMeter()
    {
        // Symmetric form over FftSize - 1, zero at both ends.
        for (int i = 0; i < FftSize; i++)
            _window[i] = 0.5 - 0.5 * Math.Cos(2.0 * Math.PI * i / (FftSize - 1));
    }

    /// <summary>Returns dB; 0 when the block is too short to evaluate.</summary>
    internal double Measure(ReadOnlySpan<byte> iq)
    {
        if (iq.Length < IqByteCount)
            return 0.0;

        // Up to four 8192-byte frames are combined; a block shorter than two frames gives one.
        int frames = Math.Min(4, iq.Length / IqByteCount);
        double signal = 0.0, noise = 0.0;
        int signalBins = 0, noiseBins = 0;

        for (int frame = 0; frame < frames; frame++)
        {
            // Frames are spread from the start to the end of the block, rounded down to an even
            // byte so each sample stays an I/Q pair. Example: 20000 bytes give two frames, at
            // offsets 0 and 11808, and the second ends exactly at the buffer end.
            int offset = frames == 1
                ? 0
                : ((iq.Length - IqByteCount) * frame / (frames - 1)) & ~1;
            for (int i = 0; i < FftSize; i++)
            {
                int sample = offset + 2 * i;
                double weight = _window[i];
                // Unsigned 8-bit samples are centered at 127.5 before windowing.
                _bins[i] = new Complex((iq[sample] - 127.5) * weight,
                                       (iq[sample + 1] - 127.5) * weight);
            }
            Transform(_bins);

            for (int i = 0; i < FftSize; i++)
            {
                // Indices above FftSize/2 are negative frequencies; bins are about 293 Hz apart
                // (1.2 MHz / 4096).
                int signedBin = i <= FftSize / 2 ? i : i - FftSize;
                // Distance of the bin from the channel center; bins more than 70 kHz away are
                // ignored.
                double frequency = Math.Abs(signedBin * SampleRate / FftSize - ChannelOffsetHz);
                if (frequency > 70_000)
                    continue;
                double energy = _bins[i].Real * _bins[i].Real + _bins[i].Imaginary * _bins[i].Imaginary;
                // Bins within 12 kHz count as signal and bins 30 to 70 kHz away on either side
                // count as noise; the 12 to 30 kHz gap belongs to neither.
                if (frequency <= 12_000)
                {
                    signal += energy;
                    signalBins++;
                }
                else if (frequency >= 30_000)
                {
                    noise += energy;
                    noiseBins++;
                }
            }
        }

        // Missing bands or a noise band with zero energy yield 0 instead of a division by zero.
        if (signalBins == 0 || noiseBins == 0 || noise <= 0.0)
            return 0.0;

        double signalMean = signal / signalBins;
        double noiseMean = noise / noiseBins;
        // Using mean energy per bin keeps the ratio independent of band widths. The floor avoids
        // the log of zero, and clamping to 0–50 dB makes a channel weaker than the noise read 0.
        return Math.Clamp(10.0 * Math.Log10(Math.Max(1e-12, signalMean / noiseMean)), 0.0, 50.0);
    }

    private static void Transform(Complex[] data)
    {
        // The length must be a power of two; FftSize is 4096.
        int count = data.Length;
        // Bit-reversal permutation: j counts in reversed bit order, and swapping only when i < j
        // moves each pair once.
        for (int i = 1, j = 0; i < count; i++)
        {
            int bit = count >> 1;
            for (; (j & bit) != 0; bit >>= 1)
                j ^= bit;
            j ^= bit;
            if (i < j)
                (data[i], data[j]) = (data[j], data[i]);
        }
        // Iterative radix-2 butterflies, doubling the span on each pass; the negative angle gives
        // the forward transform, without scaling.
        for (int length = 2; length <= count; length <<= 1)
        {
            var step = Complex.FromPolarCoordinates(1.0, -2.0 * Math.PI / length);
            for (int offset = 0; offset < count; offset += length)
            {
                var omega = Complex.One;
                for (int i = 0; i < length / 2; i++)
                {
                    var even = data[offset + i];
                    var odd = omega * data[offset + i + length / 2];
                    data[offset + i] = even + odd;
                    data[offset + i + length / 2] = even - odd;
                    omega *= step;
                }
            }
        }
    }
}

internal static class RtlSdrNative
{
    private const string Lib = "rtlsdr";

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_get_device_count", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern uint GetDeviceCount();

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_get_device_name", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    private static extern System.IntPtr DeviceNamePtr(uint index);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_open", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int Open(out System.IntPtr device, uint index);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_close", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int Close(System.IntPtr device);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_set_center_freq", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int SetCenterFrequency(System.IntPtr device, uint freq);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_set_sample_rate", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int SetSampleRate(System.IntPtr device, uint sampleRate);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_set_freq_correction", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int SetPpm(System.IntPtr device, int ppm);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_set_tuner_gain_mode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int SetGainMode(System.IntPtr device, int manual);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_set_tuner_gain", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int SetGainTenthsDb(System.IntPtr device, int gain);

    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_reset_buffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int ResetBuffer(System.IntPtr device);

    /// <summary>
    /// The Out attribute copies the filled array back to the caller, and received reports how many
    /// bytes arrived.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "rtlsdr_read_sync", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int ReadSync(
        System.IntPtr device,
        [System.Runtime.InteropServices.Out] byte[] bytes,
        int len,
        out int received);

    static RtlSdrNative()
    {
        // Registers Resolve for this assembly's native imports; the runtime accepts only one
        // resolver per assembly.
        System.Runtime.InteropServices.NativeLibrary.SetDllImportResolver(
            typeof(RtlSdrNative).Assembly,
            Resolve);
    }

    private static System.IntPtr Resolve(
        string libraryName,
        System.Reflection.Assembly assembly,
        System.Runtime.InteropServices.DllImportSearchPath? searchPath)
    {
        // Returning zero hands other library names, and lookups that fail here, to the runtime's
        // default search.
        if (libraryName != Lib)
            return System.IntPtr.Zero;

        foreach (string candidate in new[] { "rtlsdr.dll", "librtlsdr.dll" })
        {
            string path = System.IO.Path.Combine(System.AppContext.BaseDirectory, candidate);
            if (System.IO.File.Exists(path)
                && System.Runtime.InteropServices.NativeLibrary.TryLoad(path, out var handle))
            {
                return handle;
            }
        }
        return System.IntPtr.Zero;
    }

    internal static string GetDeviceName(uint index)
    {
        var pointer = DeviceNamePtr(index);
        // A null pointer falls back to a generic name that includes the index.
        return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pointer)
            ?? $"RTL-SDR #{index}";
    }
}
