/*
 * Wraps Newtonsoft.Json serialize and deserialize calls in Task.Run so callers can await them on a
 * thread-pool thread. Exceptions from the serializer surface when the returned task is awaited.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Text.Json;
using Newtonsoft.Json;

namespace BrateNex.ClassLibrary.Common.Utility
{
    public static class Json
    {
        public static async Task<T> ToObjectAsync<T>(string value)
        {
            return await Task.Run(() => JsonConvert.DeserializeObject<T>(value));
        }
        public static async Task<string> StringifyAsync(object value)
        {
            return await Task.Run(() => JsonConvert.SerializeObject(value));
        }
    }
}
