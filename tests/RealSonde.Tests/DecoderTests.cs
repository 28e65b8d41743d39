using RealSonde.Models;
using RealSonde.Services;
using SondeStandIn;

namespace RealSonde.Tests;

/// <summary>The decoder's rules, fed I/Q from the sonde stand-in the way ReceiverService feeds it.</summary>
public class DecoderTests
{
    private static FlightFrame Frame(int frame, double? lat = 47.5) => Files.Frame(frame, lat);

    private static (List<SondePacket> Packets, List<SondeStatus> Statuses) Decode(IEnumerable<byte[]> frames, bool inverted = false,
        double tunedMhz = 403.5)
    {
        using var iq = new MemoryStream();
        SondeTransmitter.Modulate(frames, iq, inverted: inverted);
        var decoder = new Rs41Decoder(tunedMhz);
        var packets = new List<SondePacket>();
        var statuses = new List<SondeStatus>();
        decoder.PacketReceived += packets.Add;
        decoder.StatusReceived += statuses.Add;
        var bytes = iq.ToArray();
        // Blocks as the receiver reads them.
        for (int offset = 0; offset < bytes.Length; offset += 256 * 1024)
            decoder.Process(new ReadOnlySpan<byte>(bytes, offset, Math.Min(256 * 1024, bytes.Length - offset)));
        return (packets, statuses);
    }

    private static IEnumerable<byte[]> Build(params FlightFrame[] frames) =>
        SondeTransmitter.BuildFlight(frames, DateTimeOffset.UtcNow.AddSeconds(-30));

    [Fact]
    public void FlightDecodesToItsValuesAndPtuAfterCalibration()
    {
        // Frames 3..7 carry the temperature and humidity fragments, 33 and 37..42 the pressure ones.
        var numbers = new[] { 3, 4, 5, 6, 7, 33, 37, 38, 39, 40, 41, 42 };
        var (packets, _) = Decode(Build(numbers.Select(n => Frame(n)).ToArray()));

        Assert.Equal(numbers, packets.Select(p => p.Frame));
        var first = packets[0];
        Assert.Equal("S1234567", first.Id);
        Assert.Equal(47.5, first.Lat, 4);
        Assert.Equal(19.1, first.Lon, 4);
        Assert.Equal(12000, first.Alt, 0);
        Assert.Equal(Math.Sqrt(125), first.VelH!.Value, 1);
        Assert.Equal(6, first.VelV!.Value, 1);
        Assert.Equal(8, first.Sats);
        Assert.Equal(2.9, first.Batt!.Value, 2);
        Assert.Equal(403.5, first.FrequencyMHz);
        Assert.Null(first.Temp);
        Assert.Equal(-40.5, packets[3].Temp!.Value, 1);
        Assert.Null(packets[3].Humidity);
        Assert.Equal(42, packets[4].Humidity!.Value, 0);
        Assert.Null(packets[10].Pressure);
        Assert.Equal(190.5, packets[11].Pressure!.Value, 1);
    }

    [Fact]
    public void InvertedPolarityDecodesToo()
    {
        var (packets, _) = Decode(Build(Frame(20), Frame(21)), inverted: true);
        Assert.Equal(new[] { 20, 21 }, packets.Select(p => p.Frame));
    }

    [Fact]
    public void DamagedFramesAreRepairedOrDroppedStatusFramesReportedAndRepeatsReportedOnce()
    {
        var frames = Build(Frame(10), Frame(11), Frame(12, lat: null)).ToList();
        // Five bytes of the status block: within what the two RS codewords correct.
        for (int i = 60; i < 65; i++) frames[0][i] ^= 0xFF;
        // Sixty bytes: thirty in each codeword, beyond repair.
        for (int i = 57; i < 117; i++) frames[1][i] ^= 0x5A;
        frames.Add(frames[2]);

        var (packets, statuses) = Decode(frames);

        Assert.Equal(new[] { 10 }, packets.Select(p => p.Frame));
        Assert.Equal("S1234567", packets[0].Id);
        var status = Assert.Single(statuses);
        Assert.Equal(12, status.Frame);
        Assert.Equal(2.9, status.Battery!.Value, 2);
    }
}
