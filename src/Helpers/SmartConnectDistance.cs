/*
 * Uses the spherical law of cosines on a sphere of 3958.8 miles radius, then converts the miles to
 * the requested unit.
 */
using System;

namespace PelraLix.Helpers
{
    public static class SmartConnectDistance
    {
        private const double EarthRadiusMiles = 3958.8;

        /// <summary>
        /// Great-circle distance between two points given in degrees: 'M' miles, 'K' kilometres, 'N' nautical miles.
        /// </summary>
        public static double distance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            double phi1 = ToRadians(lat1);
            double phi2 = ToRadians(lat2);
            double cosine = Math.Sin(phi1) * Math.Sin(phi2) + Math.Cos(phi1) * Math.Cos(phi2) * Math.Cos(ToRadians(lon1 - lon2));
            // Rounding can push the cosine just past ±1, for example for two identical points, and
            // Acos would then give NaN, so the value is clamped first.
            double miles = Math.Acos(Math.Clamp(cosine, -1.0, 1.0)) * EarthRadiusMiles;

            switch (unit)
            {
                case 'K':
                    return miles * 1.609344;
                case 'N':
                    // Miles become kilometres, then nautical miles at 1.852 km each.
                    return miles * 1.609344 / 1.852;
                // Any other character, lowercase 'k' included, gives miles.
                default:
                    return miles;
            }
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
