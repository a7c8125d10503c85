/*
 * Fixed pass limits for a board-under-test run, plus static evaluators that turn one reading into
 * pass or fail. Every check except the two pressure checks comes as a pair. The string overload
 * rejects null or empty text, parses it with double.TryParse under the current culture, and
 * forwards the number to the double overload. The double overload compares that number with one or
 * two private constants. A parse failure or an out-of-limit reading both yield false. No state is
 * shared and calls may come in any order; the charge-difference checks take two readings instead
 * of one.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Panther
{
    public static class PantherBUTTestLimits
    {
        // Pass Vals for BUT

        #region SupplyRail

        private const float _offCurrentPassVal = 0.2f;
        /// <summary>
        /// Board voltage band 3.15 to 3.45, shared by Eval3v3Const, Eval3v3Rail and
        /// EvalUSB_VBUSSwitchOn, so changing it moves all three checks together.
        /// </summary>
        private const float _boardVoltageLowPassVal = 3.15f;
        private const float _boardVoltageHighPassVal = 3.45f;
        private const float _boardSwitchOnLowPassVal = 2.65f;
        private const float _boardSwitchOnHighPassVal = 3.45f;
        /// <summary>
        /// Board input current band 4 to 50, shared by EvalOnCurrent and EvalSupplyHoldCurrent;
        /// being int, these limits widen to double exactly.
        /// </summary>
        private const int _boardInputCurrentHighPassVal = 50;
        private const int _boardInputCurrentLowPassVal = 4;
        /// <summary>
        /// Vibrator limits: voltage 3.10 to 3.50 and current 60 to 100, used by EvalVibratorVoltage
        /// and EvalVibratorCurrent.
        /// </summary>
        private const float _vibratorVoltageHighPass = 3.50f;
        private const float _vibratorVoltageLowPass = 3.10f;
        private const int _vibratorCurrentHighPass = 100;
        private const int _vibratorCurrentLowPass = 60;
        /// <summary>
        /// Kath supply current band 5 to 30, checked by EvalKathCurrent.
        /// </summary>
        private const int _kathPSUCurrentHighPass = 30;
        private const int _kathPSUCurrentLowPass = 5;

        #endregion SupplyRail

        #region KathPSU

        /// <summary>
        /// Kath 5 V and 10 V bands, 4.80 to 5.20 and 9.60 to 10.40, checked by EvalKath5V and
        /// EvalKath10V.
        /// </summary>
        private const float _kath5VHighPass = 5.20f;
        private const float _kath5VLowPass = 4.80f;
        private const float _kath10VHighPass = 10.40f;
        private const float _kath10VLowPass = 9.60f;
        /// <summary>
        /// ADC external reference band is only 0.04 wide, 4.48 to 4.52, the tightest band in this
        /// class.
        /// </summary>
        private const float _adcExtRefHighPass = 4.52f;
        private const float _adcExtRefLowPass = 4.48f;
        /// <summary>
        /// Kath flow, common and reference bands, checked by EvalKathFlow, EvalKathCommon and
        /// EvalKathRef.
        /// </summary>
        private const float _kathFlowHighPass = 0.20f;
        private const float _kathFlowLowPass = 0.10f;
        private const float _kathCommonHighPass = 4.0f;
        private const float _kathCommonLowPass = 3.20f;
        private const float _kathRefHighPass = 8.00f;
        private const float _kathRefLowPass = 6.20f;
        /// <summary>
        /// ADC zero band is symmetric around zero, -200 to 200, and used by EvalADCZero.
        /// </summary>
        private const int _adcZeroHighPass = 200;
        private const int _adcZeroLowPass = -200;

        #endregion KathPSU

        #region Pump

        /// <summary>
        /// Pump-off band 0.00 to 0.10; EvalPumpOffVoltage applies only the upper value, while
        /// EvalUSB_VBUS_NC applies both values.
        /// </summary>
        private const float _pumpOffVoltageLowPass = 0.00f;
        private const float _pumpOffVoltageHighPass = 0.10f;
        /// <summary>
        /// Pump-on voltage band 3.14 to 3.48 and current band 6.00 to 7.60, checked by
        /// EvalPumpOnVoltage and EvalPumpOnCurrent.
        /// </summary>
        private const float _pumpOnVoltageLowPass = 3.14f;
        private const float _pumpOnVoltageHighPass = 3.48f;
        private const float _pumpOnCurrentLowPass = 6.00f;
        private const float _pumpOnCurrentHighPass = 7.60f;
        /// <summary>
        /// Pressure bands used by EvalPressureTempDiff (-10 to 10) and EvalPressureDiff (-6 to 6).
        /// </summary>
        private const int _pressureTempLowPass = -10;
        private const int _pressureTempHighPass = 10;
        private const int _pressureReadingLowPass = -6;
        private const int _pressureReadingHighPass = 6;

        #endregion Pump

        #region USB

        /// <summary>
        /// USB VBUS band 2.3 to 2.7, applied by EvalUSB_VBUS_ABPins.
        /// </summary>
        private const float _usb_VBUS_LOWVAL = 2.3f;
        private const float _usb_VBUS_HIGHVAL = 2.7f;
        /// <summary>
        /// USB CC band 0.6 to 1.00 and ground-pin band 0.8 to 1.00 share the same top, so the
        /// ground band is the narrower one.
        /// </summary>
        private const float _usb_CC_HighVal = 1.00f;
        private const float _usb_CC_LowVal = 0.6f;
        private const float _usb_GND_HighVal = 1.00f;
        private const float _usb_GND_LowVal = 0.8f;

        #endregion USB

        #region BackLight

        /// <summary>
        /// Backlight voltage band 4.50 to 5.50, checked by EvalBackLightVoltage.
        /// </summary>
        private const float _backlightVoltageHighPass = 5.50f;
        private const float _backlightVoltageLowPass = 4.50f;
        private const int _backlightCurrentHighPass = 10;
        /// <summary>
        /// The low current limit is a float while the high one is an int; both compare as doubles,
        /// giving a band of 1.5 to 10.
        /// </summary>
        private const float _backlightCurrentLowPass = 1.50f;

        #endregion BackLight

        #region LEDs

        /// <summary>
        /// LED current band 4.45 to 6.4, checked by EvalLEDCurrent.
        /// </summary>
        private const float _ledCurrentHighPass = 6.4f;
        private const float _ledCurrentLowPass = 4.45f;

        #endregion LEDs

        #region Torch

        /// <summary>
        /// Torch current band 19 to 30, used by EvalTorchCurrent; EvalTorchLux uses the clear LED
        /// threshold instead of these.
        /// </summary>
        private const int _torchCurrentHighPass = 30;
        private const int _torchCurrentLowPass = 19;

        #endregion Torch

        #region Ambient Light

        /// <summary>
        /// Light thresholds: clear 8000 gates EvalTorchLux, red 3500 and green 1000 gate the two
        /// LED checks, and 50 splits ambient off from ambient on.
        /// </summary>
        private const int _clearLedDetectThreshold = 8000;
        private const int _redLedDetectThreshold = 3500;
        private const int _greenLedDetectThreshold = 1000;
        private const int _ambientLightThreshold = 50;

        #endregion Ambient Light

        #region Sounder

        /// <summary>
        /// Sounder voltage band 4.8 to 5.2, checked by EvalSounderVoltage.
        /// </summary>
        private const float _sounderVoltageHighPass = 5.2f;
        private const float _sounderVoltageLowPass = 4.8f;
        private const int _sounderCurrentHighPass = 5;
        private const int _sounderCurrentLowPass = 1;
        /// <summary>
        /// Highest allowed current for EvalSounderABCurrent; no lower limit applies to it.
        /// </summary>
        private const int _sounderAPhaseCurrentHighPass = 10;
        /// <summary>
        /// Minimum RMS output; EvalSounderRMS passes at or above this value.
        /// </summary>
        private const int _sounderRMSOutput = 100000;

        #endregion Sounder

        #region BLE

        /// <summary>
        /// Ceiling for EvalBLECurrent, with no matching floor.
        /// </summary>
        private const int _bleHighCurrentLimit = 10;

        #endregion BLE

        #region Charger

        /// <summary>
        /// Pre-charge and main-charge limits bound the difference of two readings, not a single
        /// reading.
        /// </summary>
        private const int _preChargeCurrentHighPass = 120;
        private const int _preChargeCurrentLowPass = 80;
        /// <summary>
        /// Main-charge difference band 860 to 1100, used by EvalMainChargeDifference.
        /// </summary>
        private const int _mainChargeCurrentHighPass = 1100;
        private const int _mainChargeCurrentLowPass = 860;
        /// <summary>
        /// Full charge passes when the absolute difference of two readings is at most 3.
        /// </summary>
        private const int _fullChargeCurrentDifference = 3;

        #endregion Charger

        #region Chargerx3

        /// <summary>
        /// Three current bands, 90 to 110, 450 to 550 and 900 to 1100, checked by EvalChargeX1,
        /// EvalChargeX5 and EvalChargeX10 in turn.
        /// </summary>
        private const int _chargerx1CurrentHighPass = 110;
        private const int _chargerx1CurrentLowPass = 90;
        private const int _chargerx5CurrentHighPass = 550;
        private const int _chargerx5CurrentLowPass = 450;
        private const int _chargerx10CurrentHighPass = 1100;
        private const int _chargerx10CurrentLowPass = 900;

        #endregion Chargerx3

        #region GasGauge

        /// <summary>
        /// Gas gauge voltage band 3.0 to 4.2 and current band 1 to 100, checked by EvalGGVoltage
        /// and EvalGGCurrent.
        /// </summary>
        private const float _gasgaugeVoltageHighPass = 4.2f;
        private const float _gasgaugeVoltageLowPass = 3.0f;
        private const int _gasgaugeCurrentLowPass = 1;
        private const int _gasgaugeCurrentHighPass = 100;

        #endregion GasGauge

        #region Evals
        /// <summary>
        /// Short-circuit order matters: the emptiness test runs first, so null never reaches
        /// TryParse. Text that does not parse, such as letters, returns false instead of throwing,
        /// and a parsed value is judged by the double overload. Parsing follows the current
        /// culture, so the decimal separator expected depends on the machine running the test.
        /// </summary>
        public static bool EvalOffCurrent(string _offCurrent)
        {
            if (!string.IsNullOrEmpty(_offCurrent) && double.TryParse(_offCurrent, out double current))
            {
                if (EvalOffCurrent(current))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Upper bound only: 0.2 and anything below it, including negative readings, pass, while
        /// 0.21 fails. NaN compares false with every limit, so it fails here and in every other
        /// check in this class.
        /// </summary>
        public static bool EvalOffCurrent(double _offCurrent)
        {
            if (_offCurrent <= _offCurrentPassVal)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the same null, empty and format guard as EvalOffCurrent before the range test.
        /// </summary>
        public static bool Eval3v3Const(string _3v3Const)
        {
            if (!string.IsNullOrEmpty(_3v3Const) && double.TryParse(_3v3Const, out double voltage))
            {
                if (Eval3v3Const(voltage))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Inclusive band 3.15 to 3.45: 3.3 passes and 3.5 fails. The float limits widen to double,
        /// so a reading exactly on a written bound is compared with the float's nearest value, not
        /// the decimal shown.
        /// </summary>
        public static bool Eval3v3Const(double _3v3Const)
        {
            if ((_3v3Const <= _boardVoltageHighPassVal) && (_3v3Const >= _boardVoltageLowPassVal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same guard and parse as EvalOffCurrent; text such as " 12 " with surrounding spaces
        /// still parses, because the default number style allows leading and trailing white space.
        /// </summary>
        public static bool EvalOnCurrent(string _onCurrent)
        {
            if (!string.IsNullOrEmpty(_onCurrent) && double.TryParse(_onCurrent, out double current))
            {
                if (EvalOnCurrent(current))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Inclusive 4 to 50 with int limits that widen to double exactly: 4 and 50 pass, while 3.9
        /// and 50.1 fail.
        /// </summary>
        public static bool EvalOnCurrent(double _onCurrent)
        {
            if ((_onCurrent >= _boardInputCurrentLowPassVal) && (_onCurrent <= _boardInputCurrentHighPassVal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same limits as Eval3v3Const, and the two checks stay identical only while
        /// both keep using the board voltage constants.
        /// </summary>
        public static bool Eval3v3Rail(string _3v3Rail)
        {
            if (!string.IsNullOrEmpty(_3v3Rail) && double.TryParse(_3v3Rail, out double voltage))
            {
                if (Eval3v3Rail(voltage))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Worked case: 3.2 passes and 3.1 fails on the low side.
        /// </summary>
        public static bool Eval3v3Rail(double _3v3Rail)
        {
            if ((_3v3Rail <= _boardVoltageHighPassVal) && (_3v3Rail >= _boardVoltageLowPassVal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A reading that cannot be parsed fails instead of throwing, so a missing measurement
        /// reports as a failed check.
        /// </summary>
        public static bool EvalUSB_VBUS_NC(string _usbVBUSNC)
        {
            if (!string.IsNullOrEmpty(_usbVBUSNC) && double.TryParse(_usbVBUSNC, out double reading))
            {
                if (EvalUSB_VBUS_NC(reading))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Passes only within 0.00 to 0.10 inclusive, the values of the pump-off constants: 0.05
        /// passes, while 0.2 and any negative reading fail.
        /// </summary>
        public static bool EvalUSB_VBUS_NC(double _usbVBUSNC)
        {
            if ((_usbVBUSNC >= _pumpOffVoltageLowPass) && (_usbVBUSNC <= _pumpOffVoltageHighPass))
            {
                return true;
            }
            return false;
        }

        public static bool EvalUSB_VBUS_ABPins(string _usbVBUSABPin)
        {
            if (!string.IsNullOrEmpty(_usbVBUSABPin) && double.TryParse(_usbVBUSABPin, out double reading))
            {
                if (EvalUSB_VBUS_ABPins(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 2.3 to 2.7: 2.5 passes and 3.0 fails.
        /// </summary>
        public static bool EvalUSB_VBUS_ABPins(double _usbVBUSABPin)
        {
            if ((_usbVBUSABPin >= _usb_VBUS_LOWVAL) && (_usbVBUSABPin <= _usb_VBUS_HIGHVAL))
            {
                return true;
            }
            return false;
        }

        public static bool EvalUSB_VBUSSwitchOn(string _usbSwitchOn)
        {
            if (!string.IsNullOrEmpty(_usbSwitchOn) && double.TryParse(_usbSwitchOn, out double reading))
            {
                if (EvalUSB_VBUSSwitchOn(reading))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the board voltage band, so it agrees with Eval3v3Rail: 3.4 passes and 3.0 fails.
        /// </summary>
        public static bool EvalUSB_VBUSSwitchOn(double _usbSwitchOn)
        {
            if ((_usbSwitchOn <= _boardVoltageHighPassVal) && (_usbSwitchOn >= _boardVoltageLowPassVal))
            {
                return true;
            }
            return false;
        }

        public static bool EvalSupplyHoldCurrent(string _current)
        {
            if (!string.IsNullOrEmpty(_current) && double.TryParse(_current, out double reading))
            {
                if (EvalSupplyHoldCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same 4 to 50 band as EvalOnCurrent: 25 passes and 60 fails.
        /// </summary>
        public static bool EvalSupplyHoldCurrent(double _current)
        {
            if ((_current <= _boardInputCurrentHighPassVal) && (_current >= _boardInputCurrentLowPassVal))
            {
                return true;
            }
            return false;
        }

        public static bool EvalBackLightVoltage(string _voltage)
        {
            if (!string.IsNullOrEmpty(_voltage) && double.TryParse(_voltage, out double reading))
            {
                if (EvalBackLightVoltage(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 4.5 to 5.5: 5.0 passes and 4.4 fails.
        /// </summary>
        public static bool EvalBackLightVoltage(double _voltage)
        {
            if ((_voltage >= _backlightVoltageLowPass) && (_voltage <= _backlightVoltageHighPass))
            {
                return true;
            }
            return false;
        }

        public static bool EvalBackLightCurrent(string _current)
        {
            if (!string.IsNullOrEmpty(_current) && double.TryParse(_current, out double reading))
            {
                if (EvalBackLightCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Band 1.5 to 10, built from a float low and an int high: 1.5 passes, while 1.4 and 10.5
        /// fail.
        /// </summary>
        public static bool EvalBackLightCurrent(double _current)
        {
            if ((_current >= _backlightCurrentLowPass) && (_current <= _backlightCurrentHighPass))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Text in exponent form such as "8e3" parses, because the default number style accepts
        /// exponents, and it then meets the clear LED threshold.
        /// </summary>
        public static bool EvalTorchLux(string _lux)
        {
            if (!string.IsNullOrEmpty(_lux) && double.TryParse(_lux, out double reading))
            {
                if (EvalTorchLux(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the clear LED threshold as a minimum: 8000 and 12000 pass, 7999 fails, and there is
        /// no upper bound.
        /// </summary>
        public static bool EvalTorchLux(double _lux)
        {
            // pass if torch greater than clear led threshold
            if (_lux >= _clearLedDetectThreshold)
            {
                return true;
            }
            return false;
        }

        public static bool EvalTorchCurrent(string _current)
        {
            if (!string.IsNullOrEmpty(_current) && double.TryParse(_current, out double reading))
            {
                if (EvalTorchCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 19 to 30: 25 passes and 18 fails.
        /// </summary>
        public static bool EvalTorchCurrent(double _current)
        {
            if ((_current >= _torchCurrentLowPass) && (_current <= _torchCurrentHighPass))
            {
                return true;
            }
            return false;
        }

        public static bool EvalAmbLightOff(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalAmbLightOff(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Minimum of 50: 50 and 200 pass, and 49 fails.
        /// </summary>
        public static bool EvalAmbLightOff(double _reading)
        {
            // pass if ambient is greater than threshold
            if (_reading >= _ambientLightThreshold)
            {
                return true;
            }

            return false;
        }

        public static bool EvalAmbLightOn(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalAmbLightOn(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maximum of 50, the mirror of EvalAmbLightOff: 10 passes and 51 fails. A reading of
        /// exactly 50 passes both checks.
        /// </summary>
        public static bool EvalAmbLightOn(double _reading)
        {
            // pass if ambient is lower than threshold
            if (_reading <= _ambientLightThreshold)
            {
                return true;
            }

            return false;
        }

        public static bool EvalRedLED(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalRedLED(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Minimum of 3500: 3500 passes and 3499 fails.
        /// </summary>
        public static bool EvalRedLED(double _reading)
        {
            // pass if red led threshold is exceeded
            if (_reading >= _redLedDetectThreshold)
            {
                return true;
            }

            return false;
        }

        public static bool EvalGreenLED(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalGreenLED(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Minimum of 1000, well below the red threshold: 1200 passes here but would fail
        /// EvalRedLED.
        /// </summary>
        public static bool EvalGreenLED(double _reading)
        {
            // pass if green led threshold is exceeded
            if (_reading >= _greenLedDetectThreshold)
            {
                return true;
            }

            return false;
        }

        public static bool EvalLEDCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalLEDCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 4.45 to 6.4: 5.0 passes and 4.4 fails.
        /// </summary>
        public static bool EvalLEDCurrent(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _ledCurrentLowPass) && (_reading <= _ledCurrentHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalVibratorVoltage(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalVibratorVoltage(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 3.10 to 3.50: 3.3 passes and 3.6 fails.
        /// </summary>
        public static bool EvalVibratorVoltage(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _vibratorVoltageLowPass) && (_reading <= _vibratorVoltageHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalVibratorCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalVibratorCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 60 to 100: 80 passes and 101 fails.
        /// </summary>
        public static bool EvalVibratorCurrent(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _vibratorCurrentLowPass) && (_reading <= _vibratorCurrentHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalSounderVoltage(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalSounderVoltage(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 4.8 to 5.2: 5.0 passes and 5.3 fails.
        /// </summary>
        public static bool EvalSounderVoltage(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _sounderVoltageLowPass) && (_reading <= _sounderVoltageHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalSounderCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalSounderCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the upper limit of 5 is applied, so 0, negative readings and 5 itself all pass,
        /// while 5.1 fails.
        /// </summary>
        public static bool EvalSounderCurrent(double _reading)
        {
            // pass if current is not above high limit
            if ((_reading <= _sounderCurrentHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalSounderABCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalSounderABCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Upper limit of 10 only: 10 passes and 10.5 fails.
        /// </summary>
        public static bool EvalSounderABCurrent(double _reading)
        {
            // pass if current is not above high limit
            if ((_reading <= _sounderAPhaseCurrentHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalSounderRMS(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalSounderRMS(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Minimum of 100000: 100000 passes and 99999 fails.
        /// </summary>
        public static bool EvalSounderRMS(double _reading)
        {
            // pass if RMS output reaches threshold
            if (_reading >= _sounderRMSOutput)
            {
                return true;
            }

            return false;
        }

        public static bool EvalBLECurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalBLECurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Upper limit of 10 only, with no lower bound: 0 and 10 pass, and 11 fails.
        /// </summary>
        public static bool EvalBLECurrent(double _reading)
        {
            // pass if current is not above high limit
            if (_reading <= _bleHighCurrentLimit)
            {
                return true;
            }

            return false;
        }

        public static bool EvalKathCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalKathCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 5 to 30: 5 passes and 4 fails.
        /// </summary>
        public static bool EvalKathCurrent(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _kathPSUCurrentLowPass) && (_reading <= _kathPSUCurrentHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalKath5V(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalKath5V(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 4.80 to 5.20: 5.1 passes and 4.7 fails.
        /// </summary>
        public static bool EvalKath5V(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _kath5VLowPass) && (_reading <= _kath5VHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalKath10V(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalKath10V(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 9.60 to 10.40: 10.0 passes and 10.5 fails.
        /// </summary>
        public static bool EvalKath10V(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _kath10VLowPass) && (_reading <= _kath10VHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalADCRef(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalADCRef(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 4.48 to 4.52: 4.50 passes and 4.53 fails.
        /// </summary>
        public static bool EvalADCRef(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _adcExtRefLowPass) && (_reading <= _adcExtRefHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalKathFlow(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalKathFlow(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 0.10 to 0.20: 0.15 passes and 0.25 fails.
        /// </summary>
        public static bool EvalKathFlow(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _kathFlowLowPass) && (_reading <= _kathFlowHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalKathCommon(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalKathCommon(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 3.20 to 4.0: 3.5 passes and 3.1 fails.
        /// </summary>
        public static bool EvalKathCommon(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _kathCommonLowPass) && (_reading <= _kathCommonHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalKathRef(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalKathRef(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 6.20 to 8.00: 7.0 passes and 8.1 fails.
        /// </summary>
        public static bool EvalKathRef(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _kathRefLowPass) && (_reading <= _kathRefHighPass))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Signed text such as "-150" parses, so negative ADC codes reach the symmetric band.
        /// </summary>
        public static bool EvalADCZero(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalADCZero(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Symmetric int band -200 to 200: -150 passes and 250 fails.
        /// </summary>
        public static bool EvalADCZero(double _reading)
        {
            // pass if ADC code is close to 0
            if ((_reading >= _adcZeroLowPass) && (_reading <= _adcZeroHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalPumpOffVoltage(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalPumpOffVoltage(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Upper bound of 0.10 only: 0.05 and negative readings pass, and 0.2 fails.
        /// EvalUSB_VBUS_NC, by contrast, also rejects negatives.
        /// </summary>
        public static bool EvalPumpOffVoltage(double _reading)
        {
            // pass if voltage is not above threshold
            if (_reading <= _pumpOffVoltageHighPass)
            {
                return true;
            }

            return false;
        }

        public static bool EvalPumpOnVoltage(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalPumpOnVoltage(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 3.14 to 3.48: 3.3 passes and 3.5 fails.
        /// </summary>
        public static bool EvalPumpOnVoltage(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading <= _pumpOnVoltageHighPass) && (_reading >= _pumpOnVoltageLowPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalPumpOnCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalPumpOnCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 6.00 to 7.60: 7.0 passes and 8.0 fails.
        /// </summary>
        public static bool EvalPumpOnCurrent(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading <= _pumpOnCurrentHighPass) && (_reading >= _pumpOnCurrentLowPass))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the first string is checked for null or empty. A null or empty second string still
        /// yields false, because double.TryParse fails on it. Both strings must parse before the
        /// difference is judged.
        /// </summary>
        public static bool EvalPreChargeDifference(string _reading, string _reading2)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading) && double .TryParse(_reading2, out double reading2))
            {
                if (EvalPreChargeDifference(reading,reading2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Judges first minus second, so argument order matters: 150 and 50 give 100, which passes
        /// the 80 to 120 band, while 50 and 150 give -100 and fail.
        /// </summary>
        public static bool EvalPreChargeDifference(double _reading, double _reading2)
        {
            // pass if difference is between low and high limits
            if (((_reading - _reading2) <= _preChargeCurrentHighPass) && ((_reading - _reading2) >= _preChargeCurrentLowPass))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same two-string parsing as EvalPreChargeDifference, with the emptiness test on the first
        /// string only.
        /// </summary>
        public static bool EvalMainChargeDifference(string _reading, string _reading2)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading) && double.TryParse(_reading2, out double reading2))
            {
                if (EvalMainChargeDifference(reading, reading2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First minus second must fall in 860 to 1100: 1000 and 20 give 980 and pass, while 500
        /// and 20 give 480 and fail.
        /// </summary>
        public static bool EvalMainChargeDifference(double _reading, double _reading2)
        {
            // pass if difference is between low and high limits
            if (((_reading - _reading2) <= _mainChargeCurrentHighPass) && ((_reading - _reading2) >= _mainChargeCurrentLowPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalFullChargeDifference(string _reading, string _reading2)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading) && double.TryParse(_reading2, out double reading2))
            {
                if (EvalFullChargeDifference(reading, reading2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the absolute difference, so argument order does not matter: 100 and 102 give 2 and
        /// pass, while 100 and 104 give 4 and fail.
        /// </summary>
        public static bool EvalFullChargeDifference(double _reading, double _reading2)
        {
            // pass if difference is not above limit
            if ((Math.Abs(_reading - _reading2)) <= _fullChargeCurrentDifference)
            {
                return true;
            }

            return false;
        }

        public static bool EvalChargeOff(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalChargeOff(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Literal bound of 3 in place of a named constant: 3 passes, 3.5 fails, and negatives
        /// pass.
        /// </summary>
        public static bool EvalChargeOff(double _reading)
        {
            // pass if current is not above threshold
            if (_reading <= 3)
            {
                return true;
            }

            return false;
        }

        public static bool EvalChargeX1(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalChargeX1(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 90 to 110: 100 passes and 115 fails.
        /// </summary>
        public static bool EvalChargeX1(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _chargerx1CurrentLowPass) && (_reading <= _chargerx1CurrentHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalChargeX5(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalChargeX5(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 450 to 550: 500 passes and 400 fails.
        /// </summary>
        public static bool EvalChargeX5(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _chargerx5CurrentLowPass) && (_reading <= _chargerx5CurrentHighPass))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Grouping separators are allowed by the default number style, so "1,000" parses to 1000
        /// under a culture that groups with commas, and it then passes the x10 band.
        /// </summary>
        public static bool EvalChargeX10(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalChargeX10(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 900 to 1100: 1000 passes and 1200 fails.
        /// </summary>
        public static bool EvalChargeX10(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _chargerx10CurrentLowPass) && (_reading <= _chargerx10CurrentHighPass))
            {
                return true;
            }

            return false;
        }
        public static bool EvalUSBCC(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalUSBCC(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 0.6 to 1.00: 0.8 passes and 0.5 fails.
        /// </summary>
        public static bool EvalUSBCC(double _reading)
        {
            // pass if reading is between low and high limits
            if ((_reading >= _usb_CC_LowVal) && (_reading <= _usb_CC_HighVal))
            {
                return true;
            }
            return false;
        }
        public static bool EvalUSBGNDPin(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalUSBGNDPin(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 0.8 to 1.00, narrower than the CC band: 0.7 passes EvalUSBCC but fails here.
        /// </summary>
        public static bool EvalUSBGNDPin(double _reading)
        {
            // pass if reading is between low and high limits
            if ((_reading >= _usb_GND_LowVal) && (_reading <= _usb_GND_HighVal))
            {
                return true;
            }
            return false;
        }
        
        public static bool EvalGGVoltage(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalGGVoltage(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 3.0 to 4.2: 3.7 passes and 4.3 fails.
        /// </summary>
        public static bool EvalGGVoltage(double _reading)
        {
            // pass if voltage is between low and high limits
            if ((_reading >= _gasgaugeVoltageLowPass) && (_reading <= _gasgaugeVoltageHighPass))
            {
                return true;
            }

            return false;
        }

        public static bool EvalGGCurrent(string _reading)
        {
            if (!string.IsNullOrEmpty(_reading) && double.TryParse(_reading, out double reading))
            {
                if (EvalGGCurrent(reading))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inclusive 1 to 100: 50 passes and 0 fails.
        /// </summary>
        public static bool EvalGGCurrent(double _reading)
        {
            // pass if current is between low and high limits
            if ((_reading >= _gasgaugeCurrentLowPass) && (_reading <= _gasgaugeCurrentHighPass))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// No string overload exists for this check, so callers pass a number. Inclusive -6 to 6: 5
        /// passes and -7 fails.
        /// </summary>
        public static bool EvalPressureDiff(double reading)
        {
            if ((reading >= _pressureReadingLowPass) && (reading <= _pressureReadingHighPass))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Inclusive -10 to 10, wider than the pressure reading band: 8 passes here but fails
        /// EvalPressureDiff.
        /// </summary>
        public static bool EvalPressureTempDiff(double reading)
        {
            if ((reading >= _pressureTempLowPass) && (reading <= _pressureTempHighPass))
            {
                return true;
            }
            return false;
        }
        #endregion Evals
    }
}
