using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    /// <summary>
    /// Stored response test limits for one variant, read by GardeViaResponseTestLimitsChecker.
    /// </summary>
    public class ResponseTestLimits
    {
        /// <summary>
        /// Each quantity below comes as a Low and a High pair. This class stores them as set and
        /// makes no range checks.
        /// </summary>
        public GardeViaHelper.GardeViaTypes GardeViaType { get; set; }

        public float CurrentLow { get; set; }

        public float CurrentHigh { get; set; }

        public float UHPResponseLow { get; set; }

        public float UHPResponseHigh { get; set; }

        public float Gas1ResponseLow { get; set; }

        public float Gas1ResponseHigh { get; set; }

        public float Gas2ResponseLow { get; set; }

        public float Gas2ResponseHigh { get; set; }

        public float Gas3ResponseLow { get; set; }

        public float Gas3ResponseHigh { get; set; }
    }
}
