/*
 * Factory calibration for two channels, analysis and seeker. Each holds span gas PPM, zero,
 * response, temperature and pressure, along with a calibration date and span gas names.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class JalrevoFactoryCalibration
    {
        public DateTime CalDate { get; set; }
        public string CalGas { get; set; }
        public double AnalysisSpanGasPPM { get; set; }
        public double AnalysisSpanZero { get; set; }
        public double AnalysisResponse { get; set; }

        /// <summary>
        /// Elution time is a byte, so it holds only 0 to 255.
        /// </summary>
        public byte AnalysisElutionTime { get; set; }
        public float AnalysisTemp { get; set; }
        public float AnalysisPressure { get; set; }

        public string SeekerSpanGas { get; set; }
        public double SeekerSpanGasPPM { get; set; }
        public double SeekerSpanZero { get; set; }
        public double SeekerResponse { get; set; }

        public float SeekerTemp { get; set; }
        public float SeekerPressure { get; set; }
	}
}
