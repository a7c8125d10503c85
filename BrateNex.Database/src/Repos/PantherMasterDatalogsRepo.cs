/*
 * Reads and writes Panther datalog sessions through the shared EF Core context, finding each
 * session by instrument serial number plus start time. Reads use AsNoTracking, so the objects they
 * return are detached copies and editing them saves nothing. Writes either add new headers with
 * their child readings or copy values onto the tracked row that has the same serial and start
 * time.
 */
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Models.Panther;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrateNex.Database.Repos
{
    public class PantherMasterDatalogsRepo : IPantherMasterDatalogRepo
    {
        private readonly IonDatabaseContext _db;

        public PantherMasterDatalogsRepo(IonDatabaseContext db)
        {
            _db = db;
        }

        public async Task<bool> DeleteAsync(DateTime startTime, string serialNo)
        {
            // Datalogs is included so the child readings are loaded and tracked with the parent
            // before it is removed. Returns false and changes nothing when no session matches.
            var model = await _db.PantherMasterDatalogs.Include(a => a.Datalogs).FirstOrDefaultAsync(model => model.SerialNumber == serialNo && model.StartTime == startTime);
            if (model == null) return false;
            else
            {
                _db.PantherMasterDatalogs.Remove(model);
                await _db.SaveChangesAsync();
                return true;
            }
        }

        public async Task<PantherMasterDatalogDbModel> GetWithDatalogs(string serialNumber, DateTime startTime)
        {
            // Returns null when no session matches.
            return await _db.PantherMasterDatalogs.Include(a => a.Datalogs).Where(
                s => s.SerialNumber == serialNumber && s.StartTime == startTime).AsNoTracking().FirstOrDefaultAsync();
        }

        public async Task<IEnumerable<PantherMasterDatalogDbModel>> GetAsync(string serialNumber)
        {
            // Datalogs is not included, so each returned header has an empty Datalogs list.
            return await _db.PantherMasterDatalogs.Where(s => s.SerialNumber == serialNumber).AsNoTracking().ToListAsync();
        }

        public async Task<PantherMasterDatalogDbModel> GetByStartTime(string serialNumber, DateTime startTime)
        {
            return await _db.PantherMasterDatalogs.Where(
                s => s.SerialNumber == serialNumber && s.StartTime == startTime).AsNoTracking().FirstOrDefaultAsync();
        }

        public bool CheckIfMasterDatalogExists(string serialNumber, DateTime startTime)
        {
            // Runs synchronously against the context, unlike the other queries here.
            if (_db.PantherMasterDatalogs.Any(s => s.SerialNumber == serialNumber && s.StartTime == startTime))
                return true;
            else return false;
        }

        public async Task<bool> UpsertSingleAsync(PantherMasterDatalogDbModel model)
        {
            var existing = await _db.PantherMasterDatalogs.FirstOrDefaultAsync(m => m.StartTime == model.StartTime && m.SerialNumber == model.SerialNumber);

            if (existing == null)
            {
                _db.PantherMasterDatalogs.Add(model);
            }
            else
            {
                // Copying the stored Id stops SetValues from trying to change the tracked key.
                // SetValues copies scalar values only, so the Datalogs on the incoming model are
                // not saved on update.
                model.Id = existing.Id;
                _db.Entry(existing).CurrentValues.SetValues(model);
            }

            await _db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> UpsertRangeAsync(IList<PantherMasterDatalogDbModel> models)
        {
            // Every model is added as new, with no lookup by serial and start time; the Datalogs
            // in each graph are added as well.
            await _db.PantherMasterDatalogs.AddRangeAsync(models);
            await _db.SaveChangesAsync();
            return true;
        }
    }
}
