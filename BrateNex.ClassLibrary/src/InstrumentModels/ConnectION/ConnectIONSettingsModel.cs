/*
 * Extends the saved settings with the Modbus and I2C slave address bytes.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONSettingsModel : ConnectIONSettingsSaveModel
    {     
        public byte ModbusSlaveAddress { get; set; }
        public byte I2CSlaveAddress { get; set; }
	}
}
