/*
 * Stores a latitude and longitude pair, checks it against the valid ranges and formats it as
 * degrees, minutes and seconds in the invariant culture.
 */
using System.Globalization;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>A position on the earth in decimal degrees.</summary>
public class GeoCoordinate
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    /// <summary>
    /// Both bounds are inclusive, so a latitude of exactly 90 or a longitude of -180 counts as
    /// valid.
    /// </summary>
    public bool IsValid => !double.IsNaN(Latitude) && !double.IsNaN(Longitude) &&
                           Latitude is >= -90 and <= 90 && Longitude is >= -180 and <= 180;

    /// <summary>
    /// True only at exactly 0,0, which is also what a new, unset coordinate holds.
    /// </summary>
    public bool IsZero => Latitude == 0 && Longitude == 0;

    /// <summary>The position in degrees, minutes and seconds, for example 51°30'26.5"N 0°7'39.9"W.</summary>
    public string ToDMS() => $"{ToDMS(Latitude, 'N', 'S')} {ToDMS(Longitude, 'E', 'W')}";

    /// <summary>
    /// The absolute value is split into whole degrees and minutes, and the sign picks the letter:
    /// for -0.1278, 0.1278*60 = 7.668 gives 7', and 0.668*60 = 40.08 gives 0°7'40.1"W.
    /// </summary>
    private static string ToDMS(double value, char positive, char negative)
    {
        var abs = Math.Abs(value);
        var degrees = (int)abs;
        var minutesValue = (abs - degrees) * 60;
        var minutes = (int)minutesValue;
        var seconds = (minutesValue - minutes) * 60;
        return string.Format(CultureInfo.InvariantCulture, "{0}°{1}'{2:0.0}\"{3}", degrees, minutes, seconds, value < 0 ? negative : positive);
    }
}
