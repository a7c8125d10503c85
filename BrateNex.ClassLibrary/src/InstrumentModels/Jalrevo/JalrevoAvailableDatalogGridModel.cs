/*
 * One row of an available datalog grid: start time as text, alarm type, elution time, analysis and
 * seeker peak values with the seeker gas, a download progress value, and separate download and
 * delete selection flags.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class JalrevoAvailableDatalogGridModel
    {
        public string StartTime { get; set; }
        public JalrevoAlarmTypes AlarmType { get; set; }
        public float ElutionTime { get; set; }
        public float AnalysisPeakValue { get; set; }
        public string SeekerGas { get; set; }
        public float SeekerPeakValue { get; set; }
        public int DownloadProgress { get; set; }
        public bool DownloadSelected { get; set; }
	    public bool DeleteSelected { get; set; }    
	}
}
