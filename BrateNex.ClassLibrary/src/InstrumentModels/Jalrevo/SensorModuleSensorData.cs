/*
 * One snapshot of sensor module readings, grouped under the comments below. It covers three
 * pressures, and pump frequency and current with KI, KD and KP values. It covers the valve state
 * with three flow rates, encoder value, three hall-effect readings and an actuation count, and
 * three temperatures with coefficients. It also holds heater PWM and gains, two PID channels each
 * with an enable flag and mV value, and one value under FID.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class SensorModuleSensorData
    {
        //Pressure sensors
        public float Pressure1 { get; set; }
        public float Pressure2 { get; set; }
        public float Pressure3 { get; set; }

        //Pump stuff
        public float PumpFrequency { get; set; }
        public float PumpCurrent { get; set; }
        public float PumpKI { get; set; }
        public float PumpKD { get; set; }
        public float PumpKP { get; set; }


        //Valve stuff
        public bool ValveStatus { get; set; }
        public float FlowRate1 { get; set; }
        public float FlowRate2 { get; set; }
        public float FlowRate3 { get; set; }
        public int EncoderValue { get; set; }
		public float HallEffect1 { get; set; }
		public float HallEffect2 { get; set; }
		public float HallEffect3 { get; set; }
		public uint TotalValveActuations { get; set; }

        //Temp sensors
        public float Temp1 { get; set; }
        public float Temp2 { get; set; }
        public float Temp3 { get; set; }

        /// <summary>
        /// One coefficient per temperature channel, matched by number.
        /// </summary>
        public float Temp1Coefficient { get; set; }
        public float Temp2Coefficient { get; set; }
        public float Temp3Coefficient { get; set; }

		//Column Heater Sensors
		public float HeaterPWM { get; set; }
		public float HeaterKI { get; set; }
		public float HeaterKD { get; set; }
		public float HeaterKP { get; set; }

        //PID
        public bool PID1Enabled { get; set; }
        public float PID1mV { get; set; }
		public bool PID2Enabled { get; set; }
		public float PID2mV { get; set; }

        //FID
        public float MuVAPFlow { get; set; }
	}
}
