/*
 * Produces synthetic datalog chart points with no instrument involved. For every minute from two
 * days ago to now it emits 61 points one second apart. Both series in a minute form a Gaussian
 * spike centred on second 30, each with its own random height. This gives 2,881 minutes × 61 =
 * 175,741 points.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;

namespace BrateNex.Library.Helpers.Jalrevo
{
    public class DatalogsProvider : IDatalogsProvider
    {
        public IReadOnlyList<DatalogChartModel> GetData()
        {
            List<DatalogChartModel> Data = [];
            Random RandNum = new Random();

            var start = DateTime.Now.AddDays(-2);
            var end = DateTime.Now;
            for (DateTime time = start; time <= end; time = time.AddMinutes(1))
            {
                var x = 30;
                var peak = 1.5f;
                // The upper bound of Next is exclusive, so the AnalysisPID peak falls in 60–99 and
                // the SeekerPID peak in 10–49.
                var amp1 = RandNum.Next(60, 100);
                var amp2 = RandNum.Next(10, 50);
                for (int i = 0; i <= 60; i++)
                {
                    // The divisor is 2 × 1.5² = 4.5. At i = 30 the exponent is zero, giving the
                    // full amplitude. At i = 33 the factor is exp(-9/4.5) = exp(-2) ≈ 0.135 of it.
                    var y1 = (float)(amp1 * Math.Exp(-Math.Pow(i - x, 2) / (2 * Math.Pow(peak, 2))));
                    var y2 = (float)(amp2 * Math.Exp(-Math.Pow(i - x, 2) / (2 * Math.Pow(peak, 2))));
                    Data.Add(new DatalogChartModel
                    {
                        Timestamp = time.AddSeconds(i),
                        AnalysisPID = y1,
                        SeekerPID = y2
                    });
                }
            }
            return Data;
        }
    }
}
