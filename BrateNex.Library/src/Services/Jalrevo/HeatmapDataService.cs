/*
 * Generates random heat-map points around a centre and keeps the last set in a shared memory cache
 * under one fixed key. GetHeatPointsAsync returns the cached list when the centre, radius and
 * count match exactly. Otherwise it calls GeneratePointsAsync, stores the new list with a
 * five-minute sliding expiry and returns it. InvalidateCache and Dispose remove the entry, so
 * anything else reading that key from the same cache loses it too.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using Microsoft.Extensions.Caching.Memory;

namespace BrateNex.Library.Services.Jalrevo
{
    public class HeatmapDataService : IDisposable
    {
        private readonly IMemoryCache _cache;
        private bool _disposed;
        private const string CacheKey = "heatmap_points";
        private readonly Random _rng = new();

        public HeatmapDataService(IMemoryCache cache) => _cache = cache;

        /// <summary>
        /// The cache key is fixed and the entry records its centre, radius and count, so a call with
        /// different values regenerates the points and replaces the entry.
        /// </summary>
        public async Task<IReadOnlyList<HeatPoint>> GetHeatPointsAsync(
            double centerLat, double centerLng,
            double radiusKm, int maxPoints)
        {
            // Comparisons use exact double equality, so a centre that differs only by rounding
            // misses the cache and regenerates the points.
            if (_cache.TryGetValue(CacheKey, out (double lat, double lng, double r, int n, IReadOnlyList<HeatPoint> pts) cached)
                && cached.pts is not null && cached.lat == centerLat && cached.lng == centerLng
                && cached.r == radiusKm && cached.n == maxPoints)
                return cached.pts;

            var points = await GeneratePointsAsync(centerLat, centerLng, radiusKm, maxPoints);

            // Size counts the entry as its number of points against the cache's SizeLimit, when
            // one is configured. Low priority puts it among the first entries evicted under memory
            // pressure.
            var options = new MemoryCacheEntryOptions
            {
                Size = points.Count,
                SlidingExpiration = TimeSpan.FromMinutes(5),
                Priority = CacheItemPriority.Low
            };
            _cache.Set(CacheKey, (centerLat, centerLng, radiusKm, maxPoints, (IReadOnlyList<HeatPoint>)points), options);
            return points;
        }

        public void InvalidateCache() => _cache.Remove(CacheKey);

        private Task<List<HeatPoint>> GeneratePointsAsync(
            double centerLat, double centerLng, double radiusKm, int count)
        {
            // Converts the radius to degrees using about 111 km per degree of latitude; longitude
            // degrees grow as the radius is divided by cos(latitude). Example: radiusKm 11.1 at
            // latitude 60 gives degLat 0.1 and degLng 11.1 / (111 × 0.5) = 0.2.
            double degLat = radiusKm / 111.0;
            double degLng = radiusKm / (111.0 * Math.Cos(centerLat * Math.PI / 180.0));
            var points = new List<HeatPoint>(count);

            var hotspots = new[]
            {
                (lat: centerLat+degLat*0.3,  lng: centerLng-degLng*0.4, w: 0.95),
                (lat: centerLat-degLat*0.4,  lng: centerLng+degLng*0.5, w: 0.80),
                (lat: centerLat+degLat*0.1,  lng: centerLng+degLng*0.1, w: 0.70)
            };

            for (int i = 0; i < count; i++)
            {
                // About 60% of points cluster around one of the three hotspots, within a quarter
                // of the radius, weighted 0.7 to 1.0 times that hotspot's weight. The rest spread
                // over the whole area with weights from 0.1 to 0.6.
                if (_rng.NextDouble() < 0.6)
                {
                    var h = hotspots[_rng.Next(hotspots.Length)];
                    const double hotspotSpread = 0.25;
                    double angle = _rng.NextDouble() * 2 * Math.PI;
                    double r = _rng.NextDouble() * hotspotSpread;
                    points.Add(new HeatPoint
                    {
                        Lat = h.lat + degLat * r * Math.Sin(angle),
                        Lng = h.lng + degLng * r * Math.Cos(angle),
                        Weight = h.w * (0.7 + _rng.NextDouble() * 0.3)
                    });
                }
                else
                {
                    double theta, u;
                    do { theta = _rng.NextDouble() * 2 * Math.PI; u = _rng.NextDouble(); }
                    while (u > 1.0);
                    // Taking the square root of a uniform value spreads the points evenly over the
                    // disc's area instead of crowding them at the centre.
                    u = Math.Sqrt(u);
                    points.Add(new HeatPoint
                    {
                        Lat = centerLat + degLat * u * Math.Sin(theta),
                        Lng = centerLng + degLng * u * Math.Cos(theta),
                        Weight = 0.1 + _rng.NextDouble() * 0.5
                    });
                }
            }
            return Task.FromResult(points);
        }

        public void Dispose()
        {
            if (!_disposed) { InvalidateCache(); _disposed = true; }
        }
    }
}
