using System.IO.Ports;
using System.Linq;

namespace BrateNex.Connectivity.USB
{
    /// <summary>
    /// Serial port service for the ZalbeVex hardware.
    /// </summary>
    public class IONConnectSPS : SerialPortService
    {
        /// <summary>
        /// Event that fires when a response is received from the ZalbeVex hardware.
        /// </summary>
        public event EventHandler<string> IONConnectBootloaderReceivedEvent;

        /// <summary>
        /// Connect to the ZalbeVex hardware.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectAsync(string portName)
        {
            try
            {
                SerialPort?.Dispose();
                // This device uses 115200 baud, even parity and RTS off, unlike the 9600 baud, no
                // parity, RTS on settings used for the Jalrevo ports.
                SerialPort = new SerialPort(portName)
                {
                    BaudRate = 115200,
                    Parity = Parity.Even,
                    StopBits = StopBits.One,
                    DataBits = 8,
                    Handshake = Handshake.None,
                    RtsEnable = false,
                    WriteTimeout = WriteTimeout,
                    ReadTimeout = ReadTimeout
                };

                if (SerialPort.IsOpen)
                {
                    SerialPort.Close();
                }

                SerialPort.Open();
                // Stale bytes are dropped before the handler is attached, so the first event
                // carries only new output.
                SerialPort.DiscardInBuffer();
                SerialPort.DataReceived += OnDataReceived;

                return true;
            }
            catch (Exception)
            {
                // Ignore errors
            }
            return false;
        }

        /// <summary>
        /// Write to the serial port
        /// </summary>
        /// <param name="byteArr"></param>
        /// <returns></returns>
        public async Task<bool> WriteBytes(byte[] byteArr)
        {
            var isSerialOpen = CheckPortIsOpen();

            if (isSerialOpen == SerialPortCallback.SERIAL_PORT_CONNECTED)
            {
                try
                {
                    // There is no retry here. The caller decides what to do on false.
                    await SerialPort.BaseStream.WriteAsync(byteArr, 0, byteArr.Length);
                    await SerialPort.BaseStream.FlushAsync();
                    return true;
                }
                catch (Exception)
                {
                    // Do nothing, simply return false
                }
            }
            return false;
        }

        /// <summary>
        /// The event that fires when data is received from the serial port.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Each DataReceived call becomes one string. A reply split across calls arrives as
                // several events.
                int bytesToRead = SerialPort.BytesToRead;
                if (bytesToRead == 0) return;

                byte[] buffer = new byte[bytesToRead];
                await SerialPort.BaseStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);

                // A multi-byte UTF-8 character split between two reads decodes as replacement
                // characters.
                var response = System.Text.Encoding.UTF8.GetString(buffer);
                IONConnectBootloaderReceivedEvent?.Invoke(this, response);
            }
            catch
            {
                // Do nothing, just catch the exception
            }
        }

        /// <summary>
        /// A method to disconnect from the serial port.
        /// </summary>
        public void Disconnect()
        {
            // Does nothing if no port was ever created.
            if (SerialPort != null)
            {
                if (SerialPort.IsOpen)
                {
                    SerialPort.Close();
                }

                // The handler is removed after Close. Dispose then releases the port.
                SerialPort.DataReceived -= OnDataReceived;
                SerialPort.Dispose();
            }
        }
    }
}
