/*
 * Stores and fetches BenzeneCycleHeader records through the EF Core context. Writes report failure
 * by returning false instead of throwing, and reads return detached copies.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces.Jalrevo;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrateNex.Database.Repos
{
    public class SensorModuleRepo : ISensorModuleRepo
    {
        private readonly IonDatabaseContext _context;

        public SensorModuleRepo(IonDatabaseContext context)
        {
            _context = context;
        }

        public async Task<bool> DeleteRecords(List<BenzeneCycleHeader> models)
        {
            try
            {
                _context.BenzeneCycleHeaders.RemoveRange(models);
                await _context.SaveChangesAsync();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<List<BenzeneCycleHeader>> GetByDateTime(DateTime startTime, DateTime endTime)
        {
            // Compares dates only. A record counts when it starts on or after startTime's day and
            // ends on or before endTime's day. Example: a startTime of 10:00 on day 1 still
            // includes a record that started at 08:00 that day.
            return await _context.BenzeneCycleHeaders.AsNoTracking().Where(x => x.StartTime.Date >= startTime.Date && x.EndTime.Date <= endTime.Date).ToListAsync();
        }

        public async Task<bool> UpsertRecords(List<BenzeneCycleHeader> models)
        {
            try
            {
                // Adds every model as a new row; nothing checks for records that already exist.
                await _context.BenzeneCycleHeaders.AddRangeAsync(models);
                await _context.SaveChangesAsync();

                return true;
            }
            catch
            {
                return false;
            }

        }

        public async Task<List<BenzeneCycleHeader>> GetAllRecords()
        {
            return await _context.BenzeneCycleHeaders.AsNoTracking().ToListAsync();
        }
    }
}
