/*
 * Contract for BenzeneCycleHeader records with the same batch upsert, time-window read and batch
 * delete shape as the telemetry repository, plus a read of every record.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace BrateNex.Database.Interfaces.Jalrevo;
public interface ISensorModuleRepo
{
    Task<bool> UpsertRecords(List<BenzeneCycleHeader> models);

    Task<List<BenzeneCycleHeader>> GetByDateTime(DateTime startTime, DateTime endTime);

    Task<bool> DeleteRecords(List<BenzeneCycleHeader> models);
    Task<List<BenzeneCycleHeader>> GetAllRecords();
}
