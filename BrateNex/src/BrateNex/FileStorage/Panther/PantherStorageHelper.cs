/*
 * Stores Panther instrument data in twelve folders under the app data directory, all created by
 * the constructor so that later directory listings find them. Every save and load method hands a
 * folder-plus-name path to the generic StorageExtensions.SaveAsync or ReadAsync, where the on-disk
 * format is defined. The two delete methods build ".txt" paths themselves. Datalogs are keyed by
 * serial number plus a start time with its separators removed, and that key has to be built
 * identically wherever a datalog is saved, loaded, listed or deleted. Firmware, bootloader and BUT
 * images are decoded into lists of 32-bit words, and each kind has a latest-version lookup that
 * compares file names as decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using Microsoft.Maui.Storage;

namespace BrateNex.FileStorage.Panther
{
    public class PantherStorageHelper : IStorageHelper
    {
        /// <summary>
        /// The field initializer runs before the constructor, so CreateFolders can already combine
        /// paths with this directory.
        /// </summary>
        string mainDir = FileSystem.Current.AppDataDirectory;

        const string pantherFactoryCalFolder = "PantherFactoryCalibrations";
        const string pantherActiveFilesFolder = "PantherActiveFiles";
        const string pantherOperatorsFolder = "PantherOperators";
        const string pantherWorkObjsFolder = "PantherWorkObjs";

        const string pantherSettingsFolder = "PantherSettings";
        const string pantherConfigsFolder = "PantherConfigs";
        const string pantherDatalogsFolder = "PantherDatalogs";
        const string pantherMasterDatalogsFolder = "PantherMasterDatalogs";

        const string pantherFirmwareFolder = "PantherFirmware";
        const string pantherInstrumentsFolder = "PantherInstruments";
        const string pantherBootloaderFolder = "PantherBootloader";

        const string pantherBUTFirmwareFolder = "PantherBUTFirmware";

        public PantherStorageHelper()
        {
            // The listing methods below call GetFiles without a guard against a missing folder, so
            // the folders are created up front. CreateDirectory is a no-op for folders that
            // already exist.
            CreateFolders();
        }

        public void CreateFolders()
        {
            Directory.CreateDirectory(Path.Combine(mainDir, pantherFactoryCalFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherActiveFilesFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherOperatorsFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherWorkObjsFolder));

            Directory.CreateDirectory(Path.Combine(mainDir, pantherSettingsFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherConfigsFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherDatalogsFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherMasterDatalogsFolder));

            Directory.CreateDirectory(Path.Combine(mainDir, pantherFirmwareFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherInstrumentsFolder));
            Directory.CreateDirectory(Path.Combine(mainDir, pantherBootloaderFolder));

            Directory.CreateDirectory(Path.Combine(mainDir, pantherBUTFirmwareFolder));
        }

        #region Panther Factory Calibration

        public async Task<bool> SavePantherFactoryCalibration(PantherFactoryCalibration model, string fileName)
        {
            // The path carries no extension, and how the file is written is left to
            // StorageExtensions.SaveAsync. LoadPantherFactoryCalibration must receive the same
            // name to read it back.
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherFactoryCalFolder, fileName), model);
        }

        public async Task<PantherFactoryCalibration> LoadPantherFactoryCalibration(string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<PantherFactoryCalibration>(Path.Combine(mainDir, pantherFactoryCalFolder, fileName));
        }

        #endregion

        #region Panther Active Files and Items

        public async Task<bool> SavePantherActiveFiles(PantherActiveFiles model, string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherActiveFilesFolder, fileName), model);
        }

        public async Task<PantherActiveFiles> LoadPantherActiveFiles(string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<PantherActiveFiles>(Path.Combine(mainDir, pantherActiveFilesFolder, fileName));
        }

        /// <summary>
        /// Save takes a file name while LoadPantherOperators takes a serial number, but both are
        /// plain names in the same folder. A list round-trips only when the serial number is used
        /// as the file name.
        /// </summary>
        public async Task<bool> SavePantherOperators(List<string> _operators, string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherOperatorsFolder, fileName), _operators);
        }

        public async Task<List<string>> LoadPantherOperators(string serialNo)
        {
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<List<string>>(Path.Combine(mainDir, pantherOperatorsFolder, serialNo));
        }

        /// <summary>
        /// Same pairing as the operator list: save under the serial number so that
        /// LoadPantherWorkObjs finds it.
        /// </summary>
        public async Task<bool> SavePantherWorkObjs(List<string> _workObjs, string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherWorkObjsFolder, fileName), _workObjs);
        }

        public async Task<List<string>> LoadPantherWorkObjs(string serialNo)
        {
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<List<string>>(Path.Combine(mainDir, pantherWorkObjsFolder, serialNo));
        }

        #endregion

        #region Panther Settings

        public async Task<bool> SavePantherSettings(PantherSettings model, string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherSettingsFolder, fileName), model);
        }

        public async Task<PantherSettings> LoadPantherSettings(string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<PantherSettings>(Path.Combine(mainDir, pantherSettingsFolder, fileName));
        }

        /// <summary>
        /// Configs reuse the PantherSettings model but live in their own folder, so
        /// GetPantherConfigNames lists only configs and never settings files.
        /// </summary>
        public async Task<bool> SavePantherConfig(PantherSettings model, string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherConfigsFolder, fileName), model);
        }

        public async Task<PantherSettings> LoadPantherConfig(string fileName)
        {
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<PantherSettings>(Path.Combine(mainDir, pantherConfigsFolder, fileName));
        }

        public IEnumerable<string> GetPantherConfigNames()
        {
            try
            {
                List<string> configs = new List<string>();
                DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, pantherConfigsFolder));

                FileInfo[] files = d.GetFiles();

                foreach (FileInfo file in files)
                {
                    // Stripping the extension gives the names that LoadPantherConfig and
                    // DeletePantherConfigFile take.
                    configs.Add(Path.GetFileNameWithoutExtension(file.Name));
                }

                return configs;
            }
            catch
            { }

            // Reached only after a listing error, so the caller gets an empty list instead of an
            // exception.
            return new List<string>();
        }

        public bool DeletePantherConfigFile(string fileName)
        {
            try
            {
                // ".txt" is appended here, while SavePantherConfig passes the bare name to
                // StorageExtensions, so both must name the same file. File.Delete ignores an
                // absent file, so true does not prove that anything was removed.
                File.Delete(Path.Combine(mainDir, pantherConfigsFolder, fileName + ".txt"));
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Panther Datalogs

        public async Task<bool> SavePantherMasterDatalog(PantherMasterDatalogModel model, string serialNo)
        {
            // Builds the file key by removing "/", ":" and spaces from the start time. Serial
            // "SN1" with start "12:30:45" gives "SN1_123045", and other characters such as "." or
            // "-" are kept. The load, datalog and delete methods repeat this exact stripping, so
            // any change must be made in all of them.
            string st = model.StartTime.Replace("/", "");
            st = st.Replace(":", "");
            st = st.Replace(" ", "");
            // Here the key comes from model.StartTime, but the load and delete methods take a
            // startTime argument, so callers must pass the same string the model held.
            string fileName = serialNo + "_" + st;
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherMasterDatalogsFolder, fileName), model);
        }

        public async Task<PantherMasterDatalogModel> LoadPantherMasterDatalog(string serialNo, string startTime)
        {
            string st = startTime.Replace("/", "");
            st = st.Replace(":", "");
            st = st.Replace(" ", "");
            string fileName = serialNo + "_" + st;
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<PantherMasterDatalogModel>(Path.Combine(mainDir, pantherMasterDatalogsFolder, fileName));
        }

        /// <summary>
        /// The per-sample datalog list uses the same serial-and-start key as the master record, but
        /// in its own folder. DeletePantherMasterDatalog relies on this to remove both together.
        /// </summary>
        public async Task<bool> SavePantherDatalog(List<PantherDatalog> model, string serialNo, string startTime)
        {
            string st = startTime.Replace("/", "");
            st = st.Replace(":", "");
            st = st.Replace(" ", "");
            string fileName = serialNo + "_" + st;
            return await BrateNex.FileStorage.StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherDatalogsFolder, fileName), model);
        }

        public async Task<List<PantherDatalog>> LoadPantherDatalog(string serialNo, string startTime)
        {
            string st = startTime.Replace("/", "");
            st = st.Replace(":", "");
            st = st.Replace(" ", "");
            string fileName = serialNo + "_" + st;
            return await BrateNex.FileStorage.StorageExtensions.ReadAsync<List<PantherDatalog>>(Path.Combine(mainDir, pantherDatalogsFolder, fileName));
        }

        public async Task<List<string>> GetAllPantherSerialNos()
        {
            List<string> serialNos = new List<string>();
            // Serial numbers come from the instruments folder, which SavePantherMetaData fills by
            // serial number, not from the datalog folders.
            foreach (string currentFile in Directory.GetFiles(Path.Combine(mainDir, pantherInstrumentsFolder)))
            {
                string serialNo = Path.GetFileNameWithoutExtension(currentFile);
                // Files sharing a stem with different extensions, such as "SN1.txt" and "SN1.bak",
                // collapse to one serial. The order follows Directory.GetFiles.
                if (!serialNos.Contains(serialNo))
                {
                    serialNos.Add(serialNo);
                }
            }
            return serialNos;
        }

        /// <summary>
        /// Matches by prefix. Every file whose name starts with serialNo and an underscore is read,
        /// and files that load as null are skipped.
        /// </summary>
        public async Task<List<PantherMasterDatalogModel>> GetMasterDatalogs(string serialNo)
        {
            List<PantherMasterDatalogModel> datalogs = new List<PantherMasterDatalogModel>();
            foreach (string currentFile in Directory.GetFiles(Path.Combine(mainDir, pantherMasterDatalogsFolder)))
            {
                // The appended underscore stops serial "SN1" from matching the files of serial
                // "SN10", because the key puts the underscore directly after the serial.
                if (Path.GetFileName(currentFile).StartsWith(serialNo + "_"))
                {
                    // Reads the full path found on disk rather than rebuilding it from a start
                    // time.
                    var datalog = await BrateNex.FileStorage.StorageExtensions.ReadAsync<PantherMasterDatalogModel>(currentFile);
                    if (datalog != null)
                    {
                        datalogs.Add(datalog);
                    }
                }
            }
            return datalogs;
        }

        public async Task<bool> DeletePantherMasterDatalog(string serialNo, string startTime)
        {
            string st = startTime.Replace("/", "");
            st = st.Replace(":", "");
            st = st.Replace(" ", "");
            string fileName = serialNo + "_" + st;
            try
            {
                // Deletes the master file first and then the detail file. A missing detail file
                // does not cause an error, so true is still returned. If the first delete throws,
                // the second is not attempted and the method returns false.
                File.Delete(Path.Combine(mainDir, pantherMasterDatalogsFolder, fileName + ".txt"));
                File.Delete(Path.Combine(mainDir, pantherDatalogsFolder, fileName + ".txt"));
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Panther Firmware

        public async Task<bool> SaveFirmwareFile(byte[] fileData, string fileName)
        {
            // Firmware bytes go through the generic SaveAsync, and LoadFirmwareFile reads them
            // back with ReadAsync of byte[], so the two must stay paired.
            return await StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherFirmwareFolder, fileName), fileData);
        }

        public async Task<byte[]> LoadFirmwareFile(string fileName)
        {
            return await StorageExtensions.ReadAsync<byte[]>(Path.Combine(mainDir, pantherFirmwareFolder, fileName));
        }

        /// <summary>
        /// The version string is used as given, with no decimal normalization, so "1.5" and "1.50"
        /// name different files.
        /// </summary>
        public async Task<List<uint>> ReadFirmwareFile(string firmwareVersion)
        {
            List<uint> firmwareByteList = new List<uint>();
            // There is no catch around the load, so its exceptions reach the caller. That includes
            // the ArgumentNullException MemoryStream raises if the load yields null.
            using (MemoryStream fs = new MemoryStream(await LoadFirmwareFile(firmwareVersion)))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    try
                    {
                        fs.Position = 0;
                        // Reads whole little-endian 4-byte words, reinterpreted as uint. A
                        // trailing 1 to 3 bytes raise EndOfStreamException, which is swallowed, so
                        // a 9-byte image yields 2 words.
                        while (fs.Position != fs.Length)
                        {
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

        public List<string> GetFirmwareVersions()
        {
            List<string> firmwareVersions = new List<string>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, pantherFirmwareFolder));

            FileInfo[] files = d.GetFiles();

            foreach (FileInfo file in files)
            {
                // Names are returned as stored and not parsed, so unlike the latest-version lookup
                // this does not throw on a non-numeric file name.
                firmwareVersions.Add(Path.GetFileNameWithoutExtension(file.Name));
            }

            return firmwareVersions;
        }

        /// <summary>
        /// Versions are compared as numbers, so "10.0" is later than "9.5". With no stored files the
        /// default "1.0" is returned.
        /// </summary>
        public string GetLatestFirmwareVersion()
        {
            List<string> firmwareVersions = new List<string>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, pantherFirmwareFolder));

            FileInfo[] files = d.GetFiles();

            foreach (FileInfo file in files)
            {
                firmwareVersions.Add(Path.GetFileNameWithoutExtension(file.Name));
            }

            if (firmwareVersions.Any())
            {
                // decimal.Parse is not guarded, so one non-numeric file name throws out of this
                // method. Of equal values such as "1.5" and "1.50", MaxBy keeps whichever is
                // enumerated first.
                return firmwareVersions.MaxBy(x => decimal.Parse(x, CultureInfo.InvariantCulture));
            }
            else
            {
                return "1.0";
            }
        }

        #endregion

        #region Panther Bootloader

        public async Task<bool> SaveBootloaderFile(byte[] fileData, string fileName)
        {
            // Bootloader images are stored like firmware but in their own folder, with separate
            // version numbers.
            return await StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherBootloaderFolder, fileName), fileData);
        }

        public async Task<byte[]> LoadBootloaderFile(string fileName)
        {
            return await StorageExtensions.ReadAsync<byte[]>(Path.Combine(mainDir, pantherBootloaderFolder, fileName));
        }

        public async Task<List<uint>> ReadBootloaderFile(string firmwareVersion)
        {
            List<uint> firmwareByteList = new List<uint>();
            // Uses the same word decoding as ReadFirmwareFile, again without a catch around the
            // load. The parameter named firmwareVersion holds a bootloader version.
            using (MemoryStream fs = new MemoryStream(await LoadBootloaderFile(firmwareVersion)))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    try
                    {
                        fs.Position = 0;
                        while (fs.Position != fs.Length)
                        {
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

        /// <summary>
        /// Compared as numbers, as for firmware. The default when the folder is empty is "0.01".
        /// </summary>
        public string GetLatestBootloaderVersion()
        {
            List<string> firmwareVersions = new List<string>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, pantherBootloaderFolder));

            FileInfo[] files = d.GetFiles();

            foreach (FileInfo file in files)
            {
                firmwareVersions.Add(Path.GetFileNameWithoutExtension(file.Name));
            }

            if (firmwareVersions.Any())
            {
                // Numeric comparison makes "0.1" beat "0.09", because 0.1 > 0.09, even though the
                // string is shorter.
                return firmwareVersions.MaxBy(x => decimal.Parse(x, CultureInfo.InvariantCulture));
            }
            else
            {
                return "0.01";
            }
        }

        #endregion

        #region BUT Firmware

        public async Task<bool> SaveBUTFirmwareFile(byte[] fileData, string fileName)
        {
            // BUT images live in their own folder, so their versions do not interact with Panther
            // firmware versions.
            return await StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherBUTFirmwareFolder, fileName), fileData);
        }

        public async Task<byte[]> LoadBUTFirmwareFile(string fileName)
        {
            return await StorageExtensions.ReadAsync<byte[]>(Path.Combine(mainDir, pantherBUTFirmwareFolder, fileName));
        }

        public async Task<List<uint>> ReadBUTFirmwareFile(string firmwareVersion)
        {
            List<uint> firmwareByteList = new List<uint>();
            using (MemoryStream fs = new MemoryStream(await LoadBUTFirmwareFile(firmwareVersion)))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    try
                    {
                        fs.Position = 0;
                        // A 12-byte image yields exactly 3 words: the loop ends when the position
                        // equals the length, without an exception.
                        while (fs.Position != fs.Length)
                        {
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

        /// <summary>
        /// Compared as numbers again. The default when nothing is stored is "1.0".
        /// </summary>
        public string GetLatestBUTFirmwareVersion()
        {
            List<string> firmwareVersions = new List<string>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(mainDir, pantherBUTFirmwareFolder));

            FileInfo[] files = d.GetFiles();

            foreach (FileInfo file in files)
            {
                firmwareVersions.Add(Path.GetFileNameWithoutExtension(file.Name));
            }

            if (firmwareVersions.Any())
            {
                // As with firmware, a non-numeric file name here makes decimal.Parse throw to the
                // caller.
                return firmwareVersions.MaxBy(x => decimal.Parse(x, CultureInfo.InvariantCulture));
            }
            else
            {
                return "1.0";
            }
        }

        #endregion

        #region Panther – Meta Data

        public async Task<bool> SavePantherMetaData(PantherMetaData model)
        {
            // The file name is model.SerialNumber. GetAllPantherSerialNos lists these names, and
            // LoadPantherMetaData reads them back by the same serial.
            return await StorageExtensions.SaveAsync(Path.Combine(mainDir, pantherInstrumentsFolder, model.SerialNumber), model);
        }

        public async Task<PantherMetaData> LoadPantherMetaData(string serialNo)
        {
            return await StorageExtensions.ReadAsync<PantherMetaData>(Path.Combine(mainDir, pantherInstrumentsFolder, serialNo));
        }

        #endregion

    }
}
