using System;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// This interface supplies basic serial port functionality for the serial port proxy.
    /// </summary>
    public interface IPleoraSerialPort : IDisposable
    {
        /// <summary>
        /// Open at the known serial port number.
        /// </summary>
        /// <param name="pvDeviceSerial">Number of port to open</param>
        /// <returns>true if open was successful, else false</returns>
        bool Open(PleoraDeviceSerial pvDeviceSerial);

        /// <summary>
        /// Close the connection
        /// </summary>
        void Close();

        /// <summary>
        /// Write the given byte array to the serial port.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>true if port is open and bytes were written, else false.</returns>
        bool Write(byte[] bytes);

        /// <summary>
        /// Read a byte array from the serial port.
        /// </summary>
        /// <param name="timeout">Interval to wait</param>
        /// <returns>array of what was read, null if port is not open.</returns>
        byte[] Read(uint timeout = 5000);

        /// <summary>
        /// Set how big the read buffer inside the FEN serial port should be
        /// </summary>
        uint SetRxBufferSize { get; set; }
    }
}
