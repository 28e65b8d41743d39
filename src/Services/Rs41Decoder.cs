/*
 * Turns an interleaved 8-bit I/Q byte stream into decoded RS41 radiosonde frames. Process shifts
 * the signal by one sixth of the input rate, low-pass filters it and decimates it by 25.
 * Demodulate then turns it into an FM sign bit. Ten Phase objects each watch one sample offset for
 * the 64-bit header, then clock out a 320-byte frame with their own timing recovery. FeedDataBit
 * de-masks the frame, checks its CRC blocks, optionally accepts an Rs41Fec repair, suppresses
 * duplicates and raises PacketReceived or StatusReceived. Rs41PtuDecoder keeps calibration
 * fragments per serial across frames and converts the measurement block into temperature, humidity
 * and pressure.
 */
using System.Buffers.Binary;
using System.Numerics;
using RealSonde.Models;

namespace RealSonde.Services;

internal sealed class Rs41Decoder
{
    /// <summary>
    /// One bit spans SamplesPerBit baseband samples, which is why there are exactly that many Phase
    /// objects.
    /// </summary>
    private const int FrameLength = 320, SamplesPerBit = 10;
    private const string HeaderBits = "0000100001101101010100111000100001000100011010010100100000011111";
    private static readonly ulong Header = Convert.ToUInt64(HeaderBits, 2);
    private static readonly byte[] HeaderBytes = [0x86, 0x35, 0xf4, 0x40, 0x93, 0xdf, 0x1a, 0x60];
    private static readonly byte[] Mask =
    [
        0x96, 0x83, 0x3e, 0x51, 0xb1, 0x49, 0x08, 0x98, 0x32, 0x05, 0x59, 0x0e, 0xf9, 0x44, 0xc6, 0x26, 0x21, 0x60, 0xc2,
        0xea, 0x79, 0x5d, 0x6d, 0xa1, 0x54, 0x69, 0x47, 0x0c, 0xdc, 0xe8, 0x5c, 0xf1, 0xf7, 0x76, 0x82, 0x7f, 0x07, 0x99, 0xa2, 0x2c,
        0x93, 0x7c, 0x30, 0x63, 0xf5, 0x10, 0x2e, 0x61, 0xd0, 0xbc, 0xb4, 0xb6, 0x06, 0xaa, 0xf4, 0x23, 0x78, 0x6e, 0x3b, 0xae, 0xbf,
        0x7b, 0x4c, 0xc1
    ];
    private readonly double _tunedMhz;
    /// <summary>
    /// Index into the six-entry mixer tables, which rotate by 60 degrees per input sample; it
    /// persists across Process calls.
    /// </summary>
    private int _mixPhase;
    private int _firstDecimation;
    private int _secondDecimation;
    /// <summary>
    /// Next write slot in the 101-entry ring buffers, so it also marks the oldest stored sample.
    /// </summary>
    private int _filterIndex;
    /// <summary>
    /// Round-robin counter that assigns each baseband sample to one of the ten phases.
    /// </summary>
    private int _samplePhase;
    private long _basebandSample;
    private double _sumI;
    private double _sumQ;
    private double _previousI;
    private double _previousQ;
    private bool _havePrevious;
    /// <summary>
    /// Slow running mean of the FM output, subtracted to cancel a constant frequency offset.
    /// </summary>
    private double _fmMean;
    private double _smoothedFm;
    private readonly Phase[] _phases = Enumerable.Range(0, SamplesPerBit).Select(_ => new Phase()).ToArray();
    private readonly double[] _mixCos = new double[6], _mixSin = new double[6];
    private readonly double[] _filter = new double[101], _ringI = new double[101], _ringQ = new double[101];
    /// <summary>
    /// Keys of recently reported serial and frame-counter pairs; cleared wholesale once it exceeds
    /// 128 entries, after which earlier keys can be reported again.
    /// </summary>
    private readonly HashSet<string> _reportedFrames = new(StringComparer.Ordinal);
    private readonly Rs41PtuDecoder _ptuDecoder = new();
    /// <summary>
    /// Counts header matches, so one physical header seen by several adjacent phases counts more
    /// than once.
    /// </summary>
    internal long SyncCandidates { get; private set; }
    internal long CompletedFrames { get; private set; }
    // A closed frame can fail the first full-frame check while a deep FEC repair
    // still reconstructs it. Counting those closures for every FM phase counts
    // the same physical frame several times, hence its diagnostic name.
    internal long CorrectedFrames { get; private set; }
    internal long ValidFrames { get; private set; }
    internal Rs41Decoder(double tunedMhz)
    {
        _tunedMhz = tunedMhz;
        for (var i = 0; i < 6; i++) {
            var a = 2 * Math.PI * i / 6;
            _mixCos[i] = Math.Cos(a);
            _mixSin[i] = Math.Sin(a);
        }
        // Builds a 101-tap windowed-sinc low-pass: sin(pi n/12)/(pi n) cuts off at 1/24 of the
        // first-stage rate, and the window is the Blackman form.
        var sum = 0.0;
        for (var i = 0; i < _filter.Length; i++) {
            var n = i - (_filter.Length - 1) / 2;
            // The n == 0 limit of the sinc term is 1/12.
            var sinc = n == 0 ? 1.0 / 12 : Math.Sin(Math.PI * n / 12) / (Math.PI * n);
            var window = 0.42 - 0.5 * Math.Cos(2 * Math.PI * i / (_filter.Length - 1)) +
                         0.08 * Math.Cos(4 * Math.PI * i / (_filter.Length - 1));
            _filter[i] = sinc * window;
            sum += _filter[i];
        }
        // Normalising by the tap sum gives the filter unity gain at zero frequency.
        for (var i = 0; i < _filter.Length; i++) _filter[i] /= sum;
    }
    public event Action<SondePacket>? PacketReceived;
    public event Action<SondeStatus>? StatusReceived;
    internal void Process(ReadOnlySpan<byte> iq)
    {
        for (var i = 0; i + 1 < iq.Length; i += 2) {
            var iIn = iq[i] - 127.5;
            var qIn = iq[i + 1] - 127.5;
            var c = _mixCos[_mixPhase];
            var s = _mixSin[_mixPhase];
            _mixPhase = (_mixPhase + 1) % 6;
            // Multiplies the sample by e^(j*2*pi*k/6), shifting the spectrum up by one sixth of
            // the input rate, and accumulates it for a 5-sample boxcar average.
            _sumI += iIn * c - qIn * s;
            _sumQ += iIn * s + qIn * c;
            if (++_firstDecimation < 5) continue;
            _firstDecimation = 0;
            _ringI[_filterIndex] = _sumI / 5;
            _ringQ[_filterIndex] = _sumQ / 5;
            _sumI = _sumQ = 0;
            _filterIndex = (_filterIndex + 1) % _filter.Length;
            // The FIR output is computed only for every fifth first-stage sample, so the total
            // decimation is 5 x 5 = 25 input pairs per baseband sample.
            if (++_secondDecimation < 5) continue;
            _secondDecimation = 0;
            double fi = 0, fq = 0;
            // Walks backwards from the newest sample; the taps are symmetric, so the order does
            // not change the result.
            var j = _filterIndex;
            for (var k = 0; k < _filter.Length; k++) {
                j = (j == 0 ? _filter.Length : j) - 1;
                fi += _ringI[j] * _filter[k];
                fq += _ringQ[j] * _filter[k];
            }
            Demodulate(fi, fq);
        }
    }
    /// <summary>
    /// Drops the first sample only to seed the previous value, then emits one sign bit per baseband
    /// sample.
    /// </summary>
    private void Demodulate(double i, double q)
    {
        if (!_havePrevious) {
            _havePrevious = true;
            _previousI = i;
            _previousQ = q;
            return;
        }
        // These are the cross and dot products of the previous and current samples, so Atan2
        // yields the phase advance between them in (-pi, pi].
        var real = _previousI * q - _previousQ * i;
        var imaginary = _previousI * i + _previousQ * q;
        _previousI = i;
        _previousQ = q;
        var fm = Math.Atan2(real, imaginary);
        // The 0.003 mean tracks slowly; the 0.3 exponential smoother then removes noise from the
        // offset-corrected value before its sign is taken.
        _fmMean += 0.003 * (fm - _fmMean);
        _smoothedFm += 0.3 * (fm - _fmMean - _smoothedFm);
        var sign = _smoothedFm > 0 ? 1 : 0;
        var sample = ++_basebandSample;
        var phase = _samplePhase;
        _samplePhase = (_samplePhase + 1) % SamplesPerBit;
        var p = _phases[phase];
        // A phase only hunts for a header while idle; receiving phases are clocked below on every
        // sample, not only on their own offset.
        if (!p.Receiving) SearchHeader(p, sign, sample);
        // A new header candidate may start on the very baseband sample where a
        // previously received 320-byte frame reaches its end. Searching the
        // other phases must therefore not suppress reception in this phase.
        foreach (var receiving in _phases)
            if (receiving.Receiving) FeedReceivingSample(receiving, sign, sample);
    }
    /// <summary>
    /// Called once every ten baseband samples for a given phase, so Window collects one bit per bit
    /// period.
    /// </summary>
    private void SearchHeader(Phase p, int sign, long sampleIndex)
    {
        // The newest bit enters at the least significant end, so after 64 bits the first received
        // bit sits in the top bit, aligned with HeaderBits.
        p.Window = (p.Window << 1) | (uint)sign;
        if (++p.Seen < 64) return;
        var distance = BitOperations.PopCount(p.Window ^ Header);
        // Up to 3 differing bits accepts a noisy header; 61 or more means the same header with
        // inverted polarity, and later bits are then flipped.
        if (distance <= 3 || distance >= 61) {
            ++SyncCandidates;
            p.Start(distance >= 61, sampleIndex, sign);
        }
    }
    /// <summary>
    /// Early-late timing loop: each sign change nudges NextSymbolSample toward a point half a bit
    /// after the transition.
    /// </summary>
    private void FeedReceivingSample(Phase p, int sign, long sampleIndex)
    {
        if (p.PreviousSign != sign) {
            // Expected transition lies 5 samples before the sampling point. Example:
            // NextSymbolSample 1010, transition at 1003 gives error -2, step -0.36 clamped to
            // -0.35, so sampling moves to 1009.65.
            var error = sampleIndex - (p.NextSymbolSample - 5);
            // Wraps the error into the range -5 to 5 because a transition may belong to the
            // neighbouring bit.
            if (error > 5) error -= SamplesPerBit;
            if (error < -5) error += SamplesPerBit;
            // Ignore only implausibly large jumps.
            if (Math.Abs(error) <= 2.5) p.NextSymbolSample += Math.Clamp(error * 0.18, -0.35, 0.35);
        }
        p.PreviousSign = sign;
        // The sample index is an integer and NextSymbolSample is fractional, so sampling fires at
        // the first sample at or after it.
        if (sampleIndex < p.NextSymbolSample) return;
        FeedDataBit(p, sign ^ (p.Inverted ? 1 : 0));
        p.NextSymbolSample += SamplesPerBit;
    }
    private void FeedDataBit(Phase p, int bit)
    {
        // Bits arrive least significant first within each byte.
        if (bit != 0) p.RawByte |= (byte)(1 << p.BitIndex);
        if (++p.BitIndex < 8) return;
        // Mask repeats every 64 bytes and is indexed by absolute byte position; header bytes 0 to
        // 7 are copied in by Start and never XORed.
        p.Data[p.ByteIndex] = (byte)(p.RawByte ^ Mask[p.ByteIndex % Mask.Length]);
        ++p.ByteIndex;
        p.BitIndex = 0;
        p.RawByte = 0;
        if (p.ByteIndex < FrameLength) return;
        p.Receiving = false;
        ++CompletedFrames;
        var data = p.Data;
        // GPS decoding is attempted only when the status block passes; the block at offset 101 is
        // checked separately because neither decoder covers it.
        var status = TryDecodeStatus(data);
        var gps = status == null ? null : TryDecodeFrame(data, _tunedMhz);
        var crc = CrcValid(data, 101, 0x7a);
        if (status == null || gps == null || !crc) {
            // Repair works on a copy so the unrepaired frame stays intact if the repaired result
            // is rejected.
            var repaired = (byte[])data.Clone();
            if (Rs41Fec.TryRepair(repaired, out var repairedLength)) {
                var repairedStatus = TryDecodeStatus(repaired);
                var repairedGps = repairedStatus == null ? null : TryDecodeFrame(repaired, _tunedMhz);
                var repairedCrc = CrcValid(repaired, 101, 0x7a);
                // Accept repairs only when they improve the same stale CRC
                // failures. Preserve an already clean non-GPS status frame even
                // if a less conservative RS repair manufactures a GPS payload.
                if (repairedStatus != null &&
                    (status == null || (gps == null && repairedGps != null) ||
                     (!crc && repairedCrc && (gps == null || repairedGps != null)))) {
                    data = repaired;
                    status = repairedStatus;
                    gps = repairedGps;
                    // A repair that changes nothing reports zero length and is adopted without
                    // counting as corrected.
                    if (repairedLength > 0) ++CorrectedFrames;
                }
            }
        }
        if (status == null) return;
        // Several phases can close the same frame; this key lets only the first be reported.
        var key = $"{status.Id}:{status.Frame}";
        if (!_reportedFrames.Add(key)) return;
        if (_reportedFrames.Count > 128) _reportedFrames.Clear();
        ++ValidFrames;
        // Called for every new valid frame, even without GPS, so calibration fragments keep
        // accumulating.
        var (temp, hum, pressure) = _ptuDecoder.Decode(data, status.Id, gps?.Alt);
        if (gps != null) {
            gps = gps with { Temp = temp, Humidity = hum, Pressure = pressure };
            PacketReceived?.Invoke(gps);
        } else StatusReceived?.Invoke(status);
    }
    /// <summary>
    /// Requires the block at 57 with type 0x79 and length 0x28 and a good CRC, plus a 6 to 8
    /// character alphanumeric serial. Battery byte 30 gives 3.0; above 25 it is reported as null.
    /// </summary>
    internal static SondeStatus? TryDecodeStatus(byte[] f)
    {
        if (f.Length < FrameLength || f[57] != 0x79 || f[58] != 0x28 || !CrcValid(f, 57, 0x79)) return null;
        var serial = System.Text.Encoding.ASCII.GetString(f, 61, 8).TrimEnd('\0', ' ');
        if (serial.Length < 6 || serial.Any(c => !char.IsAsciiLetterOrDigit(c))) return null;
        var frame = BinaryPrimitives.ReadUInt16LittleEndian(f.AsSpan(59));
        var battery = f[69] / 10.0;
        return new SondeStatus(serial, frame, battery > 25 ? null : battery, DateTimeOffset.UtcNow);
    }
    internal static SondePacket? TryDecodeFrame(byte[] f, double tunedMhz)
    {
        try {
            // Block lengths chain: 57 + 0x28 + 4 = 101, the next block; 101 + 0x2a + 4 = 147.
            if (f.Length < FrameLength || !CrcValid(f, 57, 0x79) || !CrcValid(f, 147, 0x7c) || !CrcValid(f, 274, 0x7b)) return null;
            var serial = System.Text.Encoding.ASCII.GetString(f, 61, 8).TrimEnd('\0', ' ');
            if (serial.Length < 6 || serial.Any(c => !char.IsAsciiLetterOrDigit(c))) return null;
            var frame = BinaryPrimitives.ReadUInt16LittleEndian(f.AsSpan(59));
            var week = BinaryPrimitives.ReadUInt16LittleEndian(f.AsSpan(149));
            var tow = BinaryPrimitives.ReadUInt32LittleEndian(f.AsSpan(151));
            // Time of week is in milliseconds, so 604800000 is one full week.
            if (week < 2000 || tow >= 604800000) return null;
            var gps = new DateTimeOffset(1980, 1, 6, 0, 0, 0, TimeSpan.Zero)
                .AddDays(week * 7).AddMilliseconds(tow);
            // Subtracts the 18-second GPS minus UTC leap-second offset.
            var time = gps.AddSeconds(-18);
            if (time.Year < 2020 || time > DateTimeOffset.UtcNow.AddDays(1)) return null;
            // ECEF position and velocity are stored in centimetres.
            var ecefX = BinaryPrimitives.ReadInt32LittleEndian(f.AsSpan(276)) / 100.0;
            var ecefY = BinaryPrimitives.ReadInt32LittleEndian(f.AsSpan(280)) / 100.0;
            var ecefZ = BinaryPrimitives.ReadInt32LittleEndian(f.AsSpan(284)) / 100.0;
            var lx = BinaryPrimitives.ReadInt16LittleEndian(f.AsSpan(288)) / 100.0;
            var ly = BinaryPrimitives.ReadInt16LittleEndian(f.AsSpan(290)) / 100.0;
            var lz = BinaryPrimitives.ReadInt16LittleEndian(f.AsSpan(292)) / 100.0;
            var p = Math.Sqrt(ecefX * ecefX + ecefY * ecefY);
            if (p < 1) return null;
            var e2 = 6.694379990141124e-3; const double k = 6.739496742276239e-3;
            // Bowring's single-step ECEF-to-geodetic conversion on the WGS84 ellipsoid; e2 and k
            // are its first and second eccentricities squared.
            var theta = Math.Atan2(ecefZ * 6378137.0, p * 6356752.31424518);
            var lat = Math.Atan2(ecefZ + k * 6356752.31424518 * Math.Pow(Math.Sin(theta), 3),
                p - e2 * 6378137.0 * Math.Pow(Math.Cos(theta), 3));
            var lon = Math.Atan2(ecefY, ecefX);
            var n = 6378137.0 / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(lat), 2));
            // Height above the ellipsoid from the prime-vertical radius n at the computed
            // latitude.
            var h = p / Math.Cos(lat) - n;
            var latDeg = lat * 180 / Math.PI;
            var lonDeg = lon * 180 / Math.PI;
            if (h is < -500 or > 60000 || (Math.Abs(latDeg) < 1e-5 && Math.Abs(lonDeg) < 1e-5)) return null;
            // Rotates the ECEF velocity into local north, east and up components.
            var north = -lx * Math.Sin(lat) * Math.Cos(lon) - ly * Math.Sin(lat) * Math.Sin(lon) + lz * Math.Cos(lat);
            var east = -lx * Math.Sin(lon) + ly * Math.Cos(lon);
            var up = lx * Math.Cos(lat) * Math.Cos(lon) + ly * Math.Cos(lat) * Math.Sin(lon) + lz * Math.Sin(lat);
            var horizontal = Math.Sqrt(north * north + east * east);
            // Heading is clockwise from north; east -1, north 0 gives -90 + 360 = 270 degrees.
            var heading = (Math.Atan2(east, north) * 180 / Math.PI + 360) % 360;
            var satellites = f[FrameLength - 26];
            var battery = f[69] / 10.0;
            // Rejects implausible horizontal or vertical speeds in metres per second and satellite
            // counts above 64.
            if (horizontal > 250 || Math.Abs(up) > 200 || satellites > 64) return null;
            return new SondePacket(serial, frame, time, DateTimeOffset.UtcNow, latDeg, lonDeg, h, null, null, null,
                horizontal, up, heading, battery, satellites, tunedMhz, null)
            {
                SondeTime = gps,
                TimeReference = "GPS"
            };
        } catch (Exception ex) when (ex is ArgumentOutOfRangeException or OverflowException) {
            return null;
        }
    }
    /// <summary>
    /// A block is a type byte, a length byte, length payload bytes, then a little-endian CRC-16
    /// over the payload only. The CRC uses polynomial 0x1021, initial value 0xFFFF and no
    /// reflection.
    /// </summary>
    private static bool CrcValid(byte[] data, int pos, byte packetType)
    {
        // Returns false rather than throwing when the header or the whole block would run past the
        // array.
        if (pos + 4 > data.Length || data[pos] != packetType) return false;
        var length = data[pos + 1];
        if (pos + length + 4 > data.Length) return false;
        const int polynomial = 0x1021;
        var crc = 0xffff;
        for (var i = pos + 2; i < pos + length + 2; i++) {
            crc ^= data[i] << 8;
            for (var b = 0; b < 8; b++)
                crc = ((crc & 0x8000) != 0 ? (crc << 1) ^ polynomial : crc << 1) & 0xffff;
        }
        return crc == BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos + length + 2));
    }
    /// <summary>
    /// Per-offset receiver state; Window and Seen persist while receiving, so the header search
    /// resumes immediately once a frame closes.
    /// </summary>
    private sealed class Phase
    {
        public ulong Window;
        public int Seen;
        public bool Receiving;
        public bool Inverted;
        public int ByteIndex;
        public int BitIndex;
        public byte RawByte;
        public readonly byte[] Data = new byte[FrameLength];
        public double NextSymbolSample;
        public int PreviousSign;
        public void Start(bool inverted, long sampleIndex, int sign)
        {
            Receiving = true;
            Inverted = inverted;
            // Writing starts at byte 8 because the header bytes are already known and placed
            // directly.
            ByteIndex = HeaderBytes.Length;
            BitIndex = 0;
            RawByte = 0;
            // The header's last bit was sampled at sampleIndex, so the next bit is due one bit
            // period later.
            NextSymbolSample = sampleIndex + SamplesPerBit;
            PreviousSign = sign;
            Array.Copy(HeaderBytes, Data, HeaderBytes.Length);
        }
    }
}
internal sealed class Rs41PtuDecoder
{
    /// <summary>
    /// Calibration is 51 fragments of 16 bytes, 816 bytes in all; the measurement block starts at
    /// PtuOffset.
    /// </summary>
    private const int CalibrationFragments = 51, BytesPerFragment = 16, PtuOffset = 101;
    /// <summary>
    /// Keyed by serial; cleared entirely when a 17th serial appears, which discards all partial
    /// calibrations.
    /// </summary>
    private readonly Dictionary<string, Calibration> _calibration = new(StringComparer.Ordinal);
    internal (double? Temperature, double? Humidity, double? Pressure) Decode(ReadOnlySpan<byte> frame, string id,
        double? gpsAltitude)
    {
        // Returns all-null readings unless the status block header is present.
        if (frame.Length < 320 || frame[57] != 0x79 || frame[58] != 0x28) return default;
        if (!_calibration.TryGetValue(id, out var calibration)) {
            if (_calibration.Count >= 16) _calibration.Clear();
            _calibration[id] = calibration = new();
        }
        // Fragments are stored before the measurement check so that frames with a bad measurement
        // block still feed calibration.
        calibration.Add(frame);
        if (frame[PtuOffset] != 0x7a || frame[102] != 0x2a || !IsPtuCrcValid(frame)) return default;
        // Twelve little-endian 24-bit counts taken back to back from the measurement payload.
        Span<uint> measured = [UInt24(frame.Slice(103, 3)), UInt24(frame.Slice(106, 3)), UInt24(frame.Slice(109, 3)),
            UInt24(frame.Slice(112, 3)), UInt24(frame.Slice(115, 3)), UInt24(frame.Slice(118, 3)),
            UInt24(frame.Slice(121, 3)), UInt24(frame.Slice(124, 3)), UInt24(frame.Slice(127, 3)),
            UInt24(frame.Slice(130, 3)), UInt24(frame.Slice(133, 3)), UInt24(frame.Slice(136, 3))];
        // Each temperature needs its own set of received fragments and reads its polynomial and
        // trim floats at the given calibration offsets.
        var temp = CalibratedTemperature(calibration, measured[0], measured[1], measured[2], [3, 4, 5, 6], 77, 89);
        var temp2 = CalibratedTemperature(calibration, measured[6], measured[7], measured[8], [3, 4, 18, 19], 293, 305);
        var pressure = ReadPressure(calibration, frame, measured);
        double? humidity = null;
        // Humidity needs the first temperature, fragment 7 and distinct references; the advanced
        // model also needs the second temperature.
        if (temp is { } dry && calibration.Has(7) && measured[4] != measured[5]) {
            if (temp2 is { } wet)
                if (HasAdvancedHumidityCalibration(calibration)) {
                    // Without a measured pressure, estimate it from the GPS altitude.
                    var reference = pressure ?? (gpsAltitude is { } height ? StandardPressure(height) : -1);
                    humidity = AdvancedHumidity(calibration, measured[3], measured[4], measured[5], dry, wet, reference);
                }
            // The empirical formula is also the fallback whenever the advanced model returns null.
            humidity ??= EmpiricalHumidity(calibration, measured[3], measured[4], measured[5], dry);
        }
        return (temp, humidity, pressure);
    }
    private static bool IsPtuCrcValid(ReadOnlySpan<byte> frame)
    {
        if (frame.Length < PtuOffset + 4 || frame[PtuOffset] != 0x7a) return false;
        var length = frame[PtuOffset + 1];
        if (length != 0x2a || PtuOffset + length + 4 > frame.Length) return false;
        const int polynomial = 0x1021;
        var crc = 0xffff;
        for (var i = PtuOffset + 2; i < PtuOffset + 2 + length; i++) {
            crc ^= frame[i] << 8;
            for (var b = 0; b < 8; b++)
                crc = ((crc & 0x8000) != 0 ? (crc << 1) ^ polynomial : crc << 1) & 0xffff;
        }
        return crc == BinaryPrimitives.ReadUInt16LittleEndian(frame.Slice(PtuOffset + 2 + length, 2));
    }
    private static uint UInt24(ReadOnlySpan<byte> b) => (uint)b[0] | ((uint)b[1] << 8) | ((uint)b[2] << 16);
    /// <summary>
    /// Two reference counts f1 and f2 map linearly onto nominal values f1nom and f2nom. The mapped
    /// value is then trimmed and passed through a quadratic polynomial.
    /// </summary>
    private static double? CalibratedTemperature(Calibration c, uint f, uint f1, uint f2, int[] required,
        int polynomialOffset, int trimOffset)
    {
        if (!c.Has(required) || f1 == f2) return null;
        double f1nom = c.Float(61);
        double f2nom = c.Float(65);
        if (double.IsFinite(f1nom) == false || double.IsFinite(f2nom) == false || f1nom <= 0 || f2nom <= f1nom)
            return null;
        double c0 = c.Float(polynomialOffset);
        double c1 = c.Float(polynomialOffset + 4);
        double c2 = c.Float(polynomialOffset + 8);
        double temperatureScale = c.Float(trimOffset);
        double temperatureOffset = c.Float(trimOffset + 4);
        double temperatureCurvature = c.Float(trimOffset + 8);
        var alpha = (f2 - (double)f1) / (f2nom - f1nom);
        if (Math.Abs(alpha) < 1e-12) return null;
        // With this intercept, f / alpha - am equals f1nom when f == f1 and f2nom when f == f2.
        var am = (f1 * f2nom - f2 * f1nom) / (f2 - (double)f1);
        var drift = (f / alpha - am) * temperatureScale;
        // Results outside -150 to 85 become null instead of being clamped.
        return FiniteInRange((c0 + c1 * drift + c2 * drift * drift + temperatureOffset) * (1 + temperatureCurvature),
            -150, 85);
    }
    private static double? EmpiricalHumidity(Calibration c, uint f, uint f1, uint f2, double t)
    {
        double f0Uh = c.Float(117);
        if (double.IsFinite(f0Uh) == false || f0Uh <= 0 || f1 == f2) return null;
        // The count's position between f1 and f2 sets the humidity, less a temperature term t /
        // 5.5.
        var rh = 100 * (350 / f0Uh * ((f - (double)f1) / (f2 - (double)f1)) - 7.5) - t / 5.5;
        // Cold boosts compound: at t = -50 the value is multiplied by 1.3 and then by about 1.083.
        if (t < -20) rh *= 1 + (-20 - t) / 100;
        if (t < -40) rh *= 1 + (-40 - t) / 120;
        return double.IsFinite(rh) ? Math.Clamp(rh, 0, 100) : null;
    }
    /// <summary>
    /// Requires fragments 7 to 18 and 42 to 46.
    /// </summary>
    private static bool HasAdvancedHumidityCalibration(Calibration c)
    {
        for (var i = 7; i <= 18; i++) if (!c.Received[i]) return false;
        for (var i = 42; i <= 46; i++) if (!c.Received[i]) return false;
        return true;
    }
    private static double? AdvancedHumidity(Calibration c, uint f, uint f1, uint f2, double t, double th,
        double pressure)
    {
        double f0H0 = c.Float(117);
        double f0H1 = c.Float(121);
        double tc0 = c.Float(69);
        double tc1 = c.Float(73);
        if (f0H0 == 0 || double.IsFinite(f0H0) == false || double.IsFinite(f0H1) == false || f1 == f2) return null;
        // Interpolates between the floats at 69 and 73 by the count's position between f1 and f2,
        // normalises by f0H0 and scales by f0H1.
        var shf = ((tc0 + (tc1 - tc0) * ((f - (double)f1) / (f2 - (double)f1))) / f0H0 - 1) * f0H1;
        var deltath = (th - 20) / 180;
        // Powers 0 to 5 of the normalised second temperature (th - 20) / 180.
        Span<double> thp = stackalloc double[6];
        var p = 1d;
        for (var i = 0; i < thp.Length; i++) {
            thp[i] = p;
            p *= deltath;
        }
        // Each of three terms weights a cubic in the temperature powers, with coefficients at 698,
        // by a factor from the floats at 678. The summed correction is subtracted from shf.
        if (pressure > 0) {
            var p0 = pressure / 1000;
            var p0k = 1d;
            var pressureSum = 0d;
            for (var k = 0; k < 3; k++) {
                double bk = c.Float(678 + 4 * k);
                var numerator = 1 + bk * p0;
                var denominator = 1 + bk;
                if (Math.Abs(numerator) < 1e-9 || Math.Abs(denominator) < 1e-9) return null;
                var ak = bk * (p0 / numerator - p0k / denominator);
                var lc = 0d;
                for (var l = 0; l < 4; l++) lc += c.Float(698 + 4 * (4 * k + l)) * thp[l];
                pressureSum += ak * lc;
                p0k *= shf;
            }
            shf -= pressureSum;
        }
        var shu = 0d;
        var tci = 1d;
        // Polynomial of degree 6 in shf and 5 in temperature; its 42 floats occupy offsets 125 to
        // 292.
        for (var i = 0; i < 7; i++) {
            for (var j = 0; j < 6; j++) shu += tci * thp[j] * c.Float(125 + 4 * (6 * i + j));
            tci *= shf;
        }
        // Without pressure below -40 degrees adds a fixed offset: t = -52 adds -1.
        if (pressure <= 0 && t < -40) shu += (t + 40) / 12;
        var hw = SaturationVaporPressure(t);
        var hwh = SaturationVaporPressure(th);
        if (hw <= 0 || !double.IsFinite(hw) || !double.IsFinite(hwh)) return null;
        // Rescales by the saturation vapour pressure at th relative to that at t.
        var rh = shu * hwh / hw;
        return double.IsFinite(rh) ? Math.Clamp(rh, 0, 100) : null;
    }
    /// <summary>
    /// Exponential fit of saturation vapour pressure in absolute temperature; NaN at or below
    /// absolute zero makes the caller return null.
    /// </summary>
    private static double SaturationVaporPressure(double temp)
    {
        var t = temp + 273.15;
        if (t <= 0) return double.NaN;
        return Math.Exp(-5800.2206 / t + 1.3914993 + 6.5459673 * Math.Log(t) - 0.048640239 * t + 4.1764768E-05 * t * t -
                        1.4452093E-08 * t * t * t);
    }
    private static double? ReadPressure(Calibration c, ReadOnlySpan<byte> frame, ReadOnlySpan<uint> meas)
    {
        // Requires the listed fragments, the byte 0x50 at calibration offset 543 and three
        // pairwise distinct reference counts so the ratio below is defined.
        if (!c.Has(33, 37, 38, 39, 40, 41, 42) || c.Data[543] != 0x50 || meas[9] == meas[10] || meas[9] == meas[11] ||
            meas[10] == meas[11]) return null;
        // Coefficients are laid out as a[4i + j] for power i of the ratio and power j of
        // oscillatorTemp; unfilled slots stay zero.
        Span<double> a = stackalloc double[25];
        for (var i = 0; i < 7; i++) a[4 * i] = c.Float(606 + i * 4);
        for (var i = 0; i < 4; i++) a[4 * i + 1] = c.Float(634 + i * 4);
        for (var i = 0; i < 4; i++) a[4 * i + 2] = c.Float(650 + i * 4);
        for (var i = 0; i < 3; i++) a[4 * i + 3] = c.Float(666 + i * 4);
        var x = (meas[9] - (double)meas[10]) / (meas[11] - (double)meas[10]);
        if (Math.Abs(x) < 1e-10) return null;
        // a[24] is not summed directly; it divides the ratio to form the polynomial variable.
        var finalCoefficient = a[24] / x;
        // Signed 16-bit value in hundredths, read from the measurement payload.
        var oscillatorTemp = BinaryPrimitives.ReadInt16LittleEndian(frame.Slice(141, 2)) * 0.01;
        var result = 0d;
        var xPow = 1d;
        for (var i = 0; i < 6; i++) {
            var temp = 1d;
            for (var j = 0; j < 4; j++) {
                result += xPow * temp * a[4 * i + j];
                temp *= oscillatorTemp;
            }
            xPow *= finalCoefficient;
        }
        // Out-of-range results become null.
        return FiniteInRange(result, .01, 1200);
    }
    /// <summary>
    /// Piecewise standard atmosphere in hPa with layers starting at 0, 11, 20 and 32 km; the top
    /// layer continues upward without limit. Example: 5000 m gives 1013.25 x (0.88721)^5.2559,
    /// about 540 hPa.
    /// </summary>
    private static double StandardPressure(double altitude)
    {
        // International Standard Atmosphere.
        double p0, t0, lapse, z0;
        if (altitude > 32000) (p0, t0, lapse, z0) = (8.6802, 228.65, 0.0028, 32000);
        else if (altitude > 20000) (p0, t0, lapse, z0) = (54.7489, 216.65, 0.001, 20000);
        else if (altitude > 11000) (p0, t0, lapse, z0) = (226.321, 216.65, 0, 11000);
        else (p0, t0, lapse, z0) = (1013.25, 288.15, -0.0065, 0);
        // In the 11 to 20 km layer lapse is zero, so power is infinite, but only the exponential
        // branch is used there.
        var power = -9.80665 * 0.0289644 / (8.31432 * lapse);
        var height = altitude - z0;
        return lapse != 0
            ? p0 * Math.Pow(1 + lapse * height / t0, power)
            : p0 * Math.Exp(-9.80665 * 0.0289644 * height / (8.31432 * t0));
    }
    private static double? FiniteInRange(double v, double min, double max) =>
        double.IsFinite(v) && v >= min && v <= max ? v : null;
    private sealed class Calibration
    {
        internal readonly byte[] Data = new byte[CalibrationFragments * BytesPerFragment];
        internal readonly bool[] Received = new bool[CalibrationFragments];
        internal void Add(ReadOnlySpan<byte> frame)
        {
            // Each frame carries one fragment index and its 16 bytes; indexes of 51 or more are
            // ignored.
            var index = frame[82];
            if (index >= CalibrationFragments) return;
            // Fragment 0x32 is rewritten on every frame; every other fragment keeps its first
            // copy.
            if (index != 0x32 && Received[index]) return;
            frame.Slice(83, BytesPerFragment).CopyTo(Data.AsSpan(index * BytesPerFragment));
            Received[index] = true;
        }
        internal bool Has(params int[] indexes)
        {
            foreach (var i in indexes) if (!Received[i]) return false;
            return true;
        }
        /// <summary>
        /// Reads a little-endian IEEE single at any byte offset, so one value can straddle two
        /// fragments.
        /// </summary>
        internal float Float(int offset) => BitConverter.Int32BitsToSingle(BinaryPrimitives
            .ReadInt32LittleEndian(Data.AsSpan(offset, 4)));
    }
}
