/*
 * Reads and writes instrument rows keyed by serial number through an injected context. Reads are
 * untracked, while the upsert loads the tracked row and then either adds the new model or copies
 * its values onto the existing row before saving.
 */
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Models.Common;
using Microsoft.EntityFrameworkCore;

namespace BrateNex.Database.Repos
{
    public class InstrumentRepo : IInstrumentRepo
    {
        private readonly IonDatabaseContext _db;

        public InstrumentRepo(IonDatabaseContext db)
        {
            _db = db;
        }

        public async Task<InstrumentDbModel> GetAsync(string serialNumber)
        {
            return await _db.Instruments.AsNoTracking().Where(x => x.SerialNumber == serialNumber).FirstOrDefaultAsync();
        }

        public async Task<IEnumerable<InstrumentDbModel>> GetListAsync()
        {
            return await _db.Instruments.AsNoTracking().ToListAsync();
        }

        public async Task UpsertAsync(InstrumentDbModel model)
        {
            var check = await _db.Instruments.FirstOrDefaultAsync(m => m.SerialNumber == model.SerialNumber);
            if (check == null)
            {
                _db.Instruments.Add(model);
            }
            else
            {
                // Copying the stored Id into the incoming model keeps the key unchanged when
                // SetValues overwrites every property of the tracked row.
                model.Id = check.Id;
                _db.Entry(check).CurrentValues.SetValues(model);
            }
            await _db.SaveChangesAsync();
        }
    }
}
