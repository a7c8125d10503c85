/*
 * Wraps Newtonsoft.Json deserialising and serialising as extension methods on string and object.
 * Each call runs on a thread-pool task so callers can await it, and any Json.NET exception reaches
 * the caller when the task is awaited.
 */
using Newtonsoft.Json;

namespace BrateNex.Connectivity.Helpers
{
    public static class JsonExtension
    {
        public static async Task<T> ToObjectAsync<T>(this string value)
        {
            return await Task.Run(() =>
            {
                return JsonConvert.DeserializeObject<T>(value);
            });
        }

        public static async Task<string> StringifyAsync(this object value)
        {
            return await Task.Run(() =>
            {
                return JsonConvert.SerializeObject(value);
            });
        }
    }
}
