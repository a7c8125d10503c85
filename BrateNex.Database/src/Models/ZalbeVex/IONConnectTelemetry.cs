/*
 * One telemetry sample from a serial-numbered device: a raw response, a PPB value, relative
 * humidity, temperature and pressure at a timestamp, keyed by an int ID.
 */
using System;

namespace BrateNex.Database.Models.ZalbeVex
{
    public class IONConnectTelemetry
    {
        public int ID { get; set; }
        public string SerialNo { get; set; }
        public float Response { get; set; }
        public DateTime TimeStamp { get; set; }
        public float PPB { get; set; }
        public float RH { get; set; }
        public float Temperature { get; set; }
        public float Pressure { get; set; }
        public IONConnectTelemetry()
        {
        }
    }
}
