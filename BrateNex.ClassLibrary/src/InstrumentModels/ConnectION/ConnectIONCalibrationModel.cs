/*
 * Holds one calibration record: an overall response factor, a zero response, and four span points,
 * each a span value paired with its response value, plus the calibration date.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONCalibrationModel
    {
        public float CalibrationResponseFactor { get; set; }
        public float ZeroResponse { get; set; }
        public float Span1 { get; set; }
        public float Span1Response { get; set; }
        public float Span2 { get; set; }
        public float Span2Response { get; set; }
        public float Span3 { get; set; }
        public float Span3Response { get; set; }
        public float Span4 { get; set; }
        public float Span4Response { get; set; }
        public DateTime CalibrationDate { get; set; }
	}
}
