/*
 * One column chart point per interval: three temperatures and the heater PWM as an integer.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class ColumnChartModel
    {
        public int Interval { get; set; }
        public double Temp1 { get; set; }
        public double Temp2 { get; set; }
        public double Temp3 { get; set; }
        public int HeaterPWM { get; set; }
	}
}
