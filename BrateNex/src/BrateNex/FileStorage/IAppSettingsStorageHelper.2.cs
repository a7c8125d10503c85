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
    /// </summary>
    public interface IAppSettingsStorageHelper
    {
        CultureInfo CurrentCulture { get; }

        void CreateFolders();
        Task<bool> SaveAppSettings(SoftwareSettingsModel model);
        Task<SoftwareSettingsModel> LoadAppSettings();

        Task<bool> SaveGasFillDwellConfig(GasFillDwellModel model);
        Task<GasFillDwellModel> LoadGasFillDwellConfig();

        Task<bool> SaveGardeViaConfig(GardeViaSettingsModel model);
        Task<GardeViaSettingsModel> LoadGardeViaConfig();

        Task<List<ResponseGasSpans>> LoadGasResponseSpans();
        Task<bool> SaveGasResponseSpans(List<ResponseGasSpans> gases);
    }
}
