/*
 * Contract for Panther settings and named configurations per serial number; UpsertAsync hands back
 * a model rather than a success flag.
 */
using BrateNex.Database.Models.Panther;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Database.Interfaces;

public interface IPantherSettingsRepo
{
    Task<PantherSettingsDbModel> GetAsync(string serialNumber);

    Task<PantherSettingsDbModel> GetConfigAsync(string configName, string serialNumber);

    Task<PantherSettingsDbModel> UpsertAsync(PantherSettingsDbModel model);

    Task<bool> CheckForExistingConfigurationName(string configName, string serialNumber);

    /// <summary>
    /// Takes no serial number, unlike the other lookups, so it is not limited to one instrument.
    /// </summary>
    Task<IEnumerable<string>> GetConfigurationNames();

    Task<bool> UpdateWithActiveSettingsFiles(List<string> activeFiles, string serialNumber);
}
