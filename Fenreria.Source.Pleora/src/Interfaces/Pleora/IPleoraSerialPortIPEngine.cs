using System;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Interface required for GigE camera initial serial port communication.
    /// An extension to the GigE Serial Port.
    /// </summary>
    public interface IPleoraSerialPortIPEngine : IDisposable
    {
        /// <summary>
        /// Read from the camera
        /// </summary>
        /// <param name="addr">address to read</param>
        /// <param name="data">buffer to read into</param>
        /// <param name="count">size of buffer</param>
        /// <returns>true if read without incident</returns>
        bool Read(uint addr, IntPtr data, int count);

        /// <summary>
        /// Read from the camera
        /// </summary>
        /// <param name="addr">address to read</param>
        /// <param name="data">buffer to read into</param>
        /// <param name="count">size of buffer</param>
        /// <returns>true if read without incident</returns>
        bool Read(uint addr, ref byte[] data, int count);

        /// <summary>
        /// Read a char from serial port.
        /// </summary>
        /// <param name="addr">address to read to</param>
        /// <returns>character read</returns>
        char ReadChar(uint addr);

        /// <summary>
        /// Write data to the camera
        /// </summary>
        /// <param name="addr">address of source data</param>
        /// <param name="data">buffer to write from</param>
        /// <param name="count">size of buffer</param>
        /// <returns>true if written without incident</returns>
        bool Write(uint addr, IntPtr data, int count);

        /// <summary>
        /// Write data to the camera
        /// </summary>
        /// <param name="addr">address of source data</param>
        /// <param name="data">buffer to write from</param>
        /// <param name="count">size of buffer</param>
        /// <returns>true if written without incident</returns>
        bool Write(uint addr, byte[] data, int count);

        /// <summary>
        /// Write a character to serial port.
        /// </summary>
        /// <param name="addr">address of data</param>
        /// <param name="ch">data</param>
        bool WriteChar(uint addr, char ch);
    }
}
