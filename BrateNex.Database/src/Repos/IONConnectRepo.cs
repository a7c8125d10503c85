using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Interfaces.IONConnect;
using BrateNex.Database.Models.ZalbeVex;
using Microsoft.EntityFrameworkCore;

namespace BrateNex.Database.Repos
{
    public class IONConnectRepo : IIONConnectRepo
    {
        private readonly IonDatabaseContext _context;

        public IONConnectRepo(IonDatabaseContext context)
        {
            _context = context;
        }

        public async Task<List<IONConnectTelemetry>> GetByDateTime(DateTime startTime, DateTime endTime)
        {
            // Both time bounds are inclusive.
            return await _context.IONConnectTelemetry.AsNoTracking().Where(x => x.TimeStamp >= startTime && x.TimeStamp <= endTime).ToListAsync();
        }

        /// <summary>
        /// Adding range to context and calling save changes method, not the most efficent way to do it but its adequate for the amount of usage.
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public async Task<bool> UpsertRecords(List<IONConnectTelemetry> models)
        {
            try
            {
                // Every record is added as new, and none is matched against existing rows. Any
                // failure, including during save, gives false.
                await _context.IONConnectTelemetry.AddRangeAsync(models);
                await _context.SaveChangesAsync();
                // Stop tracking the saved rows, so a later delete of the same rows read back by date can attach them.
                models.ForEach(m => _context.Entry(m).State = EntityState.Detached);
                return true;
            }
            catch (Exception e)
            {
            }

            return false;
        }

        public async Task<bool> DeleteRecords(List<IONConnectTelemetry> models)
        {
            try
            {
                // An empty list returns false without touching the database, the same result as a
                // failed delete.
                if (models.Any())
                {
                    _context.IONConnectTelemetry.RemoveRange(models);
                    await _context.SaveChangesAsync();

                    return true;
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }
    }
}
