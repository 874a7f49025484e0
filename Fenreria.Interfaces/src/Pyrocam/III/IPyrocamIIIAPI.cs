using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Privilege;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Pyrocam.III
{
    /// <summary>
    /// Property view of PyrocamConsoleStruct, where uint fields are shown as bool, enum and int.
    /// </summary>
    public interface IPyrocamConsole
    {
        bool Acquire { get; set; }
        bool Calibrate { get; set; }
        uint Debug { get; set; }
        PyrocamConsoleStructStatusFlags Status { get; set; }
        PyrocamConsoleStructCaptureMode Mode { get; set; }
        PyrocamConsoleStructTriggerMethod TriggerMethod { get; set; }
        PyrocamConsoleStructChopRate ChopRate { get; set; }
        int PulsePeriod { get; set; }
        int SkippedTriggers { get; set; }
        int ExposureTime { get; set; }
        bool PulseLockin { get; set; }
        int PulseLockinPeriod { get; set; }
        bool VideoTrigger { get; set; }
        int VideoTriggerThreshold { get; set; }
        int DAC_A { get; set; }
        int DAC_B { get; set; }
        int Gain { get; set; }
        int OffsetBias { get; set; }
        bool BadPixCorrection { get; set; }
        bool GainCorrection { get; set; }
        int SkippedFrames { get; set; }
        int CalibrateAverage { get; set; }
        string FirmwareRevision { get; set; }
        int VisibleWaveLength { get; set; }
        PyrocamConsoleStruct ConsoleStruct { get; set; }
    }

    public interface IPyrocamFactory
    {
        int Index { get; set; }
        string SerialNumber { get; set; }
        string HWVersion { get; set; }
        bool Chopper { get; set; }
        bool Demo { get; set; }
        IList<GainTable> PulseGainTable { get; set; }
        IList<GainTable> ChopGainTable { get; set; }
        PyrocamIIILicenses Licenses { get; set; }
        PyrocamFactoryStruct FactoryStruct { get; set; }
    }

    public interface IPyrocamIIIAPI : ISupportServerChange
    {
        int CameraCount();  // count cameras attached via USB or GBit Ethernet.
        IList<IPyrocamFactory> EnumerateCameras();
        /// <summary>
        /// Open each camera in turn with an index from 0 up to CameraCount minus 1.
        /// </summary>
        bool OpenCamera(int index);  //multiple cameras by calling 0..x
        /// <summary>
        /// Closes every open camera, not only the last one opened.
        /// </summary>
        bool CloseCamera();    //close the cameras (all of them).

        void Start();  // start acquisition of frames from attached cameras.
        void Stop();   // stop acquisition of frames from attached cameras.

        //SeeAPIMethods.pdf
        IPyrocamConsole ConsoleStruct { get;  }
        IPyrocamFactory FactoryStruct { get; }
        bool WriteFactoryStruct(PyrocamFactoryStruct factoryStruct);  //may be fixed id.

        bool Acquire { get; set; }             //same read and write
        /// <summary>
        /// Write-only, matching the console struct, where writing starts calibration and reading
        /// returns the last flash result.
        /// </summary>
        bool Calibrate { set; }         //write only
        bool IsoEn { get; set; }                    //ISO-Lite WinMulti controls this via console struct console.Acquire
        PyrocamConsoleStructStatusFlags Status { get; }                         //read-only 
        PyrocamConsoleStructCaptureMode Mode { get; }            // read-only
        /// <summary>
        /// Applies only to IIIC and IIIB cameras.
        /// </summary>
        PyrocamConsoleStructTriggerMethod TriggerMethod { get; set; }    //same read and write - only applies for IIIC/IIIB
        PyrocamConsoleStructChopRate ChopRate { get; set; }                      //same read and write - only applies for IIIC/IIIB
        int PulsePeriod { get; }    //read only
        int Exposure { get; set; }               //same read and write
        bool PulseLockin { get; set; }              //same read and write
        int PulseLockinPeriod { get; }    //read only
        bool VideoTrigger { get; set; }             //same read and write 
        int VideoTriggerThreshold { get; set; }  //same read and write
        //
        // Image Reduction
        //
        double Gain { get; set; }
        bool BadPixCorrection { get; set; }         //same read and write
        bool GainCorrection { get; set; }           //same read and write

        /// <summary>
        /// buffer must point to unmanaged memory large enough for one frame.
        /// </summary>
        bool ReadFromCamera(IntPtr buffer);
    }
}
