/*
 * Owns one PantherSPS for the manager's lifetime and lists the serial port names that the system
 * reports.
 */
using System.IO.Ports;

namespace BrateNex.Connectivity.USB
{
    public class SerialPortManager
    {
        public PantherSPS PantherSPS { get; private set; } = new PantherSPS();

        public SerialPortManager()
        {
        }

        /// <summary>
        /// Check for All COM Port.
        /// </summary>
        public List<string> GetAllCOMPortNames()
        {
            try
            {
                // Duplicate names are removed; on any exception the empty list below is returned.
                return SerialPort.GetPortNames().Distinct().ToList();
            }
            catch (Exception ex)
            {

            }

            return new List<string>();
        }
    }
}
