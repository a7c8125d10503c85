/*
 * Holds one functional test result for a grid: identity fields, a pass flag for each subsystem and
 * the raw measurements behind them. The Display attributes supply column captions, so "PCB Order
 * No" labels PCBBatchNo and "Kath" labels KathPass. The measurements are floats except
 * BatteryCycles, and none of them has a Display attribute or units here.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherFuncDataGridModel
    {
        [Display(Name = "Serial No")]
        public string? SerialNo { get; set; }

        [Display(Name = "Production No")]
        public string? ProductionNo { get; set; }

        [Display(Name = "PCB Order No")]
        public string? PCBBatchNo { get; set; }

        [Display(Name = "PCB Serial")]
        public string? PCBSerialNo { get; set; }

        /// <summary>
        /// TestDate is a DateTime, so a row whose date was never set holds DateTime.MinValue.
        /// </summary>
        [Display(Name = "Test Date")]
        public DateTime TestDate { get; set; }
        public string? Operator { get; set; }


        [Display(Name = "Battery")]
        public bool BatteryPass { get; set; }

        [Display(Name = "Keypad")]
        public bool KeypadPass { get; set; }

        [Display(Name = "Display")]
        public bool DisplayPass { get; set; }

        [Display(Name = "Accelerometer")]
        public bool AccelerometerPass { get; set; }


        [Display(Name = "Vibrator")]
        public bool VibratorPass { get; set; }

        [Display(Name = "Sounder")]
        public bool SounderPass { get; set; }

        [Display(Name = "ALD")]
        public bool ALDPass { get; set; }

        [Display(Name = "LEDs")]
        public bool LEDsPass { get; set; }

        [Display(Name = "Pump")]
        public bool PumpPass { get; set; }

        [Display(Name = "Kath")]
        public bool KathPass { get; set; }


        [Display(Name = "Bluetooth LE")]
        public bool BLEPass { get; set; }

        /// <summary>
        /// Pass flags and measurements are set independently. No property here derives a flag from
        /// its reading, so changing a current does not change the matching Pass value.
        /// </summary>
        public float PumpDutyCycle { get; set; }
        public float PumpFlowRate { get; set; }
        public float KathCurrent { get; set; }
        public float KathZeroNoFlow { get; set; }
        public float KathZero20Duty { get; set; }
        public float BatteryVoltage { get; set; }
        public float BatteryCurrent { get; set; }
        public float BatterySOC { get; set; }
        public int BatteryCycles { get; set; }
        public float BatteryChargeVoltage { get; set; }
        public float Backlight1Current { get; set; }
        public float Backlight2Current { get; set; }
        public float Backlight3Current { get; set; }
        public float Backlight4Current { get; set; }
        public float BacklightVariation { get; set; }
        /// <summary>
        /// PixelTestPass is the only pass flag among the measurements, and it has no Display
        /// caption.
        /// </summary>
        public bool PixelTestPass { get; set; }
        public float VibratorCurrent { get; set; }
        public float ALDCovered { get; set; }
        public float ALDUncovered { get; set; }
        public float LTorchCurrent { get; set; }
        public float RTorchCurrent { get; set; }
        public float LGreenCurrent { get; set; }
        public float RGreenCurrent { get; set; }
        public float LRedCurrent { get; set; }
        public float RRedCurrent { get; set; }
        /// <summary>
        /// BLERSSI is a float like the other readings, and BLEPass above is the matching flag.
        /// </summary>
        public float BLERSSI { get; set; }
    }
}
