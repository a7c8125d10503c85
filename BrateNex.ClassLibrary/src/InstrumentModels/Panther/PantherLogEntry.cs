/*
 * One log record: a DateTime stamp and an integer LogInfo value.
 */
using System;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherLogEntry
    {
        public System.DateTime TimeStamp { get; set; }
        public int LogInfo { get; set; }
    }
}
