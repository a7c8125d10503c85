/*
 * Holds the enums for the test jigs: run status, link status, jig product types, VBUS states, ADC
 * measurement modes, charger states and the stages of the Panther board test. Every member is
 * numbered by position from 0. Inserting a member therefore renumbers all the members after it.
 */
namespace BrateNex.ClassLibrary.TestjigModels;

/// <summary>
/// A static holder only, so each enum is reached as TestjigEnums.TestjigStatus and so on.
/// </summary>
public static class TestjigEnums
{

	/// <summary>
	/// Ready is 0, so default(TestjigStatus) is Ready.
	/// </summary>
	public enum TestjigStatus
	{
		Ready,
		Populating,
		InProgress,
		Finished
	}

	public enum TestjigConnectionStatus
	{
		Connected,
		Disconnected
	}

	public enum TestjigTypes
	{
		PANTHER,
		ZALBEVEX,
		GARDEVIA,
		LAMPS,
		GASTABLE
	}
	public enum VBUS_Status
	{
		VBUS_1,
		VBUS_23,
		VBUS_28
	}

	public enum ADCMeasureTypes
	{
		SINGLE,
		DIFFERENTIAL
	}
	
	public enum ChargeState
	{
		/// <summary>
		/// NULL is the last member, 3, so PreCharge, not NULL, is the default value.
		/// </summary>
		PreCharge,
		MainCharge,
		FullCharge,
		NULL
	}
	public enum SetCharge
	{
		/// <summary>
		/// As with ChargeState, NULL is 4 and Off (0) is the default.
		/// </summary>
		Off,
		x1,
		x5,
		x10,
		NULL
	}

	public enum ChargeStateMeasureType
	{
		Voltage1,
		Voltage2
	}

	public enum PantherBoardTestStages
	{
		/// <summary>
		/// JIG_CLOSED is 0 and the count runs on by position through the list.
		/// </summary>
		JIG_CLOSED,
		BOARD_PRESENT,
		BOARD_MEAS_CURRENT,
		BOARD_3V3_CONST,

		BOARD_3V3_KEYPAD_16a,
		BOARD_3V3_KEYPAD_16b,
		BOARD_3V3_RAIL,
		BOARD_INPUT_CURRENT,

		USB_VBUS_CONT,
		USB_VBUS_SWITCH,
		PROGRAMBOOTLOADER,
		PROGRAMTESTFIRMWARE,

		BOARD_SUPPLY_HOLD,
		READ_UNIQUE_SN,
		READ_BOOT_FW_VERS,
		READ_TEST_FW_VERS,

		MEAS_WHITE_LED,
		MEAS_LEFT_TORCH,
		MEAS_RIGHT_TORCH,
		RTC_CAL,

		RTC_CHECK,
		EXT_MEM_TEST,
		AMB_LIGHT_TEST,
		MEAS_LEFT_RED_LED,

		MEAS_RIGHT_RED_LED,
		MEAS_LEFT_GREEN_LED,
		MEAS_RIGHT_GREEN_LED,
		ACCEL_TEST_310a,

		ACCEL_TEST_310b,
		ACCEL_TEST_310c,
		ACCEL_TEST_310e,
		VIBRATOR_TEST,

		SOUNDER_TEST_312a,
		SOUNDER_TEST_312b,
		SOUNDER_TEST_312c,
		SOUNDER_TEST_312d,

		SOUNDER_TEST_312e,
		SOUNDER_TEST_312f,
		SOUNDER_TEST_312g,
		SOUNDER_TEST_312h,
		BLE_TEST,
		BLE_TEST_313a,
		KATH_TEST,
		ADC_TEST,

		PUMP_TEST_318a,
		PUMP_TEST_318b,
		PUMP_TEST_318c,
		PUMP_TEST_318e,
		PUMP_TEST_318f,
		PUMP_TEST_318g,
		PRESSURE_TEST,

		CHARGER_TEST_320a,
		CHARGER_TEST_320b,
		CHARGER_TEST_320c,
		CHARGER_TEST_320d,
		CHARGER_TEST_320e,
		CHARGER_TEST_320f,
		CHARGER_TEST_320g,
		CHARGER_TEST_320h,
		CHARGER_TEST_320i,
		THERMISTOR_TEST,
		USB_VBUS_DETECT,

		USB_VBUS_DETECT_322a,
		USB_VBUS_DETECT_322b,
		USB_VBUS_DETECT_322c,
		USB_CONN_TEST,
		USB_ID_TEST,
		USB_GND_CONN_TEST,
		USB_CABLE_TEST,
		GASGAUGE_TEST,
		/// <summary>
		/// NULL is 70 here and is not last, since GET_BASE_BOARD_CURRENT follows it as 71.
		/// </summary>
		NULL,
		GET_BASE_BOARD_CURRENT

	}
}
