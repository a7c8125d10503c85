/*
 * Persists four independent settings groups as JSON text files in an AppSettings folder under the
 * MAUI app data directory. Each group has a Save method that overwrites its file and a Load method
 * that reads it back, and every Save method turns any exception into a false result. The software
 * settings, gas fill dwell and GardeVia loaders fall back to hard-coded defaults on any failure
 * and write them through the matching Save method, so the next load finds a file; the gas response
 * span loader returns an empty list and writes nothing. Loading or saving the software settings
 * also refreshes CurrentCulture from the stored language code.
 */
using BrateNex.ClassLibrary.AppModels;
using BrateNex.ClassLibrary.ProductionModels.GardeVia;
using BrateNex.ClassLibrary.ProductionModels.Lamps;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BrateNex.FileStorage
{
    public class AppSettingsStorageHelper : IAppSettingsStorageHelper
    {
        /// <summary>
        /// Subfolder shared by every path below; it must exist before any Save, because File.Create
        /// does not create missing folders.
        /// </summary>
        const string settingsFolder = "AppSettings";
        /// <summary>
        /// Built from SoftwareSettingsModel.LanguageCode by SaveAppSettings and LoadAppSettings,
        /// and stays null until one of them reaches that step.
        /// </summary>
        public CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so repeated calls
        /// are harmless.
        /// </summary>
        public void CreateFolders()
        {
            Directory.CreateDirectory(Path.Combine(mainDir, settingsFolder));
        }

        public AppSettingsStorageHelper()
        {
            CreateFolders();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so mainDir is already set when the
        /// constructor calls CreateFolders, even though it is declared below it.
        /// </summary>
        string mainDir = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;

        // App Settings Section

        public async Task<bool> SaveAppSettings(SoftwareSettingsModel model)
        {
            try
            {
                // File.Create truncates any existing file, so the previous settings are replaced
                // as a whole rather than merged.
                using (FileStream fileStream = File.Create(Path.Combine(mainDir, settingsFolder, "AppSettings.txt")))
                {
                    string settingsData = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        await writer.WriteAsync(settingsData);
                        // The culture is built after the text is written, so an unrecognised
                        // LanguageCode throws here and the method returns false, yet disposing the
                        // writer still flushes the JSON to the file.
                        CurrentCulture = new CultureInfo(model.LanguageCode);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public async Task<SoftwareSettingsModel> LoadAppSettings()
        {
            try
            {
                using (Stream fileStream = File.OpenRead(Path.Combine(mainDir, settingsFolder, "AppSettings.txt")))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string data = await reader.ReadToEndAsync();
                        SoftwareSettingsModel model = JsonConvert.DeserializeObject<SoftwareSettingsModel>(data);

                        // If the file holds JSON null, the model is null and reading LanguageCode
                        // throws; that case, a missing file, malformed JSON and an unknown culture
                        // code all end in the catch below.
                        CurrentCulture = new CultureInfo(model.LanguageCode);

                        return model;
                    }
                }
            }
            catch
            {
                // Any load failure replaces the stored file with these defaults, discarding
                // whatever unreadable content it held.
                SoftwareSettingsModel defaultFile = new()
                {
                    AdminMode = "false",
                    LastLogin = DateTime.Now,
                    TestMode = "false",
                    PantherServiceMode = "false",
                    GastableMode = "false",
                    Operator = "N/A",
                    LanguageCode = "en-GB"
                };
                // Saving the defaults also sets CurrentCulture to en-GB; the defaults are returned
                // even if this save reports false.
                await SaveAppSettings(defaultFile);
                return defaultFile;
            }
        }

        // Fill Dwell Config
        public async Task<bool> SaveGasFillDwellConfig(GasFillDwellModel model)
        {
            try
            {
                using (FileStream fileStream = File.Create(Path.Combine(mainDir, settingsFolder, "GasFillDwell.txt")))
                {
                    string dataSettings = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        await writer.WriteAsync(dataSettings);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public async Task<GasFillDwellModel> LoadGasFillDwellConfig()
        {
            try
            {
                using (Stream fileStream = File.OpenRead(Path.Combine(mainDir, settingsFolder, "GasFillDwell.txt")))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string data = await reader.ReadToEndAsync();
                        // A file holding JSON null yields a null model that is returned as is,
                        // since nothing reads from it here; only an exception leads to the
                        // defaults.
                        GasFillDwellModel model = Newtonsoft.Json.JsonConvert.DeserializeObject<GasFillDwellModel>(data);

                        return model;
                    }
                }
            }
            catch
            {
                // The default dwell values are strings, and they are written to disk below so
                // later loads read them from the file.
                GasFillDwellModel defaultFile = new()
                {
                    Layout = "3",
                    FirstDwell = "5",
                    SecondDwell = "20",
                    ThirdDwell = "10"
                };
                await SaveGasFillDwellConfig(defaultFile);
                return defaultFile;
            }
        }

        public async Task<List<ResponseGasSpans>> LoadGasResponseSpans()
        {
            try
            {
                // There are no defaults for the span list; this file exists only after
                // SaveGasResponseSpans has been called.
                using (Stream fileStream = File.OpenRead(Path.Combine(mainDir, settingsFolder, "ISGasResponses.txt")))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string data = await reader.ReadToEndAsync();
                        List<ResponseGasSpans> gases = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ResponseGasSpans>>(data);

                        return gases;
                    }
                }
            }
            catch
            {
                // A missing or unreadable file gives an empty list and nothing is written, so each
                // load takes this path until a save succeeds.
                return new List<ResponseGasSpans>();
            }
        }

        public async Task<bool> SaveGasResponseSpans(List<ResponseGasSpans> gases)
        {
            try
            {
                // The whole list is serialized as one JSON array that replaces the previous file.
                using (FileStream fileStream = File.Create(Path.Combine(mainDir, settingsFolder, "ISGasResponses.txt")))
                {
                    string dataSettings = Newtonsoft.Json.JsonConvert.SerializeObject(gases);

                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        await writer.WriteAsync(dataSettings);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        // GardeVia Settings

        public async Task<bool> SaveGardeViaConfig(GardeViaSettingsModel model)
        {
            try
            {
                using (FileStream fileStream = File.Create(Path.Combine(mainDir, settingsFolder, "GardeViaConfig.txt")))
                {
                    string dataSettings = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        await writer.WriteAsync(dataSettings);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public async Task<GardeViaSettingsModel> LoadGardeViaConfig()
        {
            try
            {
                using (Stream fileStream = File.OpenRead(Path.Combine(mainDir, settingsFolder, "GardeViaConfig.txt")))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string data = await reader.ReadToEndAsync();
                        GardeViaSettingsModel model = Newtonsoft.Json.JsonConvert.DeserializeObject<GardeViaSettingsModel>(data);

                        return model;
                    }
                }
            }
            catch
            {
                // Unlike the other groups, these defaults are numeric literals rather than
                // strings.
                GardeViaSettingsModel defaultFile = new GardeViaSettingsModel
                {
                    CurrentStartupTime = 10,
                    SolderCurrentLow = 29,
                    SolderCurrentHigh = 40,
                    StrikeCurrentLow = 29,
                    StrikeCurrentHigh = 55,
                    StrikeVoltageLow = 50,
                    StrikeVoltageHigh = 2500
                };

                // Written back so the next load reads these values from the file instead of
                // falling back again.
                await SaveGardeViaConfig(defaultFile);
                return defaultFile;
            }
        }
    }
}
