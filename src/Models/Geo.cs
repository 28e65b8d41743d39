/*
 * Computes haversine ground distance on a sphere of radius 6,371 km, the initial bearing, and an
 * elevation angle that allows for Earth's curvature.
 */
namespace RealSonde.Models;

public static class Geo
{
    // Great-circle horizontal distance, initial bearing from-first-to-second, plus the
    // elevation angle from the first point to the second.
    public static (double DistanceKm, double BearingDeg, double ElevationDeg) Between(double lat1, double lon1, double alt1,
        double lat2, double lon2, double alt2)
    {
        const double radius = 6_371_000.0;
        double la1 = lat1 * Math.PI / 180.0, la2 = lat2 * Math.PI / 180.0;
        double deltaLat = (lat2 - lat1) * Math.PI / 180.0, deltaLon = (lon2 - lon1) * Math.PI / 180.0;
        double meanSin = Math.Pow(Math.Sin(deltaLat / 2), 2) + Math.Cos(la1) * Math.Cos(la2) * Math.Pow(Math.Sin(deltaLon / 2), 2);
        // Clamping keeps rounding error from pushing the Asin argument past 1.
        double distance = 2.0 * radius * Math.Asin(Math.Sqrt(Math.Clamp(meanSin, 0, 1))); // meters
        double bearingY = Math.Sin(deltaLon) * Math.Cos(la2);
        double bearingX = Math.Cos(la1) * Math.Sin(la2) - Math.Sin(la1) * Math.Cos(la2) * Math.Cos(deltaLon);
        // Atan2 yields -180 to 180 degrees; adding 360 and taking the remainder maps, for example,
        // -90 to 270.
        double bearing = (Math.Atan2(bearingY, bearingX) * 180.0 / Math.PI + 360.0) % 360.0;
        // The second point sits distance²/2R below the local horizon, about 785 m at 100 km;
        // distances under 1 m are treated as 1 m.
        double elevation = Math.Atan2(alt2 - alt1 - distance * distance / (2.0 * radius), Math.Max(1.0, distance)) * 180.0 / Math.PI;
        return (distance / 1000.0, bearing, elevation);
    }
}
