/*
 * Spherical-earth helpers on a 6371 km sphere. HeatPoint is an immutable weighted coordinate.
 * OffsetCoordinate moves a point a given distance along a bearing. DistanceKm gives the haversine
 * great-circle distance between two points. Coordinates are in degrees and bearings in radians.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public sealed class HeatPoint
    {
        public double Lat { get; init; }
        public double Lng { get; init; }
        public double Weight { get; init; }    // ppm, CNS score, etc.
    }

    public static class GeoHelper
    {
        private const double EarthRadiusKm = 6371.0;

        /// <summary>
        /// Offset a lat/lng by <paramref name="distanceKm"/> along
        /// <paramref name="bearingRadians"/> (measured clockwise from north).
        /// </summary>
        public static (double lat, double lng) OffsetCoordinate(
            double originLat, double originLng,
            double distanceKm, double bearingRadians)
        {
            // d is the angular distance in radians; for example, 10 km gives 10 / 6371, about
            // 0.00157.
            double lat1 = originLat * Math.PI / 180.0,
                   lon1 = originLng * Math.PI / 180.0,
                   d = distanceKm / EarthRadiusKm;

            // Haversine / spherical destination-point formula
            double lat2 = Math.Asin(
                            Math.Sin(lat1) * Math.Cos(d) +
                            Math.Cos(lat1) * Math.Sin(d) * Math.Cos(bearingRadians));

            // The longitude is not wrapped, so it can fall outside -180 to 180 degrees when the
            // path crosses the antimeridian.
            double lon2 = lon1 + Math.Atan2(
                            Math.Sin(bearingRadians) * Math.Sin(d) * Math.Cos(lat1),
                            Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));

            return (  /* lat   */ lat2 * 180.0 / Math.PI,
                      /* lng   */ lon2 * 180.0 / Math.PI );
        }

        /// <summary>Great-circle distance in km.</summary>
        public static double DistanceKm(double lat1, double lng1,
                                        double lat2, double lng2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180.0;
            double dLng = (lng2 - lng1) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180) *
                       Math.Cos(lat2 * Math.PI / 180) *
                       Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            // a is the squared half-chord. With both latitudes at 0 and a 1 degree longitude gap,
            // a ≈ 7.6e-5 and the result is about 111.2 km.
            return 12742 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)); // 2·R
        }
    }
}
