/*
 * Holds the pass windows for test-jig readings, with one check per window that returns true when a
 * reading lies inside it. Each check widens its float argument to double and compares it
 * inclusively to Low and High. A reading exactly on either bound therefore passes, and NaN always
 * fails.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public static class ConnectIONTestLimits
    {
        public const double M1_DC_Current_High = 1550;
        public const double M1_DC_Current_Low = 1205;
        public const double M1_VDD_High = 1675;
        public const double M1_VDD_Low = 1630;
        public const double M1_VCC_High = 3230;
        public const double M1_VCC_Low = 3170;
        public const double M1_LED_High = 80;
        public const double M1_LED_Low = 20;
        /// <summary>
        /// The signal window starts at zero, so any negative reading fails.
        /// </summary>
        public const double M1_Sig_High = 50;
        public const double M1_Sig_Low = 0;
        public const double M1_ADC_High = 1650;
        public const double M1_ADC_Low = 1550;
        public const double M1_DAC_High = 450;
        public const double M1_DAC_Low = 390;
        /// <summary>
        /// The M2 constants list Low before High, unlike the M1 group; each check names both bounds
        /// explicitly, so their order here does not matter.
        /// </summary>
        public const double M2_VDD_Low = 1000;
        public const double M2_VDD_High = 1650;
        public const double M2_420_Low = 1000;
        public const double M2_420_High = 1700;

        /// <summary>
        /// For example, 1205 and 1550 both pass, while 1204.9 and 1550.1 fail.
        /// </summary>
        public static bool M1_DC_Check(float val)
        {
            if (val >= M1_DC_Current_Low && val <= M1_DC_Current_High)
            { return true; }
            return false;
        }

        public static bool M1_VDD_Check(float val)
        {
            if (val >= M1_VDD_Low && val <= M1_VDD_High) { return true; }
            return false;
        }

        public static bool M1_VCC_Check(float val)
        {
            if (val >= M1_VCC_Low && val <= M1_VCC_High) { return true; }
            return false;
        }

        public static bool M1_LED_Check(float val)
        {
            if (val >= M1_LED_Low && val <= M1_LED_High) { return true; }
            return false;
        }

        public static bool M1_Sig_Check(float val)
        {
            if (val >= M1_Sig_Low && val <= M1_Sig_High) { return true; }
            return false;
        }

        public static bool M1_ADC_Check(float val)
        {
            if (val >= M1_ADC_Low && val <= M1_ADC_High) { return true; }
            return false;
        }

        public static bool M1_DAC_Check(float val)
        {
            if (val >= M1_DAC_Low && val <= M1_DAC_High) { return true; }
            return false;
        }

        public static bool M2_VDD_Check(float val)
        {
            if (val >= M2_VDD_Low && val <= M2_VDD_High) { return true; }
            return false;   
        }

        /// <summary>
        /// A reading of 1700 passes; 1700.1 as a float is still above 1700 after widening, so it
        /// fails.
        /// </summary>
        public static bool M2_420_Check(float val)
        {
            if (val >= M2_420_Low && val <= M2_420_High) { return true; }
            return false;
        }
    }
}
