/*
 * Summarises an instrument: serial number, custom name, firmware and gas table versions as floats,
 * factory calibration and expiry dates, target gas and a CalStatus for the factory calibration.
 */
using System;
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;

namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherSummaryModel
    {
        public string? SerialNo { get; set; }
        public string? CustomName { get; set; }
        public float FirmwareVersion { get; set; }
        public float GastableVersion { get; set; }
        public DateTime FactoryCalDate { get; set; }
        public DateTime FactoryExpiryDate { get; set; }
        public string? TargetGas { get; set; }
        public CalStatus FactCalStatus { get; set; }
    }
}
