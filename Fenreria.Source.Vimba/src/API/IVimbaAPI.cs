using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Vimba;

namespace Fenreria.Source.Vimba
{
    /// <summary>
    /// The program's access to the Vimba SDK: the cameras found, the one opened, and its features by name.
    /// A feature call that the SDK refuses throws a VMBException naming the feature and the SDK's error.
    /// </summary>
    public interface IVimbaAPI
    {
        /// <summary>
        /// The cameras found: model name, serial number and camera ID of each.
        /// </summary>
        IEnumerable<Tuple<string, string, string>> CameraList { get; }

        /// <summary>
        /// Opens the camera of that ID, closing one opened before.
        /// </summary>
        void VimbaConnect(string cameraId);

        bool VimbaCameraIsOnline { get; }

        /// <summary>
        /// Raised when the camera goes online or offline.
        /// </summary>
        event EventHandler CameraConnectionChanged;

        VimbaCamera Camera { get; }

        /// <summary>
        /// Turns the camera's own image corrections on.
        /// </summary>
        void EnableCorrectionMode();

        int GetVimbaInt(VimbaFeature feature);
        void SetVimbaInt(VimbaFeature feature, int value);
        void GetVimbaIntMinMaxIncrement(VimbaFeature feature, out int min, out int max, out int increment);

        double GetVimbaFloat(VimbaFeature feature);
        void SetVimbaFloat(VimbaFeature feature, double value);
        /// <summary>
        /// The increment is 0 for a feature that takes any value in its range.
        /// </summary>
        void GetVimbaFloatMinMaxIncrement(VimbaFeature feature, out double min, out double max, out double increment);

        string GetVimbaEnum(VimbaFeature feature);
        void SetVimbaEnum(VimbaFeature feature, string value);
        /// <summary>
        /// Every value the feature names, available now or not.
        /// </summary>
        IEnumerable<string> GetVimbaEnumValues(VimbaFeature feature);
        bool IsEnumValueSupported(VimbaFeature feature, string value);

        string GetVimbaString(VimbaFeature feature);
        void SetVimbaString(VimbaFeature feature, string value);
    }

    /// <summary>
    /// The camera's frame acquisition: buffers of PayloadSize bytes that it fills while running; a frame
    /// taken with FirstDequedFrame goes back to it with QueueFrame.
    /// </summary>
    public interface IVimbaFrameAcquisition
    {
        int MinimumBuffers { get; }
        int PayloadSize { get; }
        bool IsRunning { get; }

        /// <summary>
        /// The oldest frame filled, or null when none came within a second.
        /// </summary>
        byte[] FirstDequedFrame { get; }

        void QueueFrame(byte[] frame);
        void Start(IList<byte[]> frames);
        void Stop();
    }

    /// <summary>
    /// The transport of a Vimba camera, as the SDK reports it.
    /// </summary>
    public enum VimbaInterfaceType
    {
        Unknown,
        Firewire,
        Ethernet,
        Usb,
    }

    /// <summary>
    /// The opened camera, as the SDK lists it.
    /// </summary>
    public class VimbaCamera
    {
        public VimbaCamera(string id, string model, string serialNumber, VimbaInterfaceType interfaceType)
        {
            Id = id;
            Model = model;
            SerialNumber = serialNumber;
            InterfaceType = interfaceType;
        }

        public string Id { get; }
        public string Model { get; }
        public string SerialNumber { get; }
        public VimbaInterfaceType InterfaceType { get; }
    }

    /// <summary>
    /// The camera's trigger sources and activations, by the names its features take.
    /// </summary>
    public enum VimbaTriggerSource
    {
        Freerun,
        Line1,
        Line2,
        Software,
    }

    public enum VimbaTriggerActivation
    {
        RisingEdge,
        FallingEdge,
    }
}
