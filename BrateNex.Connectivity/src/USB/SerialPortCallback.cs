/*
 * Lists the outcomes a serial port operation can report, including CRC failure.
 */
namespace BrateNex.Connectivity.USB
{
    public enum SerialPortCallback
    {
        SERIAL_PORT_CONNECTED,
        MESSAGE_SENT,
        MESSAGE_NULL,
        SERIAL_PORT_DISCONNECTED,
        SERIAL_PORT_NULL,
        CRC_FAIL
    }
}
