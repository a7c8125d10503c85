/*
 * Persists ConnectION instrument data under the app data directory in three subfolders, which the
 * constructor creates. Calibrations and settings are written as JSON text in ".txt" files, and
 * firmware images are handled through the StorageExtensions binary helpers. Each record is
 * addressed by a caller-supplied name joined to its folder, and save, load, delete and the name
 * listings all use the same folder, name and extension. Most failures come back as false, null or
 * an empty list instead of an exception. Firmware reading normalizes a version string, loads the
 * matching ".bin" image and splits it into 32-bit words.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace BrateNex.FileStorage.ConnectION
{
    public class ConnectIONStorageHelper : IStorageHelper
    {
        /// <summary>
        /// MAUI's per-app data directory. The field initializer runs before the constructor body,
        /// so CreateFolders can already build paths from it.
        /// </summary>
        string mainDir = FileSystem.Current.AppDataDirectory;

        const string connectIONCalFolder = "ConnectIONCalibrations";
        const string connectIONSettingsFolder = "ConnectIONSettings";
        const string connectIONFirmwareFolder = "ConnectIONFirmware";

        public ConnectIONStorageHelper()
        {
            // The listing methods call DirectoryInfo.GetFiles, which throws
            // DirectoryNotFoundException for a missing folder, so the folders are created up
            // front.
            CreateFolders();
        }

        public void CreateFolders()
        {
            // Directory.CreateDirectory does nothing when the folder already exists, so
            // constructing another helper is harmless.
            Directory.CreateDirectory(Path.Combine(mainDir, connectIONCalFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, connectIONSettingsFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, connectIONFirmwareFolder));
        }

        #region ConnectION Calibrations

        public async Task<bool> SaveConnectIONCalibration(ConnectIONCalibrationModel model, string fileName)
        {
            try
            {
                // File.Create truncates an existing file, so saving under an existing name
                // replaces the earlier calibration.
                using (FileStream fs = File.Create(Path.Combine(mainDir, connectIONCalFolder, fileName + ".txt")))
                {
                    string json = JsonConvert.SerializeObject(model);
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        await sw.WriteAsync(json);
                        // The writer is disposed, and so flushed, when this block exits, and that
                        // exit is still inside the try. An I/O error during the flush therefore
                        // also ends in false.
                        return true;
                    }
                }
            }
            catch
            {
                // Every failure, whether invalid name characters, access denied or a serializer
                // error, is reduced to false with no detail.
                return false;
            }
        }

        public async Task<ConnectIONCalibrationModel> LoadConnectIONCalibration(string fileName)
        {
            try
            {
                // Callers pass the bare name, and ".txt" is appended here exactly as in the save,
                // so "Probe1" reads ConnectIONCalibrations/Probe1.txt.
                using (Stream fs = File.OpenRead(Path.Combine(mainDir, connectIONCalFolder, fileName + ".txt")))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string json = await sr.ReadToEndAsync();
                        return JsonConvert.DeserializeObject<ConnectIONCalibrationModel>(json);
                    }
                }
            }
            catch (Exception)
            {
                // A missing file, unreadable text and JSON that does not fit the model all return
                // null, so callers must null-check rather than catch.
                return null;
            }
        }

        public bool DeleteConnectIONFile(string fileName)
        {
            try
            {
                // File.Delete does not throw for an absent file, so deleting a name that was never
                // saved still returns true. False means a real error, such as a bad path or a
                // locked file.
                File.Delete(Path.Combine(mainDir, connectIONCalFolder, fileName + ".txt"));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public IEnumerable<string> GetConnetIONCalibrationNames()
        {
            try
            {
                List<string> configs = new List<string>();
                DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, connectIONCalFolder));

                FileInfo[] files = d.GetFiles();

                foreach (FileInfo file in files)
                {
                    // The extension is stripped whatever it is, so "Probe1.txt" becomes "Probe1".
                    // A file in this folder with another extension is also listed, but it cannot
                    // be loaded under that name.
                    configs.Add(Path.GetFileNameWithoutExtension(file.Name));
                }

                return configs;
            }
            catch
            { }

            // Reached only when listing failed, for example when the folder was removed after
            // construction.
            return new List<string>();
        }

        #endregion

        #region ConnectION Settings

        public async Task<bool> SaveConnectIONSettings(ConnectIONSettingsSaveModel model, string fileName)
        {
            try
            {
                // Settings use the same scheme as calibrations but in their own folder, so a
                // settings file and a calibration file can share a name.
                using (FileStream fs = File.Create(Path.Combine(mainDir, connectIONSettingsFolder, fileName + ".txt")))
                {
                    string json = JsonConvert.SerializeObject(model);
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        await sw.WriteAsync(json);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public async Task<ConnectIONSettingsSaveModel> LoadConnectIONSettings(string fileName)
        {
            try
            {
                using (Stream fs = File.OpenRead(Path.Combine(mainDir, connectIONSettingsFolder, fileName + ".txt")))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string json = await sr.ReadToEndAsync();
                        return JsonConvert.DeserializeObject<ConnectIONSettingsSaveModel>(json);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool DeleteConnectIONSettings(string fileName)
        {
            try
            {
                File.Delete(Path.Combine(mainDir, connectIONSettingsFolder, fileName + ".txt"));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public IEnumerable<string> GetConnetIONSettingsNames()
        {
            try
            {
                List<string> configs = new List<string>();
                DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, connectIONSettingsFolder));

                FileInfo[] files = d.GetFiles();

                foreach (FileInfo file in files)
                {
                    configs.Add(Path.GetFileNameWithoutExtension(file.Name));
                }

                return configs;
            }
            catch
            { }

            return new List<string>();
        }

        #endregion

        #region ConnectION Firmware

        public async Task<bool> SaveFirmwareFile(byte[] fileData, string fileName)
        {
            // The name is combined without adding an extension, while reading goes through
            // GetFirmwareBinLocationPath, which appends ".bin". Both must resolve to the same file
            // for ReadFirmwareFile to find the image.
            return await StorageExtensions.SaveBinAsync(Path.Combine(mainDir, connectIONFirmwareFolder, fileName), fileData);
        }

        public async Task<byte[]> LoadFirmwareFile(string fileName)
        {
            return await StorageExtensions.LoadBinAsync(GetFirmwareBinLocationPath(fileName));
        }

        public async Task<List<uint>> ReadFirmwareFile(string firmwareVersion)
        {
            try
            {
                // Rewrites the version with two decimals in the invariant culture to match file
                // names such as "1.50". For example, "1.5" becomes "1.50", "2" becomes "2.00" and
                // "1.234" becomes "1.23". A non-numeric version throws and ends in the empty list
                // below.
                firmwareVersion = decimal.Parse(firmwareVersion, CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture);
                List<uint> firmwareByteList = new List<uint>();
                using (MemoryStream fs = new MemoryStream(await LoadFirmwareFile(firmwareVersion)))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        try
                        {
                            fs.Position = 0;
                            // Reads whole 4-byte words until the end of the stream. If 1 to 3
                            // bytes remain, ReadInt32 throws EndOfStreamException, which is
                            // swallowed, so the words already read are kept and a 10-byte image
                            // yields 2 words.
                            while (fs.Position != fs.Length)
                            {
                                // ReadInt32 reads the bytes little-endian, and the
                                // GetBytes/ToUInt32 round trip only reinterprets the bits as
                                // unsigned, so bytes FF FF FF FF give 4294967295 rather than -1.
                                byte[] firmwareByte = BitConverter.GetBytes(br.ReadInt32());
                                firmwareByteList.Add(BitConverter.ToUInt32(firmwareByte, 0));
                            }
                        }
                        catch (EndOfStreamException)
                        {

                        }
                    }
                }
                return firmwareByteList;
            }
            catch (Exception)
            {
                // Any failure, including a missing image, gives an empty list, which callers
                // cannot tell apart from an empty image.
                return new List<uint>();
            }
        }

        public string GetFirmwareBinLocationPath(string fileName)
        {
            return Path.Combine(mainDir, connectIONFirmwareFolder, fileName + ".bin");
        }

        /// <summary>
        /// Versions are compared as numbers, so "10.00" is later than "9.50". When the folder is
        /// empty the default is "0.1".
        /// </summary>
        public string GetLatestFirmwareVersion()
        {
            List<string> firmwareVersions = new List<string>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, connectIONFirmwareFolder));

            FileInfo[] files = d.GetFiles();

            foreach (FileInfo file in files)
            {
                // Every file counts as a version whatever its extension, and the value returned is
                // the file name as stored, not normalized.
                firmwareVersions.Add(Path.GetFileNameWithoutExtension(file.Name));
            }

            if (firmwareVersions.Any())
            {
                // There is no try here, so a file name that is not a decimal makes decimal.Parse
                // throw out of this method. Of numerically equal names such as "1.5" and "1.50",
                // MaxBy keeps whichever the directory listing yields first.
                return firmwareVersions.MaxBy(x => decimal.Parse(x, CultureInfo.InvariantCulture));
            }
            else
            {
                return "0.1";
            }
        }

        public List<float> GetFirmwareVersions()
        {
            List<float> firmwareVersions = new List<float>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, connectIONFirmwareFolder));

            FileInfo[] files = d.GetFiles();

            foreach (FileInfo file in files)
            {
                try
                {
                    firmwareVersions.Add(float.Parse(Path.GetFileNameWithoutExtension(file.Name), CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    // A single unparsable name discards every version found so far and returns an
                    // empty list. Parsing as float also loses the stored spelling, so "1.50"
                    // becomes 1.5.
                    return new List<float>();
                }
            }

            return firmwareVersions;
        }

        #endregion

    }
}
