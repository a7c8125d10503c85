/*
 * Holds one telemetry sample: sensor mV and PPB values, humidity, temperature and pressure, the 4
 * mA and 20 mA current readings with a sensitivity value, and the DAC value with its raw 16-bit
 * data.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONTelemetryModel
    {
        public float SensormV { get; set; }
        public float SensorPPB { get; set; }
        public float Humidity { get; set; }
        public float Temperature { get; set; }
        public float Pressure { get; set; }
		public float Current4mA { get; set; }
		public float Current20mA { get; set; }
		public float CurrentSensitivity { get; set; }
        public float DACValue { get; set; }
        public ushort DACData { get; set; }
	}
}
