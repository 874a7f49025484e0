using System;
using System.Runtime.Remoting.Messaging;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Talnezo talnezo camera
    /// </summary>
    public interface ITalnezoRawDataSource: IRawDataSource, ISupportServerChange
    {
        /// <summary>
        /// Product ID
        /// </summary>
        UInt16 ProductID { get; }

        /// <summary>
        /// Returns a Talnezo specific frame settings
        /// </summary>
        /// <returns>Frame setter of Talnezo</returns>
        IFrameSetter GetCustomFormat();

        /// <summary>
        /// MCU version string
        /// </summary>
        string MCUVersion { get; }

        /// <summary>
        /// FPGA version string
        /// </summary>
        string FPGAVersion { get; }
        
    }
}
