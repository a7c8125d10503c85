/*
 * Summarises one unit's progress through board test, assembly, functional test and calibration,
 * keyed by serial number, PCB serial and batch. The Display attributes give captions such as
 * "Board Test" for ButPass.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherDatabaseSummaryModel
    {

        [Display(Name = "Serial No")]
        public string? SerialNo { get; set; }

        [Display(Name = "PCB Serial")]
        public string? PCBSerialNo { get; set; }

        [Display(Name = "PCB Batch")]
        public string? BatchNo { get; set; }

        [Display(Name = "Board Test")]
        public bool ButPass { get; set; }

        public bool Assembled { get; set; }

        [Display(Name = "Functional Test")]
        public bool FunctionalPass { get; set; }

        public bool Calibrated { get; set; }
        public string? Model { get; set; }
    }
}
