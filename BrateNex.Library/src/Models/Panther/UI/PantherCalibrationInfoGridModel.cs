/*
 * Row model for a grid of Panther calibrations. The properties with backing fields behave like
 * auto-properties and raise no change notification. SerialNumber and FactoryCal carry NotMapped,
 * which tells Entity Framework not to map them to columns.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrateNex.Library.Models.Panther.UI
{
    public class PantherCalibrationInfoGridModel
    {
        private string _status;
        public string Status { get { return _status; } set { _status = value; } }

        private string _calName;
        public string CalName { get { return _calName; } set { _calName = value; } }
        public string CalDate { get; set; }
        public string CalGas { get; set; }

        private bool _active;
        public bool Active { get { return _active; } set { _active = value; } }

        [NotMapped]
        public string SerialNumber { get; set; }
        [NotMapped]
        public bool FactoryCal { get; set; }
    }
}
