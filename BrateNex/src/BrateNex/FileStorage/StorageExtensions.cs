/*
 * Static helpers that store any object as a JSON .txt file or raw bytes as a .bin file and read
 * them back, catching every exception and reporting failure as false, default or null instead of
 * throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BrateNex.FileStorage
{
    public static class StorageExtensions
    {
        /// <summary>
        /// The path is given without an extension and ".txt" is appended, so pass "dir/name", not
        /// "dir/name.txt".
        /// </summary>
        public static async Task<bool> SaveAsync<T>(string path, T content)
        {
            try
            {
                using (FileStream fileStream = File.Create(path + ".txt"))
                {
                    string fileData = JsonConvert.SerializeObject(content);

                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        await writer.WriteAsync(fileData);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static async Task<bool> SaveBinAsync(string path, byte[] content)
        {
            try
            {
                FileStream fileStream = File.Open(path + ".bin", FileMode.Create);
                // With leaveOpen false, disposing the BinaryWriter also closes the file stream
                // opened above.
                using (BinaryWriter writer = new(fileStream, encoding: Encoding.UTF8, leaveOpen: false))
                {
                    // Write(byte[]) writes the raw bytes with no length prefix, so the file size
                    // equals content.Length, which lets LoadBinAsync read them back by file
                    // length.
                    writer.Write(content);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public static async Task<T> ReadAsync<T>(string path)
        {
            try
            {
                // Accepts paths with or without the extension: "data/x.txt" becomes "data/x", and
                // ".txt" is added back below, matching SaveAsync's naming.
                if (path.EndsWith(".txt"))
                {
                    path = path.Remove(path.Length - 4, 4);
                }

                // A missing file returns default, null for reference types, without raising an
                // exception.
                if (!File.Exists(path + ".txt"))
                {
                    return default;
                }

                using (Stream fileStream = File.OpenRead(path + ".txt"))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string data = await reader.ReadToEndAsync();

                        return JsonConvert.DeserializeObject<T>(data);
                    }
                }
            }
            catch
            {
            }
            return default;
        }

        public static async Task<byte[]> LoadBinAsync(string path)
        {
            try

            {
                // Unlike SaveBinAsync, nothing is appended here, so the full file name including
                // ".bin" must be passed; disposing the BinaryReader also closes this stream.
                FileStream fileStream = File.Open(path, FileMode.Open);
                using (BinaryReader reader = new(fileStream))
                {
                    // Reads the whole file in one call, taking the byte count from the stream's
                    // length.
                    return reader.ReadBytes((int)fileStream.Length);

                }
            }
            catch
            {

            }
            return null;
            
        }



        public static async Task<T> ReadSplashImage<T>(string path)
        {
            try
            {
                // Opens a read-only asset bundled in the app package, not a file in the app data
                // folder; ".txt" is appended as in SaveAsync.
                using (Stream fileStream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync(path + ".txt"))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string data = await reader.ReadToEndAsync();

                        return JsonConvert.DeserializeObject<T>(data);
                    }
                }
            }
            catch
            {
            }
            return default;
        }
    }

}
