/*
 * Contract for Panther master datalogs, each identified by a serial number plus a start time;
 * single and batch upserts, deletion, existence checks and lookups all use that pair.
 */
using BrateNex.Database.Models.Panther;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Database.Interfaces;

public interface IPantherMasterDatalogRepo
{
    Task<IEnumerable<PantherMasterDatalogDbModel>> GetAsync(string serialNumber);

    Task<bool> UpsertSingleAsync(PantherMasterDatalogDbModel model);

    /// <summary>
    /// Takes the start time before the serial number, the reverse of the order the lookup methods
    /// use.
    /// </summary>
    Task<bool> DeleteAsync(DateTime startTime, string serialNo);

    Task<PantherMasterDatalogDbModel> GetByStartTime(string serialNumber, DateTime startTime);

    Task<PantherMasterDatalogDbModel> GetWithDatalogs(string serialNumber, DateTime startTime);

    Task<bool> UpsertRangeAsync(IList<PantherMasterDatalogDbModel> models);

    bool CheckIfMasterDatalogExists(string serialNumber, DateTime startTime);
}
