/*
 * Tracks a flight from packets fed in arrival order, keeping the highest altitude with its
 * position. It latches a one-way descent flag once an ascent was seen, two fast-falling frames
 * were counted and altitude sits at least 8 below the peak; the peak's position then becomes the
 * burst position.
 */
namespace RealSonde.Models;

public sealed class FlightState
{
    private bool _ascentObserved;
    private double? _previous;
    private double? _maxLatitude;
    private double? _maxLongitude;
    private int _downFrames;

    public double? Maximum { get; private set; }
    public bool Descending { get; private set; }
    public (double Lat, double Lon)? BurstPosition { get; private set; }

    public void Add(SondePacket packet)
    {
        if (Maximum is null || packet.Alt > Maximum)
        {
            Maximum = packet.Alt;
            _maxLatitude = packet.Lat;
            _maxLongitude = packet.Lon;
        }

        // Without VelV the rate is the altitude change since the previous packet, so 1000 after
        // 1002 gives -2, which counts as a falling frame.
        double verticalRate = packet.VelV ?? (_previous is not null ? packet.Alt - _previous.Value : 0.0);
        if (verticalRate > 0.8)
        {
            _ascentObserved = true;
            _downFrames = 0;
        }
        else if (verticalRate < -0.8)
        {
            _downFrames++;
        }

        if (!Descending && _ascentObserved && _downFrames >= 2 && Maximum is { } max &&
            packet.Alt <= max - 8.0 && _maxLatitude is { } lat && _maxLongitude is { } lon)
        {
            Descending = true;
            BurstPosition = (lat, lon);
        }
        _previous = packet.Alt;
    }
}
