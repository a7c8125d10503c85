using System.IO.Ports;
using BrateNex.Connectivity.Modbus;
using static BrateNex.Connectivity.Modbus.ConnectIONModbusService;

namespace BrateNex.Tests.Connectivity;

[Collection("Instruments")]
public class ModbusTests
{
    readonly ConnectIONModbusService modbus = new()
    {
        PortCOMName = InstrumentCollection.IonConnectPort,
        PortBaudRate = 9600,
        PortParity = Parity.Even,
        PortStopBits = StopBits.One,
    };

    [Fact]
    public async Task ReadsSerialAndWritesSettingsBack()
    {
        Assert.Equal("12345678", await modbus.ReadSerialNo(1));
        var settings = await modbus.ReadSettings(1);
        Assert.Equal(1, settings.ModbusSlaveAddress);
        settings.AlarmThreshold = 75.5f;
        settings.LEDConfig = 2;
        Assert.True(await modbus.SetOperationMode(1, WorkingModes.CONFIG));
        Assert.True(await modbus.WriteRtuSettingsToBoard(1, settings));
        Assert.True(await modbus.SetOperationMode(1, WorkingModes.NORMAL));
        var read = await modbus.ReadSettings(1);
        Assert.Equal(75.5f, read.AlarmThreshold);
        Assert.Equal(2, read.LEDConfig);
    }

    [Fact]
    public async Task AddressWithNoBoardReadsNothing()
    {
        Assert.Null(await modbus.ReadSerialNo(9));
        Assert.Null(await modbus.ReadSettings(9));
        Assert.Equal(0u, await modbus.ReadRtuLongHoldingRegister(9, ConnectIONModbusAddress.SerialNumberRegister));
    }
}
