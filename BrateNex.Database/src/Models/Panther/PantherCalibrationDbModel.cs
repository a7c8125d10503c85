/*
 * Stored calibration of a Panther instrument: the calibration gas with its RF and MW values, one
 * span point with its target value and response, the leak rate, the conditions and reading at
 * zero, the operator, the reading units, and the calibration and reminder dates.
 */
using BrateNex.Database.Models.Common;
using System;

namespace BrateNex.Database.Models.Panther
{
    public class PantherCalibrationDbModel : DbObject
    {
        public string CalibrationName { get; set; }
        public DateTime CalibrationDate { get; set; }
        public DateTime CalibrationRemindDate { get; set; }
        /// <summary>
        /// Holds the instrument serial number as plain text; no foreign key ties this row to
        /// InstrumentDbModel.
        /// </summary>
        public string InstrumentSerialNumber { get; set; }
        public string CalGas { get; set; }
        public double CalRF { get; set; }
        public double CalMW { get; set; }
        public string Operator { get; set; }
        public double Span1 { get; set; }
        public double Span1Val { get; set; }
        public double Span1Resp { get; set; }
        public double LeakRate { get; set; }
        public string CalType { get; set; }
        public bool IsPending { get; set; }
        public double Temperature { get; set; }
        public double Pressure { get; set; }
        public bool SavedOnInstrument { get; set; }
        public double ZeroPressure { get; set; }
        public double ZeroTemperature { get; set; }
        public double ZeroReading { get; set; }
        public string Units { get; set; }
        public PantherCalibrationDbModel()
        {
        }
    }
}
