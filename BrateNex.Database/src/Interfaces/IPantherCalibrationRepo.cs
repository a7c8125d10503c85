/*
 * Contract for gas-check calibration records, each identified by a name and a serial number
 * together. The existence check is synchronous while the other members are asynchronous, and
 * writes report success as a bool.
 */
using BrateNex.Database.Models.Panther;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Database.Interfaces;

public interface IPantherCalibrationRepo
{
    Task<PantherCalibrationDbModel> GetAsync(string fileName, string serialNumber);

    Task<bool> UpsertAsync(PantherCalibrationDbModel model);

    bool CheckForExistingGascheckCalibrationFile(string fileName, string serialNumber);

    Task<List<PantherCalibrationDbModel>> GetAllGascheckCalibrations(string serialNumber);

    Task<bool> RemoveAsync(string calName, string serialNumber);
}
