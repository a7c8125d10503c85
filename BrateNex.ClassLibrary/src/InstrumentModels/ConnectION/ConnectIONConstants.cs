/*
 * Defines the test-jig protocol vocabulary: the firmware programming states, the command codes,
 * the response codes and the two frame marker values. Command and frame values are fixed
 * explicitly, while the states and responses take their declaration order, so inserting a member
 * shifts every later value.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
	public enum FirmwareProgrammingState
	{
		INITAL_ACK, ERASING, WRITE_MEM_CMD, WRITE_SEND_ADDR, WRITE_SEND_DATA
	}

    /// <summary>
    /// M1 commands occupy 0x00 to 0x15 and M2 commands 0x60 to 0x66, and the remaining four sit at
    /// 0xF0, 0xF1, 0xFE and 0xFF.
    /// </summary>
    public enum IONCONNECTTJ_COMMANDS
    {
        M1_INIT = 0x00,

        M1_DETECT = 0x01,

        M1_DC_TEST = 0x02,

        M1_BOARD_DETECT = 0x03,

        M1_PROGRAM_START = 0x04,

        M1_PROGRAM_STOP = 0x05,

        M1_UART_TEST = 0x06,

        M1_VCC_TEST = 0x07,

        M1_VDD_TEST = 0x08,

        M1_LED_TEST = 0x09,

        M1_GPIOS_TEST = 0x0A,

        M1_EEPROM_TEST = 0x0B,

        M1_ADC_TEST = 0x0C,

        M1_OPAMP_TEST = 0x0D,

        M1_DAC_TEST = 0x0E,

        M1_I2C_TEST = 0x0F,

        M1_PROD_PROG = 0x10,

        M1_PROG_SERIAL = 0x11,

        M1_PROG_BATCH = 0x12,

        M1_PROG_PRODUCTIONDATE = 0x13,

        M1_PROG_HARDWAREVERSION = 0x14,

        M1_PROG_FWVERSION = 0x15,


        M2_INIT = 0x60,

        M2_USR_PINS_TEST = 0x61,

        M2_420_TEST = 0x62,

        M2_MODBUS_TEST = 0x63,

        M2_VDD_TEST = 0x64,

        SET_PASS = 0x65,

        SET_FAIL = 0x66,

        CRCERR = 0xF0,

        STOP_TESTS = 0xF1,

        IDENTIFY_M1 = 0xFE,

        IDENTIFY_M2 = 0xFF,
    }

    /// <summary>
    /// The values are implicit: PASS is 0, FAIL is 1 and so on up to LORRIZO_TESTJIG_2 at 18.
    /// </summary>
    public enum IONCONNECTTJ_RESPONSES
    {
        PASS,
        FAIL,

        START_PROG,
        END_PROG,

        ANALOG_3V2_FAIL,

        GPIO_USR1_FAIL,
        GPIO_USR2_FAIL,
        GPIO_USR3_FAIL,
        GPIO_USR4_FAIL,
        GPIO_A0_FAIL,
        GPIO_A15_FAIL,
        GPIO_B3_FAIL,
        GPIO_B5_FAIL,
        GPIO_HEATER_CTRL_FAIL,
        CONT_POLL_FAIL,

        TESTJIG_ADC_ERR,

        TESTJIG_DAC_ERR,

        LORRIZO_TESTJIG_1,
        LORRIZO_TESTJIG_2
    }

    /// <summary>
    /// Start and end marker values for a frame; EOF here is this enum member and has nothing to do
    /// with a file end condition.
    /// </summary>
    public enum IONCONNECT_FRAME
    {
        SOH = 0x1F,
        EOF = 0x7F
    }
}
