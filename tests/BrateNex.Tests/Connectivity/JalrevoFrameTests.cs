/*
 * Checks the Jalrevo packet helper in three parts: both checksum routines against the standard
 * "123456789" check input, the layout of a command frame that carries data, and the size and
 * trailing CRC-8 of a response.
 */
using System.Text;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity.Helpers.Jalrevo;

namespace BrateNex.Tests.Connectivity;

public class JalrevoFrameTests
{
    [Fact]
    public void FramesCarryCommandLengthAndChecksums()
    {
        // Fixed results for this conventional check input pin down each routine's polynomial and
        // start value.
        Assert.Equal(0x29B1, PacketHelper.CalcCRC16(Encoding.ASCII.GetBytes("123456789")));
        Assert.Equal(0xF4, PacketHelper.CalcCRC8(Encoding.ASCII.GetBytes("123456789")));

        var frame = PacketHelper.BuildPacketWithData(JALREVO_CMD.SET_SERIAL_NO, new byte[] { 1, 2, 3 });
        // The two bytes before the payload hold its length, 3, high byte first.
        Assert.Equal(new byte[] { 0x1F, 0x10, 0xE1, 0x00, 0x03, 1, 2, 3 }, frame[..8]);
        // The frame ends with a CRC-16 over everything before it, high byte first.
        Assert.Equal(PacketHelper.CalcCRC16(frame[..^2]), (frame[^2] << 8) | frame[^1]);
        // Flipping one payload byte must change the checksum.
        frame[6] ^= 0xFF;
        Assert.NotEqual(PacketHelper.CalcCRC16(frame[..^2]), (frame[^2] << 8) | frame[^1]);

        Assert.True(PacketHelper.BuildPacket(JALREVO_CMD.CMD_GET_DEVICE_IDENTIFIER).Length >= 8);
        var response = PacketHelper.BuildResponse(JALREVO_CMD.GET_SERIAL_NO, JALREVO_RESPONSE.NACK);
        // Responses are a fixed 43 bytes: the response code sits at index 3 and the last byte is a
        // CRC-8 over the first 42.
        Assert.Equal(43, response.Length);
        Assert.Equal(JALREVO_RESPONSE.NACK, (JALREVO_RESPONSE)response[3]);
        Assert.Equal(PacketHelper.CalcCRC8(response[..42]), response[42]);
    }
}
