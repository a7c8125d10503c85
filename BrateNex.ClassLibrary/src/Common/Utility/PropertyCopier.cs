/*
 * Copies objects in three ways. The first is a shallow reflection copy of the readable and
 * writable public instance properties of T. The others are deep copies made by round-tripping
 * through JSON with Newtonsoft.Json or System.Text.Json. The JSON copies keep only what the
 * serializer writes and reads back, and they drop reference cycles instead of failing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace BrateNex.ClassLibrary.Common.Utility
{
    public static class PropertyCopier
    {
        // Copy all public properties from source to destination
        public static void CopyProperties<T>(T source, T destination)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (destination == null) throw new ArgumentNullException(nameof(destination));
                        
            // Properties come from the static type T, not the runtime type, so extra properties of
            // a derived instance are not copied; reference-typed values end up shared, not
            // duplicated.
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
            {
                // Get the value from the original object
                var value = property.GetValue(source);
                
                // Set the value to the new object
                property.SetValue(destination, value);
            }
        }

        /// <summary>
        /// ReferenceLoopHandling.Ignore skips a property that would loop back to an object already
        /// being written, so a cyclic graph comes back with that link missing.
        /// </summary>
        public static T DeepCopyJsonDotNet<T>(T input) =>
    Newtonsoft.Json.JsonConvert.DeserializeObject<T>(
        Newtonsoft.Json.JsonConvert.SerializeObject(input,
            new Newtonsoft.Json.JsonSerializerSettings
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            }));

        /// <summary>
        /// Does a deep copy of an object
        /// </summary>
        /// <typeparam name="T">The type to copy</typeparam>
        /// <param name="source">The source object</param>
        /// <param name="options">Json serializer options</param>        
        /// <returns>Deep copy of an object</returns>
        public static T DeepCloneJson<T>(T source,JsonSerializerOptions options = null)
        {
            if (source is null) return default;

            // These defaults apply only when the caller passes no options. WhenWritingNull omits
            // null properties, so those properties in the copy keep whatever value the target
            // type's constructor gives them.
            options ??= new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles,
                WriteIndented = false,
            };

            var json = JsonSerializer.Serialize(source, options);
            return JsonSerializer.Deserialize<T>(json, options)
                   ?? throw new InvalidOperationException("Deserialization returned null. Check your JsonSerializerOptions.");
        }

        /// <summary>
        /// This variant works with a type known only at run time. Its default options keep null
        /// properties, and it does not throw when deserialization yields null.
        /// </summary>
        public static object DeepCloneJson(object source, Type targetType,JsonSerializerOptions opts = null)
        {
            if (source == null) return null;
            opts ??= new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles
            };

            string json = JsonSerializer.Serialize(source, opts);
            return JsonSerializer.Deserialize(json, targetType, opts);
        }
    }
}
