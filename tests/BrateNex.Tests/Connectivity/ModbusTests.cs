/*
 * Talks Modbus to simulated ConnectION boards over a shared serial port. The tests read identity,
 * read settings and calibration back after writing them, and store telemetry from two boards in
 * the encrypted database. Addresses 1 and 2 answer, while 9 has no board. The Instruments
 * collection keeps these tests from using the port alongside the other serial tests.
 */
using System.IO.Ports;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Modbus;
using BrateNex.Database.Models.ZalbeVex;
using BrateNex.Database;
using BrateNex.Database.Utilities;
using static BrateNex.Connectivity.Modbus.ConnectIONModbusService;

namespace BrateNex.Tests.Connectivity;

[Collection("Instruments")]
public class ModbusTests
{
    /// <summary>
    /// One service per test instance, set to 9600 baud, even parity and one stop bit.
    /// </summary>
    readonly ConnectIONModbusService modbus = new()
    {
        PortCOMName = InstrumentCollection.IonConnectPort,
        PortBaudRate = 9600,
        PortParity = Parity.Even,
        PortStopBits = StopBits.One,
    };

    [Fact]
    public async Task ConnectReadsSerialAndBoardInfo()
    {
        // The serial comes back as text from ReadSerialNo and as a number inside the board info.
        Assert.Equal("12345678", await modbus.ReadSerialNo(1));
        var info = await modbus.ReadBoardInfo(1);
        Assert.Equal(12345678, info.SerialNo);
        Assert.Equal(new DateTime(2024, 6, 15), info.ProdDate);
        Assert.Equal(105, info.FirmwareVersion);
        // Board 2 reports its own production date, so reads really go to the addressed board.
        Assert.Equal(new DateTime(2024, 6, 5), (await modbus.ReadBoardInfo(2)).ProdDate);
    }

    [Fact]
    public async Task SettingsAreWrittenAndReadBack()
    {
        var settings = await modbus.ReadSettings(1);
        Assert.Equal(1, settings.ModbusSlaveAddress);
        settings.AlarmThreshold = 75.5f;
        settings.LEDConfig = 2;
        // The write is wrapped in CONFIG mode, and NORMAL mode is restored before reading back.
        Assert.True(await modbus.SetOperationMode(1, WorkingModes.CONFIG));
        Assert.True(await modbus.WriteRtuSettingsToBoard(1, settings));
        Assert.True(await modbus.SetOperationMode(1, WorkingModes.NORMAL));
        var read = await modbus.ReadSettings(1);
        // 75.5 is exact in binary floating point, so exact equality is fair after the round trip.
        Assert.Equal(75.5f, read.AlarmThreshold);
        Assert.Equal(2, read.LEDConfig);
    }

    [Fact]
    public async Task CalibrationIsWrittenAndReadBack()
    {
        var calibration = new ConnectIONCalibrationModel { CalibrationDate = new DateTime(2026, 3, 4), CalibrationResponseFactor = 1.25f, ZeroResponse = 41.5f, Span1 = 100, Span1Response = 260.75f };
        Assert.True(await modbus.WriteRtuCalibrationToBoard(1, calibration));
        var read = await modbus.ReadCalibration(1);
        Assert.Equal(calibration.CalibrationDate, read.CalibrationDate);
        // 41.5 and 260.75 are also exact in float, so they compare equal after passing through the
        // registers.
        Assert.Equal(41.5f, read.ZeroResponse);
        Assert.Equal(260.75f, read.Span1Response);
    }

    [Fact]
    public async Task TelemetryFromTwoBoardsIsCapturedIntoTheDatabase()
    {
        // The port is opened explicitly around the two sensor reads and closed afterwards.
        modbus.OpenPort();
        var first = await modbus.ReadSensors(1);
        var second = await modbus.ReadSensors(2);
        modbus.ClosePort();
        Assert.InRange(first.SensorPPB, 1, 10000);
        // Different readings from the two boards show that each address is read separately.
        Assert.NotEqual(first.SensorPPB, second.SensorPPB);

        var repo = new SQLCytaRenRepo(PathDB.GetPath("IonDatabaseEn.db"));
        var now = DateTime.Now;
        var records = new[] { (first, "12345678"), (second, "12345679") }
            .Select(r => new IONConnectTelemetry { SerialNo = r.Item2, TimeStamp = now, PPB = r.Item1.SensorPPB, Response = r.Item1.SensormV }).ToList();
        Assert.True(await repo.IONConnectTelemetry.UpsertRecords(records));
        // A range from now to now still returns both records, so both ends are inclusive. The
        // prefix matches both test serials and ignores other rows.
        Assert.Equal(2, (await repo.IONConnectTelemetry.GetByDateTime(now, now)).Count(r => r.SerialNo.StartsWith("1234567")));
    }

    [Fact]
    public async Task AddressWithNoBoardReadsNothing()
    {
        // With no board at the address, the serial and settings reads give null and the long
        // register read gives zero, all without throwing.
        Assert.Null(await modbus.ReadSerialNo(9));
        Assert.Null(await modbus.ReadSettings(9));
        Assert.Equal(0u, await modbus.ReadRtuLongHoldingRegister(9, ConnectIONModbusAddress.SerialNumberRegister));
    }
}
