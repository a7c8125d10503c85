using BrateNex.ClassLibrary.AppModels;
using BrateNex.ClassLibrary.ProductionModels.GardeVia;
using BrateNex.ClassLibrary.ProductionModels.Lamps;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace BrateNex.FileStorage
{
    /// <summary>
    /// Storage for application-wide settings: the software settings, gas fill dwell and GardeVia
    /// configuration, and the gas response span list, each saved and loaded as a whole.
    /// Stores each settings group as a JSON text file under the app data folder.
    /// </summary>
    public interface IAppSettingsStorageHelper
    {
        /// <summary>
        /// Set from the language code whenever app settings are loaded or saved; null until one of
        /// those has run.
        /// </summary>
        CultureInfo CurrentCulture { get; }
        void CreateFolders();
        Task<GasFillDwellModel> LoadGasFillDwellConfig();
        Task<List<ResponseGasSpans>> LoadGasResponseSpans();
        Task<GardeViaSettingsModel> LoadGardeViaConfig();
        Task<SoftwareSettingsModel> LoadAppSettings();
        Task<bool> SaveAppSettings(SoftwareSettingsModel model);
        Task<bool> SaveGasFillDwellConfig(GasFillDwellModel model);
        Task<bool> SaveGasResponseSpans(List<ResponseGasSpans> gases);
        Task<bool> SaveGardeViaConfig(GardeViaSettingsModel model);
    }
}
