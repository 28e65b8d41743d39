namespace RealSonde.Services;

/// <summary>What a frame without a usable GPS fix still tells: serial, frame number and battery.</summary>
public sealed record SondeStatus(string Id, int Frame, double? Battery, DateTimeOffset Received);
