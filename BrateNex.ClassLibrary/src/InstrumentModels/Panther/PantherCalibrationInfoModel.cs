/*
 * Carries one calibration record: whether it is the factory one, its type, name, gas and dates,
 * and two matching sets of readings for span and leak. Each property reads and writes its own
 * private field with no checks, so null text and any number, including negatives, pass through
 * unchanged. Dates are kept as strings, so no date format is enforced here.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherCalibrationInfoModel
    {
        public bool IsFactory { get; set; }
        /// <summary>
        /// CalType is a PantherEnums value, while PantherCalibrationModel keeps its calibration
        /// type as a string.
        /// </summary>
        public PantherEnums.PantherCalType CalType {  get; set; }
        /// <summary>
        /// Until they are set, the text fields are null and the numeric fields are 0.
        /// </summary>
        private string? _calName;

        public string? CalName
        {
            get { return _calName; }
            set { _calName = value; }
        }

        private string? _calGas;

        public string? CalGas
        {
            get { return _calGas; }
            set { _calGas = value; }
        }

        private string? _calDate;

        public string? CalDate
        {
            get { return _calDate; }
            set { _calDate = value; }
        }

        private string? _calExpiryDate;

        public string? CalExpiryDate
        {
            get { return _calExpiryDate; }
            set { _calExpiryDate = value; }
        }

        /// <summary>
        /// The span group (Concentration, Response, Reading, Zero, Temp, Pressure) matches the leak
        /// group below field for field, with LeakRate in the place of SpanConcentration.
        /// </summary>
        private double _spanConcentration;

        public double SpanConcentration
        {
            get { return _spanConcentration; }
            set { _spanConcentration = value; }
        }

        private double _spanResponse;

        public double SpanResponse
        {
            get { return _spanResponse; }
            set { _spanResponse = value; }
        }

        private double _spanReading;

        public double SpanReading
        {
            get { return _spanReading; }
            set { _spanReading = value; }
        }

        private double _spanZero;

        public double SpanZero
        {
            get { return _spanZero; }
            set { _spanZero = value; }
        }

        private double _spanTemp;

        public double SpanTemp
        {
            get { return _spanTemp; }
            set { _spanTemp = value; }
        }

        private double _spanPressure;

        public double SpanPressure
        {
            get { return _spanPressure; }
            set { _spanPressure = value; }
        }

        private double _leakRate;

        public double LeakRate
        {
            get { return _leakRate; }
            set { _leakRate = value; }
        }

        private double _leakResponse;

        public double LeakResponse
        {
            get { return _leakResponse; }
            set { _leakResponse = value; }
        }

        private double _leakReading;

        public double LeakReading
        {
            get { return _leakReading; }
            set { _leakReading = value; }
        }

        private double _leakZero;

        public double LeakZero
        {
            get { return _leakZero; }
            set { _leakZero = value; }
        }

        private double _leakTemp;

        public double LeakTemp
        {
            get { return _leakTemp; }
            set { _leakTemp = value; }
        }

        private double _leakPressure;

        public double LeakPressure
        {
            get { return _leakPressure; }
            set { _leakPressure = value; }
        }
    }
}
