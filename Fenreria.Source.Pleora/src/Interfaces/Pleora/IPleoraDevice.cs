namespace Fenreria.Interfaces.Pleora
{
    using Fenreria.TreePattern;
    using System;

    /// <summary>
    /// IPleoraDevice is a more advanced interface to device info.  It supplies all the connection management for the
    /// device, its parameters and its stream destination.
    ///</summary>
    public interface IPleoraDevice
    {
        /// <summary>
        /// Connect the registry, streams, parameters, buffers and miscellaneous things needed for refresh/capture to a running device
        /// </summary>
        /// <param name="connectionID">IP address</param>
        /// <returns>PvIpengineDevice::Connect result</returns>
        bool Connect(String connectionID);

        /// <summary>
        /// Connect to the device described by the given device info
        /// </summary>
        bool Connect(IPleoraDeviceInfo deviceInfo);

        /// <summary>
        /// Are we connected?
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Break the registry, streams, parameters, buffers and miscellaneous things needed for refresh/capture.
        /// </summary>
        bool Disconnect();

        /// <summary>
        /// Using the device, call the given function once
        /// </summary>
        void UseParameters(Action<IPleoraParameterArray> parameterAction);

        /// <summary>
        /// Is the device OnLine or not?
        /// </summary>
        bool OnLine { get; }

        /// <summary>
        /// Ask the device to start streaming
        /// </summary>
        bool StreamEnable();

        /// <summary>
        /// Ask the device to stop streaming
        /// </summary>
        bool StreamDisable();

        /// <summary>
        /// Is the device a U3V device?
        /// </summary>
        bool isPvDeviceU3V { get; }

        /// <summary>
        /// Is the device a GEV device?
        /// </summary>
        bool isPvDeviceGEV { get; }

        /// <summary>
        /// Negotiate the packet size
        /// </summary>
        IPleoraResult NegotiatePacketSize();

        /// <summary>
        /// PvU3V function for SetStreamDestination
        /// </summary>
        IPleoraResult SetStreamDestination(IPleoraStream stream);

        /// <summary>
        /// Reset the stream destination
        /// </summary>
        IPleoraResult ResetStreamDestination();
    }
}
