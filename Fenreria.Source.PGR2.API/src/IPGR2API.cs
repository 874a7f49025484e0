using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EvsaLix.Extensions;

using FlyCapture2Managed;
using Polly;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Shared;

using Format7PacketInfo = FlyCapture2Managed.Format7PacketInfo;
using PixelFormat = FlyCapture2Managed.PixelFormat;
using static Fenreria.Source.PGR2.API.PGRDef;

namespace Fenreria.Source.PGR2.API
{
    /// <summary>
    /// Hardware operations for a single camera. A connection should be open before capture,
    /// settings or register-backed members are used.
    /// </summary>
    public interface IPGR2API : Fenreria.TreePattern.Interfaces.ISupportServerChange
    {
        /// <summary>
        /// Connect to the camera identified by serial number. Pass an
        /// empty string to connect to the first available camera.
        /// </summary>
        void Connect(string serialNumber);

        /// <summary>
        /// Returns true if connected to a camera.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// The counterpart to Connect, so IsConnected should be false after it returns.
        /// </summary>
        void Disconnect();

        ///<summary>
        /// Returns true if the device is online.
        ///</summary>
        bool OnLine { get; }

        /// <summary>
        /// Start capturing images.
        /// </summary>
        void StartCapture();

        /// <summary>
        /// Fills the given frame from the running capture. It returns false when no image could be
        /// retrieved, so capture must be started first.
        /// </summary>
        bool RetrieveImage(IRawFrame frame);

        /// <summary>
        /// Stop capturing images.
        /// </summary>
        void StopCapture();

        /// <summary>
        /// Identity details of the camera currently connected.
        /// </summary>
        PGRCameraInfo GetCameraInfo();

        /// <summary>
        /// Returns current raw frame format.
        /// </summary>
        IRawFrameFormat CurrentFrameFormat { get; }

        ///<summary>
        /// Returns manufactor-specified specifications
        ///</summary>
        IList<PGRFormat7ImageSettings> GetSupportedFormats();

        /// <summary>
        /// The binning choices the connected camera offers, given as display strings.
        /// </summary>
        IList<string> GetSupportedBinning();

        /// <summary>
        /// Changing the bit depth changes the pixel encoding reported by CurrentFrameFormat.
        /// </summary>
        int BitsPerPixel { get; set; }

        double FrameRate { get; }

        /// <summary>
        /// Camera video mode index. The meaning of each index comes from the V_MODE_INQ rows.
        /// </summary>
        int Mode { get; set; }

        ///<summary>
        /// Applies the requested region of interest format.
        ///</summary>
        bool SetROIFormat(IROIFormat format);

        ///<summary>
        /// Returns the number of micrometers per pixel for the X axis.
        ///</summary>
        double PixelScaleXum { get; }

        ///<summary>
        /// Returns the number of micrometers per pixel for the Y axis.
        ///</summary>
        double PixelScaleYum { get; }

        #region Processing

        #region Exposure

        ///<summary>
        /// Returns the current exposure time.
        ///</summary>
        double Exposure { get; set; }

        /// <summary>
        /// Gives the bounds that Exposure accepts together with their step and units. Values set
        /// outside them are left to the camera to handle.
        /// </summary>
        void GetExposureRange(out double min, out double max, out double incr, out string units);

        #endregion Exposure

        #region Gain & Contrast Controls

        ///<summary>
        /// Returns the current camera gain as a unit less ratio.
        ///</summary>
        double Gain { get; set; }

        // min, max, incr, units
        void GetGainRange(out double min, out double max, out double incr, out string units);

        ///<summary>
        /// Returns the current camera blacklevel.
        ///</summary>
        int Blacklevel { get; set; }

        /// <summary>
        /// Inclusive bounds for Blacklevel.
        /// </summary>
        void GetBlacklevelRange(out int min, out int max);

        #region Acquisition Mode Controls

        /// <summary>
        /// Turns waiting for an external trigger on or off. While it is on, frames come only on
        /// trigger pulses.
        /// </summary>
        bool TriggerIn { get; set; }

        Fenreria.Interfaces.RawDataSource.Config.TriggerPolarity TriggerInPolarity { get; set; }

        ///<summary>
        ///Delay time for external trigger pulses in mS
        ///</summary>
        double TriggerInDelay { get; set; }

        /// <summary>
        /// Bounds and units for TriggerInDelay.
        /// </summary>
        void GetTriggerInDelayRange(out double min, out double max, out string units);

        #endregion Acquisition Mode Controls

        /// <summary>
        /// Built from the FIRMWARE_VERSION register fields.
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// Fills the caller's array, so its length sets how many words are read.
        /// </summary>
        void ReadLicense(uint[] data);

        /// <summary>
        /// Writes the whole array to licence storage on the camera.
        /// </summary>
        void WriteLicense(uint[] data);

        /// <summary>
        /// Upper limit on how many entries BadPixelList can hold.
        /// </summary>
        int MaxBadPixel { get; }

        IList<IPixel> BadPixelList { get; set; }

        #region Unique Camera operations

        ///<summary>
        /// Flir Grasshopper3-03
        ///</summary>
        bool IsSP300 { get; }

        ///<summary>
        ///Flir Grasshopper3-03
        ///</summary>
        bool IsSP907 { get; set; }

        ///<summary>
        ///Flir Grasshopper3-20
        ///</summary>
        bool IsSP928 { get; set; }

        ///<summary>
        ///Flir Grasshopper3-20
        ///</summary>
        bool IsSP920 { get; set; }

        ///<summary>
        ///Flir Grasshopper3-20
        ///</summary>
        bool IsSP920s { get; set; }

        ///<summary>
        ///FLIR Chameleon3-28S
        ///</summary>
        bool IsSP932 { get; }

        /// <summary>
        /// The older families that the PGR camera plug-in (105) names: FX (BC10x) and Firefly.
        /// </summary>
        bool IsFX { get; }

        bool IsFirefly { get; }

        ///<summary>
        /// Generic GS3 support
        ///</summary>
        bool Mode7 { get; set; }

        #endregion Unique Camera operations

        #endregion Gain & Contrast Controls

        #endregion Processing

        /// <summary>
        /// Lists the cameras attached now. The result can be empty when none are found.
        /// </summary>
        IList<IDSInfo> EnumerateCameras();
    }
}
