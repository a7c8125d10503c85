/*
 * Contract for reading instrument records by serial number or as a full list, and for writing one
 * record as an insert-or-update.
 */
using BrateNex.Database.Models.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Database.Interfaces;

public interface IInstrumentRepo
{
    Task<InstrumentDbModel> GetAsync(string serialNumber);

    Task<IEnumerable<InstrumentDbModel>> GetListAsync();

    Task UpsertAsync(InstrumentDbModel model);

}
