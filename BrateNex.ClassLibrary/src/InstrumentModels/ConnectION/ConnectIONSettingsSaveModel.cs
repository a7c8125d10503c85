/*
 * Holds the settings without the slave addresses, which the derived ConnectIONSettingsModel adds:
 * baud rate, parity and stop bits, sensor maximum with override flag, alarm threshold and
 * latching, response factor, and integer-coded sensor type and LED configuration.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONSettingsSaveModel
    {
        public ushort BaudRate { get; set; }
        public float SensorMaximum { get; set; }
        public bool OverrideSensorMaximum { get; set; }
        public float AlarmThreshold { get; set; }
        public bool AlarmLatching { get; set; }
        public float ResponseFactor { get; set; }   
        public int SensorType { get; set; }
        public bool AverageMode { get; set; }
        public int LEDConfig { get; set; }
        public ushort Parity { get; set; }
        public ushort StopBits { get; set; }
	}
}
