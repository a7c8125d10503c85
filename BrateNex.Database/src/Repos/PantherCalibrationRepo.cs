/*
 * Stores per-instrument calibration records identified by calibration name and instrument serial
 * number, with untracked lookups, an existence check, an upsert keyed on Id and a delete by name
 * and serial. All calls share the one context given to the constructor, so each save also commits
 * anything else pending in it.
 */
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Models.Panther;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace BrateNex.Database.Repos;

public class PantherCalibrationRepo : IPantherCalibrationRepo
{
    private readonly IonDatabaseContext _db;

    public PantherCalibrationRepo(IonDatabaseContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Runs synchronously and reports whether any row matches both the name and the serial.
    /// </summary>
    public bool CheckForExistingGascheckCalibrationFile(string fileName, string serialNumber )
    {
        if (_db.PantherCalibrations.AsNoTracking().Any(x => x.CalibrationName == fileName && x.InstrumentSerialNumber == serialNumber))
        {
            return true;
        }

        return false;
    }

    public async Task<List<PantherCalibrationDbModel>> GetAllGascheckCalibrations(string serialNumber)
    {
        return await _db.PantherCalibrations.AsNoTracking().Where(x => x.InstrumentSerialNumber == serialNumber).ToListAsync();
    }

    public async Task<PantherCalibrationDbModel> GetAsync(string fileName, string serialNumber)
    {
        // SingleOrDefaultAsync returns null when nothing matches and throws if two rows share the
        // name and serial.
        return await _db.PantherCalibrations.AsNoTracking().SingleOrDefaultAsync(x => x.CalibrationName == fileName && x.InstrumentSerialNumber == serialNumber);
    }

    public async Task<bool> UpsertAsync(PantherCalibrationDbModel model)
    {
        // Matching is by Id, not by name, so a model whose Id finds no row is inserted as a new
        // record.
        var check = await _db.PantherCalibrations.FirstOrDefaultAsync(m => m.Id == model.Id);
        if (check == null)
        {
            _db.PantherCalibrations.Add(model);
        }
        else
        {
            model.Id = check.Id;
            _db.Entry(check).CurrentValues.SetValues(model);
        }
        await _db.SaveChangesAsync();
        return true;
    }

    public async Task<bool> RemoveAsync(string calName, string serialNumber)
    {
        // Only the first match is removed, and a missing record returns false without saving.
        PantherCalibrationDbModel cal = await _db.PantherCalibrations.FirstOrDefaultAsync(x => x.InstrumentSerialNumber == serialNumber && x.CalibrationName == calName);

        if(cal == null)
        {
            return false;
        }

        _db.PantherCalibrations.Remove(cal);
        await _db.SaveChangesAsync();
        return true;
    }
}
