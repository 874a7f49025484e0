/*
 * Extends the raw data source with server-change support; its parameter array is reached only
 * through a callback, alongside read-only connection details, a write-only static address and IP
 * configuration.
 */
using System;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Pleora
{
    public interface IPleoraRawDataSource : IRawDataSource, ISupportServerChange
    {
        void UseParameters(Action<IPleoraParameterArray> parameterAction);

        string FirmwareVersion { get; }

        string InterfaceIPAddress { get; }

        int CalibrateAverage { get; }

        bool IsConnected { get; }

        string StaticIPAddress { set; }

        void SetIPConfiguration(string ipAddress, string subnetMask, string defaultGateway);
    }
}
