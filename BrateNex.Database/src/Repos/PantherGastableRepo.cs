using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Models.Panther;
using Microsoft.EntityFrameworkCore;

namespace BrateNex.Database.Repos
{
    public class PantherGastableRepo : IPantherGastableRepo
    {
        private readonly IonDatabaseContext _db;

        public PantherGastableRepo(IonDatabaseContext db)
        {
            _db = db;
        }
          
        /// <summary>
        /// Get a single gastable from database using specified version.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public async Task<PantherGastableDbModel> GetAsync(double version)
        {
            // Uses exact double equality on Version. This throws if two rows share a version;
            // UpsertAsync keys on Version, so it never adds a second row for an existing value.
            return await _db.PantherGastable.AsNoTracking().SingleOrDefaultAsync(x => x.Version == version);
        }

        /// <summary>
        /// Get latest version - dependent on version being an increament in value rather than alphanumeric e.g V1.0.1
        /// </summary>
        /// <returns></returns>
        public async Task<double> GetLatestVersionAsync()
        {
            try
            {
                // MaxAsync throws on an empty table, so 0 comes back when no gastable is stored or
                // the query fails.
                return await _db.PantherGastable.MaxAsync(x => x.Version);
            }
            catch (System.Exception)
            {
                return 0;
            }

           
        }

        public async Task<IEnumerable<string>> GetAllVersionsAsync()
        {
            List<PantherGastableDbModel> gastables = await _db.PantherGastable.ToListAsync();
            List<string> versions = new List<string>();
            foreach (var gastable in gastables)
            {
                // Uses current-culture formatting, so 1.5 becomes "1,5" under a comma-decimal
                // culture.
                versions.Add(gastable.Version.ToString());
            }

            return versions;
        }

        /// <summary>
        /// Insert or Update a gastable model hsitorically in database - The return value is dependent on check to see if an update occured or not.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<bool> UpsertAsync(PantherGastableDbModel model)
        {
            // Version is the match key. Id is copied from the existing row so SetValues leaves the
            // key unchanged, and the result is true after both insert and update.
            var check = await _db.PantherGastable.FirstOrDefaultAsync(m => m.Version == model.Version);
            if (check == null)
            {
                _db.PantherGastable.Add(model);
            }
            else
            {
                model.Id = check.Id;
                _db.Entry(check).CurrentValues.SetValues(model);
            }
            await _db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> WipeAllGastables()
        {
            try
            {
                // Loads every row into the context, then deletes them all on save. Returns false
                // if loading or saving throws.
                _db.PantherGastable.RemoveRange(_db.PantherGastable);
                await _db.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
