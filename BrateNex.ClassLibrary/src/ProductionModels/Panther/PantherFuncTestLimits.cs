/*
 * Static pass or fail checks for a functional test. Each method compares one float reading with
 * fixed private limits and returns true only when it lies in an inclusive band, or on the allowed
 * side of a single bound. The methods share no state and take readings that are already numeric,
 * so there is no parsing and no required call order. Float limits compare directly with the float
 * reading, and int limits convert to float exactly, so written bounds such as 5 or 200 are hit
 * exactly.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Panther
{
    public static class PantherFuncTestLimits
    {
        /// <summary>
        /// Two low battery bounds: 2.5 for EvalBatteryVoltage and 2.9 for
        /// EvalBatteryNoChargeVoltage, both sharing the 4.3 upper bound.
        /// </summary>
        private const float _batteryVoltageLowLimit = 2.5f;
        private const float _batteryChargerVoltageLowLimit = 2.9f;
        private const float _batteryVoltageHighLimit = 4.3f;
        private const int _batteryCurrentLowLimit = 5;
        private const int _batteryCurrentHighLimit = 200;
        private const int _batterySOCHighLimit = 100;
        private const int _batteryCyclesHighLimit = 10;

        private const int _AmblightLowLimit = 20;
        private const int _AmblightHighLimit = 40;
        private const int _BacklightLEDCurrentLowLimit = 15;
        private const int _BacklightLEDCurrentHighLimit = 40;

        private const int _TorchLowLimit = 15;
        private const int _TorchHighLimit = 55;

        private const int _LEDLowLimit = 2;
        private const int _LEDHighLimit = 15;

        private const int _pumpFrequencyLowLimit = 19500;
        private const int _pumpFrequencyHighLimit = 22500;
        private const int _50ClosedDutyHighLimit = 48;
        private const int _50ClosedDutyLowLimit = 25;
        private const int _50OpenDutyHighLimit = 39;
        private const int _50OpenDutyLowLimit = 18;
        private const int _40ClosedDutyHighLimit = 44;
        private const int _40ClosedDutyLowLimit = 23;
        private const int _40OpenDutyHighLimit = 35;
        private const int _40OpenDutyLowLimit = 14;
        private const int _30ClosedDutyHighLimit = 36;
        private const int _30ClosedDutyLowLimit = 18;
        private const int _30OpenDutyHighLimit = 30;
        private const int _30OpenDutyLowLimit = 12;
        private const int _20ClosedDutyHighLimit = 26;
        private const int _20ClosedDutyLowLimit = 8;
        private const int _20OpenDutyHighLimit = 20;
        private const int _20OpenDutyLowLimit = 6;

        private const float _kathCurrentLowLimit = 5.2f;
        private const float _kathCurrentHighLimit = 5.8f;
        private const int _kathZeroFlowLowLimit = -80;
        private const int _kathZeroFlowHighLimit = 80;

        private const int _vibratorCurrentLowLimit = 70;
        private const int _vibratorCurrentHighLimit = 150;

        private const int _pumpDutyCycleLimit = 35;
        private const float _pumpFlowRateLowLimit = 1.7f;
        private const float _pumpFlowRateHighLimit = 2.3f;

        #region Evals

        /// <summary>
        /// Inclusive band 2.5 to 4.3: 2.5 passes, while 2.49 and 4.31 fail.
        /// </summary>
        public static bool EvalBatteryVoltage(float _reading)
        {
            if ((_reading <= _batteryVoltageHighLimit) && (_reading >= _batteryVoltageLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same 4.3 top as EvalBatteryVoltage but a higher floor, so 2.7 passes there and fails
        /// here.
        /// </summary>
        public static bool EvalBatteryNoChargeVoltage(float _reading)
        {
            if ((_reading <= _batteryVoltageHighLimit) && (_reading >= _batteryChargerVoltageLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive 5 to 200: 5 and 200 pass, and 4 fails.
        /// </summary>
        public static bool EvalBatteryCurrent(float _reading)
        {
            if ((_reading <= _batteryCurrentHighLimit) && (_reading >= _batteryCurrentLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only an upper bound of 100 is applied, so any value at or below it, including negatives,
        /// passes.
        /// </summary>
        public static bool EvalBatterySOC(float _reading)
        {
            if (_reading <= _batterySOCHighLimit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes for 10 or fewer: 10.5 fails, and there is no lower bound.
        /// </summary>
        public static bool EvalBatteryCycles(float _reading)
        {
            if (_reading <= _batteryCyclesHighLimit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive 15 to 40, using the backlight LED current limits.
        /// </summary>
        public static bool EvalBacklightCurrent(float _reading)
        {
            if ((_reading <= _BacklightLEDCurrentHighLimit) && (_reading >= _BacklightLEDCurrentLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fixed literal bound: a variation of 3 passes and 3.01 fails.
        /// </summary>
        public static bool EvalBacklightVariation(float _reading)
        {
            if (_reading <= 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive 70 to 150, this class's own band, distinct from the 60 to 100 band in
        /// PantherBUTTestLimits.
        /// </summary>
        public static bool EvalVibratorCurrent(float _reading)
        {
            if ((_reading <= _vibratorCurrentHighLimit) && (_reading >= _vibratorCurrentLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// EvalALDCovered and EvalALDUncovered share the bound 300, so a reading of exactly 300
        /// passes both.
        /// </summary>
        public static bool EvalALDCovered(float _reading)
        {
            return (_reading >= 300);
        }

        public static bool EvalALDUncovered(float _reading)
        {
            return (_reading <= 300);
        }

        /// <summary>
        /// Inclusive 2 to 15: 2 passes and 16 fails.
        /// </summary>
        public static bool EvalLEDCurrent(float _reading)
        {
            if ((_reading <= _LEDHighLimit) && (_reading >= _LEDLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive 15 to 55: 30 passes and 60 fails.
        /// </summary>
        public static bool EvalTorchCurrent(float _reading)
        {
            if ((_reading <= _TorchHighLimit) && (_reading >= _TorchLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upper bound only: 35 passes and 35.1 fails.
        /// </summary>
        public static bool EvalPumpDutyCycle(float _reading)
        {
            return (_reading <= _pumpDutyCycleLimit);
        }

        /// <summary>
        /// Inclusive 1.7 to 2.3; both the limits and the reading are float, so a reading of 1.7f
        /// matches the bound exactly and passes.
        /// </summary>
        public static bool EvalPumpFlowRate(float _reading)
        {
            if ((_reading <= _pumpFlowRateHighLimit) && (_reading >= _pumpFlowRateLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive 5.2 to 5.8, with float limits.
        /// </summary>
        public static bool EvalKathCurrent(float _reading)
        {
            if ((_reading <= _kathCurrentHighLimit) && (_reading >= _kathCurrentLowLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive -80 to 80, a band centred on zero.
        /// </summary>
        public static bool EvalKathZero(float _reading)
        {
            if ((_reading <= _kathZeroFlowHighLimit) && (_reading >= _kathZeroFlowLowLimit))
            {
                return true;
            }
            return false;
        }
        #endregion Evals
    }
}
