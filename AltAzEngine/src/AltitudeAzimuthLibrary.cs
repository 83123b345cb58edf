/*
 * Converts a telescope's altitude–azimuth pointing and site latitude into equatorial quantities:
 * declination, hour angle, parallactic angle and a field rotation rate. All inputs and outputs are
 * in degrees; each method converts to radians with the extension helpers, applies spherical
 * trigonometry, and converts back. FindParallacticAngle builds on Declination and HourAngle,
 * recomputing both from the same three inputs.
 */
using System;

namespace AltAzEngine
{
    static class AltitudeAzimuthLibrary
    {
        /// <summary>
        /// Scales the Earth rotation rate by cos(latitude)·cos(azimuth)/cos(altitude), in degrees
        /// per second; the value grows without bound as altitude nears 90 degrees because the
        /// divisor tends to zero.
        /// </summary>
        internal static double RotationRate(double latitudeInDegrees, double aziumthInDegrees, double altitudeInDegrees)
        {
            double cosLatitude = Math.Cos(latitudeInDegrees.ToRadians());
            double cosAzimuth = Math.Cos(aziumthInDegrees.ToRadians());
            double cosAlt = Math.Cos(altitudeInDegrees.ToRadians());

            return AstronomyConstants.EarthRotationRateDegreesPerSecond * cosLatitude * cosAzimuth / cosAlt;
        }

        internal static double Declination(double latitudeInDegrees, double azimuthInDegrees, double altitudeInDegrees)
        {
            double lat = latitudeInDegrees.ToRadians();
            double az = azimuthInDegrees.ToRadians();
            double alt = altitudeInDegrees.ToRadians();

            double sinDec = Math.Sin(alt) * Math.Sin(lat) + Math.Cos(alt) * Math.Cos(az) * Math.Cos(lat);

            // Asin keeps the result within -90 to 90; at altitude 90, sinDec equals sin(latitude),
            // so declination equals latitude.
            return Math.Asin(sinDec).ToDegrees();
        }

        internal static double HourAngle(double latitudeInDegrees, double aziumthInDegrees, double altitudeInDegrees)
        {
            double lat = latitudeInDegrees.ToRadians();
            double az = aziumthInDegrees.ToRadians();
            double alt = altitudeInDegrees.ToRadians();

            double sinH = -1 * Math.Cos(alt) * Math.Sin(az);
            double cosH = Math.Sin(alt) * Math.Cos(lat) - Math.Cos(alt) * Math.Cos(az) * Math.Sin(lat);

            // Atan2 keeps the quadrant, giving -180 to 180; azimuth 90 and altitude 0 give sinH -1
            // and cosH 0, so -90.
            return Math.Atan2(sinH, cosH).ToDegrees();
        }

        internal static double FindParallacticAngle(double latitudeInDegrees, double aziumthInDegrees, double altitudeInDegrees)
        {
            double declination = Declination(latitudeInDegrees, aziumthInDegrees, altitudeInDegrees).ToRadians();
            double hourAngle = HourAngle(latitudeInDegrees, aziumthInDegrees, altitudeInDegrees).ToRadians();
            double lat = latitudeInDegrees.ToRadians();

            double sinAngle = -1 * Math.Cos(lat) * Math.Sin(hourAngle);
            double cosAngle = Math.Sin(lat) * Math.Cos(declination) - Math.Cos(lat) * Math.Cos(hourAngle) * Math.Sin(declination);

            return Math.Atan2(sinAngle, cosAngle).ToDegrees();
        }
    }
}
