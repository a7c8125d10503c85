/*
 * Stores named Panther configurations per instrument serial and tracks which of them are on the
 * device through SavedOnDevice. Lookups use AsNoTracking and return detached copies or null.
 * UpsertAsync matches on serial plus config name, and UpdateWithActiveSettingsFiles brings the
 * SavedOnDevice flags into line with a list of names given for one instrument.
 */
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Models.Panther;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Database.Repos
{
    public class PantherSettingsRepo : IPantherSettingsRepo
    {
        private readonly IonDatabaseContext _db;

        public PantherSettingsRepo(IonDatabaseContext db)
        {
            _db = db;
        }

        public async Task<PantherSettingsDbModel> GetAsync(string serialNumber)
        {
            // SingleOrDefaultAsync returns null when no configuration of this serial is marked as
            // saved on the device, and throws when more than one is.
            return await _db.PantherSettings.AsNoTracking()
                                                    .SingleOrDefaultAsync(x => x.SerialNumber == serialNumber && x.SavedOnDevice == true);
        }

        public async Task<PantherSettingsDbModel> GetConfigAsync(string configName, string serialNumber)
        {
            // Throws when two rows share this name and serial; returns null when none do.
            return await _db.PantherSettings.AsNoTracking().SingleOrDefaultAsync(x => x.ConfigName == configName && x.SerialNumber == serialNumber);
        }

        public async Task<bool> CheckForExistingConfigurationName(string configName, string serialNumber)
        {
            // True when at least one row has this name for this serial.
            var _existing = await _db.PantherSettings.AsNoTracking().FirstOrDefaultAsync(x => x.ConfigName == configName && x.SerialNumber == serialNumber);
            if (_existing != null)
                return true;
            else return false;
        }

        public async Task<bool> UpdateWithActiveSettingsFiles(List<string> activeFiles, string serialNumber)
        {
            // Walks every stored configuration, for all serials, as tracked entities, and saves
            // after each changed row. Example: with activeFiles [A] and rows A unsaved, B saved
            // and C unsaved for this serial, A becomes saved, B is cleared and C is left alone.
            // Rows of other serials are skipped.
            foreach (var model in _db.PantherSettings)
            {
                if (model.SerialNumber == serialNumber && activeFiles.Contains(model.ConfigName))
                {
                    if (!model.SavedOnDevice)
                    {
                        model.SavedOnDevice = true;
                        _db.Entry(model).CurrentValues.SetValues(model);
                        await _db.SaveChangesAsync();
                    }

                }
                else if (model.SerialNumber == serialNumber && model.SavedOnDevice)
                {
                    model.SavedOnDevice = false;
                    _db.Entry(model).CurrentValues.SetValues(model);
                    await _db.SaveChangesAsync();
                }
            }
            return true;
        }

        public async Task<PantherSettingsDbModel> UpsertAsync(PantherSettingsDbModel model)
        {
            // SerialNumber and ConfigName together pick out one stored configuration.
            var existing = await _db.PantherSettings.FirstOrDefaultAsync(m => m.SerialNumber == model.SerialNumber && m.ConfigName == model.ConfigName);

            if (existing == null)
            {
                _db.PantherSettings.Add(model);
            }
            else
            {
                model.Id = existing.Id;
                _db.Entry(existing).CurrentValues.SetValues(model);
            }

            await _db.SaveChangesAsync();
            // On update this is the caller's object carrying the stored Id, not the tracked
            // entity.
            return model;
        }

        public async Task<IEnumerable<string>> GetConfigurationNames()
        {
            // Loads every row of every serial. Names stay in row order with duplicates kept, and
            // null or empty names are skipped.
            var configNames = await _db.PantherSettings.AsNoTracking().ToListAsync();
            var names = new List<string>();

            foreach (var config in configNames)
            {
                if (!string.IsNullOrEmpty(config.ConfigName))
                {
                    names.Add(config.ConfigName);
                }
            }

            return names;
        }

    }
}
