/*
 * Accepts a line only when, after leading whitespace, it starts with exactly 640 or 1036 hex
 * digits followed by whitespace or the end. It decodes these into a 320- or 518-byte frame and
 * validates the status block before reading fields from it. Every rejected line yields false and a
 * null status.
 */
namespace RealSonde.Services;

/// <summary>
/// Parses a hex-encoded RS41 frame of 640 or 1036 hex digits and reads the serial,
/// frame number and battery voltage from its CRC-checked 40-byte status block.
/// </summary>
internal static class Rs41RawStatusParser
{
    private const int MinFrameLength = 320;
    private const int LongFrameLength = 518;
    private const int StatusPosition = 57;
    private const int SerialPosition = 61;
    private const int FramePosition = 59;
    private const int BatteryPosition = 69;

    public static bool TryParse(string line, out SondeStatus? status)
    {
        status = null;
        if (string.IsNullOrWhiteSpace(line))
            return false;

        var value = line.AsSpan().TrimStart();
        int count = 0;
        while (count < value.Length && char.IsAsciiHexDigit(value[count]))
            count++;
        // A longer hex run, or other characters directly after the digits, rejects the line.
        if (count is not (640 or 1036) || (count < value.Length && !char.IsWhiteSpace(value[count])))
            return false;

        byte[] frame;
        try { frame = Convert.FromHexString(value[..count]); }
        catch (FormatException) { return false; }

        // Requires block type 0x79 with a 40-byte payload starting at byte 59.
        if (frame[StatusPosition] != 0x79 || frame[58] != 40)
            return false;
        int length = frame[58];
        int crcPosition = FramePosition + length;
        if (crcPosition + 2 > frame.Length)
            return false;
        // The CRC follows the payload at bytes 99 and 100, low byte first, and covers the 40
        // payload bytes.
        int crc = frame[crcPosition] | frame[crcPosition + 1] << 8;
        if (crc != Crc16(frame.AsSpan(FramePosition, length)))
            return false;

        var serialBytes = frame.AsSpan(SerialPosition, 8);
        foreach (byte b in serialBytes)
        {
            // Each serial byte must be printable ASCII other than space.
            if (b is < 33 or > 126)
                return false;
        }
        string serial = System.Text.Encoding.ASCII.GetString(serialBytes);
        int frameNumber = frame[FramePosition] | frame[60] << 8;
        // One unit per tenth of a volt: byte 29 gives 2.9 V. Byte 0 and any byte above 250 fall
        // outside the accepted range and become null.
        double? batteryVoltage = frame[BatteryPosition] / 10.0;
        if (batteryVoltage is < 0.1 or > 25.0)
            batteryVoltage = null;

        status = new SondeStatus(serial, frameNumber, batteryVoltage, DateTimeOffset.UtcNow);
        return true;
    }

    /// <summary>The 0x1021 CRC, initialized to 0xFFFF and processed MSB first.</summary>
    private static ushort Crc16(ReadOnlySpan<byte> data)
    {
        int remainder = 0xFFFF;
        foreach (byte value in data)
        {
            remainder ^= value << 8;
            for (int bit = 0; bit < 8; bit++)
            {
                remainder = (remainder & 0x8000) != 0
                    ? ((remainder << 1) ^ 0x1021) & 0xFFFF
                    : (remainder << 1) & 0xFFFF;
            }
        }
        return (ushort)remainder;
    }
}
