/*
 * Header of one Panther datalog session: the instrument serial, start and end times, alarm
 * settings, detection gas, calibration, zone and assignee, summary statistics, and the child
 * readings. The repositories find a session by serial number plus StartTime, not by Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace BrateNex.Database.Models.Panther
{
    public class PantherMasterDatalogDbModel
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int TotalReadings { get; set; }
        public double HighAlarmSetting { get; set; }
        public double LowAlarmSetting { get; set; }
        public string DetectionGas { get; set; }
        public string CalibrationFile { get; set; }
        public string Zone { get; set; }
        public string Assignee { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is never null when a query skips Include; EF Core fills
        /// it when Datalogs is included.
        /// </summary>
        public List<PantherDatalogDbModel> Datalogs { get; set; } = new List<PantherDatalogDbModel>();
        public double Average { get; set; }
        public double PeakReading { get; set; }
        public string Units { get; set; }
        public PantherMasterDatalogDbModel()
        {
        }
    }
}
