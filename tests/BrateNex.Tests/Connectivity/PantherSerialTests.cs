/*
 * Exercises the Panther USB link in two steps. First the JSON packet parser runs on fixed strings,
 * then discovery and handshake run against the simulated Panther on its serial port. Discovery and
 * connection report through events, so each handler is attached before the call that raises it.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Helpers;
using BrateNex.Connectivity.USB;
using static BrateNex.Connectivity.Helpers.PacketTypes;

namespace BrateNex.Tests.Connectivity;

[Collection("Instruments")]
public class PantherSerialTests
{
    [Fact]
    public async Task PacketShapesAreToldApart()
    {
        // The packet kind follows from which fields are present: Data with CRC16, ID with
        // InstrumentType, or ID with Response.
        Assert.IsType<DataPacket>(await PacketHelper.ExtractPacket("{\"Cmd\":\"Sync\",\"Data\":\"x\",\"CRC16\":\"AAAA\"}"));
        Assert.IsType<CommandPacket>(await PacketHelper.ExtractPacket("{\"Cmd\":\"Sync\",\"ID\":\"1\",\"InstrumentType\":\"Panther\"}"));
        var response = Assert.IsType<ResponsePacket>(await PacketHelper.ExtractPacket("{\"Cmd\":\"Sync\",\"ID\":\"1\",\"Response\":\"OK\"}"));
        Assert.Equal("OK", response.Response);
        // An empty Data field and text that isn't JSON both give null instead of an exception.
        Assert.Null(await PacketHelper.ExtractPacket("{\"Cmd\":\"Sync\",\"Data\":\"\",\"CRC16\":\"AAAA\"}"));
        Assert.Null(await PacketHelper.ExtractPacket("not json"));
        Assert.Null(PacketHelper.ExtractDataMessage(new DataPacket(), ""));
    }

    [Fact]
    public async Task ProbeFindsPantherAndHandshakeBringsItsIdentity()
    {
        using var sps = new PantherSPS();
        var found = new TaskCompletionSource<Tuple<string, string>>();
        sps.PantherDiscoveredEvent += (_, port) => found.TrySetResult(port);
        await sps.FindPantherCOMPort();
        // The discovery event carries the serial number first and the port second.
        var (serial, port) = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(InstrumentCollection.PantherPort, port);

        var connected = new TaskCompletionSource<PantherMetaData>();
        sps.PantherConnectedUSBEvent += (_, meta) => connected.TrySetResult(meta);
        Assert.True(await sps.ConnectToPanther(port, serial));
        var identity = await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(serial, identity.SerialNumber);
        // Bootloader mode is reported as the text "false", not as a bool.
        Assert.Equal("false", identity.InBootloaderMode);
        await sps.DisconnectFromPanther("{}");
    }
}
