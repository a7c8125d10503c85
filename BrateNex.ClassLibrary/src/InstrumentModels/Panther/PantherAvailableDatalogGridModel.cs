/*
 * One datalog row for a grid: times and gas as text, average and peak readings, an integer
 * progress value and per-row delete and download flags.
 */
using System;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherAvailableDatalogGridModel
    {
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public string? TargetGas { get; set; }
        public double Average { get; set; }
        public double Peak { get; set; }
        public int Progress { get; set; }
        public bool ToDelete { get; set; }
        public bool ToDownload { get; set; }
    }
}
