/*
 * Contract for telemetry records handled in batches: upsert and delete take lists and return a
 * success flag, and reads select by a start and end time.
 */
using BrateNex.Database.Models.ZalbeVex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace BrateNex.Database.Interfaces.IONConnect;
public interface IIONConnectRepo
{
    Task<bool> UpsertRecords(List<IONConnectTelemetry> models);

    Task<List<IONConnectTelemetry>> GetByDateTime(DateTime startTime, DateTime endTime);

    Task<bool> DeleteRecords(List<IONConnectTelemetry> models);
}
