/*
 * Defines the fixed numeric codes the Jalrevo instrument code shares: command IDs, reply codes,
 * sample modes, error codes, alarm kinds, cycle states and link types. The enums carry no logic.
 * Each member with an explicit hex value keeps that number, so editing a value changes what that
 * number means wherever it is compared or cast.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo;

/// <summary>
/// Commands are grouped by subsystem in blocks that start at multiples of 0x20: 0x1000 column
/// temperature, 0x1020 heater, 0x1040 pump, 0x1060 pressure, flow and valves, up to 0x1120
/// firmware. Within a block, a GET is mostly followed by its SET at the next value.
/// </summary>
public enum JALREVO_CMD
{
	GET_COL_TEMP					= 0x1000,
	GET_COL_CAL_VALUES				= 0x1001,
	SET_COL_CAL_VALUES				= 0x1002,
	GET_COL_TEMP_TARGET_LIMITS		= 0x1003,
	SET_COL_TEMP_TARGET_LIMITS		= 0x1004,

	GET_HEATER_PWM					= 0x1020,
	GET_HEATER_PID_VALUES			= 0x1021,
	SET_HEATER_PID_VALUES			= 0x1022,

	GET_PUMP_VALUES					= 0x1040,
	GET_PUMP_PID_VALUES		 		= 0x1041,
	SET_PUMP_PID_VALUES				= 0x1042,
	GET_PUMP_TARGET_LIMITS			= 0x1043,
	SET_PUMP_TARGET_LIMITS			= 0x1044,

	GET_PRESSURE_VALUES				= 0x1060,
	GET_FLOW_VALUES					= 0x1061,
	GET_VALVE_STATUS				= 0x1062,
	SET_VALVE_STATUS				= 0x1063,
	GET_VALVE_ACTUATIONS			= 0x1064,

	GET_PRESSURE_TARGET_LIMITS		= 0x1065,
	SET_PRESSURE_TARGET_LIMITS		= 0x1066,
	GET_FLOW_TARGET_LIMITS			= 0x1067,
	SET_FLOW_TARGET_LIMITS			= 0x1068,
	
	GET_MOTOR_HE_VALUES				= 0x1080,
	GET_ENCODER_VALUE				= 0x1081,	

	GET_PID_VALUES					= 0x10A0,
	GET_PID_1_STATUS				= 0x10A1,
	SET_PID_1_STATUS				= 0x10A2,
	GET_PID_2_STATUS				= 0x10A3,
	SET_PID_2_STATUS				= 0x10A4,

	GET_PID_1_ZERO					= 0x10C0,
	SET_PID_1_ZERO					= 0x10C1,
	GET_PID_2_ZERO					= 0x10C2,
	SET_PID_2_ZERO					= 0x10C3,

	GET_PID_1_CAL_FACTOR			= 0x10C4,
	SET_PID_1_CAL_FACTOR			= 0x10C5,
	GET_PID_2_CAL_FACTOR			= 0x10C6,	
	SET_PID_2_CAL_FACTOR			= 0x10C7,
	GET_CAL_DATE					= 0x10C8,
	SET_CAL_DATE					= 0x10C9,
	GET_CAL_OPERATOR				= 0x10CA,
	SET_CAL_OPERATOR				= 0x10CB,

	GET_SERIAL_NO					= 0x10E0,
	SET_SERIAL_NO					= 0x10E1,
	GET_FW_VERSION					= 0x10E2,
	SET_FW_VERSION					= 0x10E3,
	GET_CYCLE_STATE					= 0x10E4,
	GET_HW_VERSION					= 0x10E5,
	SET_HW_VERSION					= 0x10E6,
	GET_PROD_DATE					= 0x10E7,
	SET_PROD_DATE					= 0x10E8,

	SET_STREAM_MODE					= 0x1100,
	PROCESS_STREAM_DATA				= 0x1101,

	GET_OPERATION_MODE				= 0x1102,
	SET_OPERATION_MODE				= 0x1103,

	CMD_GET_DEVICE_IDENTIFIER		= 0x1120,
	GET_FIRMWARE_PACKET				= 0x1121,
	ACK_DATA_PACKET					= 0x1122,
	FIRMWARE_DATA					= 0x1123,
	ACK_FW_STATUS_MSG				= 0x1124,


	/// <summary>
	/// Lies outside every 0x20-wide subsystem block above.
	/// </summary>
	GET_ALL_SENSOR_VALUES			= 0xAAAA,
}

public enum JALREVO_RESPONSE
{
	/// <summary>
	/// ACK is 0, so default(JALREVO_RESPONSE) is ACK.
	/// </summary>
	ACK				= 0x00,
	NACK			= 0x01,
	CRCERR			= 0x02,
	ABORT			= 0x03
}

public enum JALREVO_SAMPLE_MODE
{
	/// <summary>
	/// BOTH is its own value 2, not TAC | BENZENE, since that would give 1, which is BENZENE.
	/// </summary>
	TAC 		= 0x00,
	BENZENE 	= 0x01,
	BOTH 		= 0x02
}

public enum JALREVO_ERROR
{
	NO_ERROR 					= 0x00,
	COL_TEMP_OUT_OF_RANGE		= 0x02,
	TEMP_1_FAIL 				= 0x03,
	TEMP_2_FAIL 				= 0x04,
	TEMP_3_FAIL 				= 0x05,
	PUMP_FAIL 					= 0x03,
	PRESSURE_SENSOR_FAIL		= 0x04,
	PRESSURE_OUT_OF_RANGE		= 0x05,
	MOTOR_FAIL 					= 0x06,
	FLOW_SENSOR_FAIL			= 0x07,
	FLOW_OUT_OF_RANGE			= 0x08,
	VALVE_FAIL 					= 0x09,
	PID_1_FAIL 					= 0x0A,
	PID_2_FAIL 					= 0x0B,
}

/// <summary>
/// Values run 0 to 4 by position, so default(JalrevoAlarmTypes) is LOW, not NONE.
/// </summary>
public enum JalrevoAlarmTypes
{
	LOW,
	HIGH,
	TWA,
	STEL,
	NONE
}

public enum JALREVO_CYCLE_STATUS
{
    /// <summary>
    /// Each of these seven values sets one different bit, from 0x01 through 0x40.
    /// </summary>
    INITIALISING		= 0x01,
	WARMING_COLUMN		= 0x02,
	DRAWING_SAMPLE		= 0x04,
	INJECTING_SAMPLE	= 0x08,
	SAMPLING			= 0x10,
	FLUSHING			= 0x20,
    PREPARING_NEXT_SAMPLE = 0x40,

	// The sensor module's cycle states, sent as one status byte.
	IDLE				= 0x00,
	/// <summary>
	/// From START on, every value has the top bit 0x80 set, which keeps these states above all the
	/// single-bit values.
	/// </summary>
	START				= 0x80,
	RUNNING				= 0x81,
	GRAPH_ACQUIRED		= 0x82,
	DONE				= 0x83,
	ERROR				= 0x84,
	STANDBY				= 0x85
}

public enum JALREVO_CONNECTION_TYPE
{
	/// <summary>
	/// Numbered by position: USB 0, BLE 1, WIFI 2.
	/// </summary>
	USB,
	BLE,
	WIFI
}
