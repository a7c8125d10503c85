/*
 * Base for serial services: it holds the shared SerialPort, the 200 ms read and write timeouts
 * that derived classes copy into the ports they build, a three-state open check, and a Dispose
 * that closes an open port.
 */
using System.IO.Ports;

namespace BrateNex.Connectivity.USB
{
    /// <summary>
    /// Base service holding a serial port and its timeouts.
    /// </summary>
    public class SerialPortService : IDisposable
    {
        #region Private fields.

        private string _portName;

        #endregion Private fields.

        #region Properties.

        // Instantiate serial port.
        public SerialPort SerialPort { get; set; }
        public int WriteTimeout { get; private set; }
        public int ReadTimeout { get; private set; }

        #endregion Properties.

        #region Constructors.

        public SerialPortService()
        {
            WriteTimeout = 200;
            ReadTimeout = 200;
        }

        #endregion Constructors.

        /// <summary>
        /// Tells a port that was never assigned (NULL) apart from one that is assigned but not open
        /// (DISCONNECTED); WriteToPanther writes only on CONNECTED.
        /// </summary>
        public SerialPortCallback CheckPortIsOpen()
        {
            if (SerialPort == null)
            {
                return SerialPortCallback.SERIAL_PORT_NULL;
            }

            return SerialPort.IsOpen ? SerialPortCallback.SERIAL_PORT_CONNECTED : SerialPortCallback.SERIAL_PORT_DISCONNECTED;
        }

        #region IDisposable.

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes later calls do nothing, and the port is closed only when it is
            // open.
            if (!disposedValue)
            {
                if (SerialPort != null)
                {
                    if (SerialPort.IsOpen)
                    {
                        SerialPort.Close();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable.
    }
}
