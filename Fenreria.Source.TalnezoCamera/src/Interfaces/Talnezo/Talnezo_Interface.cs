/*
 * Declares the contracts and plain data types used to drive the cameras through the Xeneth
 * library. ITalnezoAPI carries device listing, open and close, capture start and stop, frame reads
 * and one getter and setter pair per hardware setting. ITalnezoFilter queues image filters, and
 * each Queue call hands back an IFilterID holding a uint ID. ITalnezoCam gives fixed gain ranges
 * per camera type. The enums and serializable structs below are the value types these calls take
 * and return, and TalnezoCameraMetrics gathers one camera's fixed properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talnezo.Xeneth;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Several names share one value here, so Enum.ToString on such a value may give either name;
    /// compare by value, not by the text.
    /// </summary>
    public enum TalnezoCameraType
    {
        /// <summary>
        /// XEVA is 0, so a TalnezoCameraType field that was never set reads as XEVA and Default.
        /// </summary>
        XEVA,
        XS,
        CL,

        // The names that the Talnezo user interface (120) gives them: the cooled camera with trigger
        // (the default), the camera link one, and the plain USB one.
        Default = XEVA,
        Ninox640 = CL,
        USB = XS,
    }    

    /// <summary>
    /// Apart from ConvertDataToFPGA, each method here returns an IFilterID for the filter it
    /// queued.
    /// </summary>
    public interface ITalnezoFilter
    {
        IFilterID QueueSoftwareCorrection();
        IFilterID QueueXTIRCalibration(int iNumAvg);
        IFilterID QueueFPNRemoval();
        IFilterID QueueAveraging(int frames);
        void ConvertDataToFPGA(string binfile);
        IFilterID QueueDeviation();
        IFilterID QueueTemperatureCorrection(TempConvT c);
        IFilterID QueueHistoStretch();
        IFilterID QueueFreeze(IntPtr buffer, int rop);
        IFilterID QueueGamma();
        IFilterID QueueSmoothing();
    }

    /// <summary>
    /// Gain limits are doubles; the implementations in this document return constants, so they do
    /// not depend on an open camera.
    /// </summary>
    public interface ITalnezoCam
    {
        TalnezoCameraType CameraType { get; }      
        double LowGainMin { get; }
        double LowGainMax { get; }
        double HighGainMin { get; }
        double HighGainMax { get; }
    }

    /// <summary>
    /// Calls that report failure return XErrorCodes, while most setters return nothing; the units
    /// are in the parameter names: mV, kelvin, hz, microsecond, millisecond.
    /// </summary>
    public interface ITalnezoAPI
    {
        /// <summary>
        /// pid and serNum are passed by ref and filled for device number num; check the returned
        /// code before using them.
        /// </summary>
        XErrorCodes SystemInfo(uint num, ref ushort pid, ref uint serNum);        
        void LoadCalibrationPack(string filename);
        void DisableCalibration();        

        XErrorCodes SaveUserDataToCamera(string filename);
        XErrorCodes LoadUserDataFromCamera(string filename);
        XErrorCodes EraseCamera(DataTypes what, int slot);

        /// <summary>
        /// The key is a ushort, the same type as TalnezoCameraMetrics.PID.
        /// </summary>
        IDictionary<ushort, TalnezoCameraMetrics> CameraMetricsList { get; }        
        string API_Version { get; }
        bool OpenCamera(uint camnum);        
        void CloseCamera();        
        void StartCapture();        
        void StopCapture();        
        bool IsInitialized { get; }        
        bool IsCapturing { get; }

        ushort GetADCVIN();
        void SetADCVIN(ushort mV);
        ushort GetADCVREF();
        void SetADCVREF(ushort mV);
        void SetCaptureTimeout(int millisecond);
        uint GetCameraRate();
        void SetCameraRate(uint hz);
        CaptureMode GetCaptureMode();
        void SetCaptureMode(CaptureMode mode);
        ushort GetCoolingTemperature();
        void SetCoolingTemperature(ushort kelvin);
        /// <summary>
        /// The list is written into a caller-supplied StringBuilder; TalnezoRawDataSourceEnumerator
        /// passes one with capacity 1024 and splits the result on '|'.
        /// </summary>
        void GetDeviceList(StringBuilder list);
        bool GetFan();
        void SetFan(bool spin);
        /// <summary>
        /// The caller owns the unmanaged buffer and passes its size in bytes; GetFrameSizeInBytes
        /// reports how large a frame is.
        /// </summary>
        bool GetFrame(IntPtr buffer, uint size);
        double GetFrameRate();
        uint GetFrameSizeInBytes();
        uint GetHeight();
        uint GetIntegrationTime();
        void SetIntegrationTime(uint microsecond);
        bool GetLowGain();
        void SetLowGain(bool b);

        uint GetMaxHeight();
        uint GetMaxWidth();

        bool GetMultipleReadouts();
        void SetMultipleReadouts(bool b);

        byte GetBitsPerPixel();

        uint GetTemperature();

        uint GetTriggerDelay();

        /// <summary>
        /// TalnezoTrigger clamps the delay to 0..20000000 µs before calling this, then reads the
        /// value back with GetTriggerDelay.
        /// </summary>
        void SetTriggerDelay(uint microsecond);

        ushort GetVDETCOM();
        void SetVDETCOM(ushort mV);
        
        uint GetWidth();       
        
        void SetTriggerOut(bool bActive);
    }

    /// <summary>
    /// The native handle is an IntPtr that can be set, so whoever sets it decides its lifetime.
    /// </summary>
    public interface ITalnezoAPIContext
    {
        IntPtr Pointer { get; set; }
    }

    public interface IFilterID
    {
        uint ID { get; set; }        
    }

    /// <summary>
    /// Serializable with public fields only, so its default value has every flag false and every
    /// number zero.
    /// </summary>
    [Serializable]
    public struct ParamsImageAnalysis
    {
        public bool Interactive;
        public double MinPixelWhite;
        public double MaxPixelWhite;
        public double GrayLoDrift;
        public double GrayHiDrift;
        public bool Capture;
        public bool ShowBadPixels;
        public bool PolynomialDark;
        public uint PolynomialDarkRange;
    }

    /// <summary>
    /// Each value equals its bit width, so (int)ADCSelection.ADC16BitSize is 16.
    /// </summary>
    public enum ADCSelection
    {
        ADC12BitSize = 12,
        ADC16BitSize = 16,
    }

    /// <summary>
    /// All is the zero value, so a default DataTypes passed to EraseCamera means All.
    /// </summary>
    public enum DataTypes
    {
        All,
        Uncorrected,
        CameraLogic,
    }

    public enum XStatusMessage
    {
        XSLoadFirmware = 0,
        XSLoadLogic = 1,
        XSLoadVideoLogic = 2,
        XSSDF = 3,
        XSCorrection = 4,
        XSSelfStart = 5,
        XSMessage = 6,
    }

    /// <summary>
    /// TalnezoCameraMetrics.CameraType holds one of these values.
    /// </summary>
    public enum XDeviceType
    {
        XTypeFPA = 0x00000000,
        XTypeXTIR = 0x00000001,
        XTypeBCI4 = 0x00000002,
        XTypeLin = 0x00000003 //Xeneth 2.5
    }

    /// <summary>
    /// Since this is a struct, assigning or passing it copies every field, and
    /// default(TalnezoCameraMetrics) has null strings and zero numbers.
    /// </summary>
    [Serializable]
    public struct TalnezoCameraMetrics
    {
        public UInt16 PID;
        public string TTBFileName;
        public string PrettyName;
        public string USBDeviceName;
        public int OutputFactor;
        public ADType TempChipType;
        public ROType ReadoutChip;
        public int Continuous;
        public int USB;
        public int VGA;
        public int BitSize;
        public int CCIR;
        public int CaptureAfterROI;
        public int Width;
        public int Height;
        public int FrameGrabber;
        public XDeviceType CameraType;
        public Boolean SDF;
        public Boolean Invert;
        public string PCI_TTB;
        public string INT_TTB;
        public string PCI_DEV;
        public Boolean ReadoutInvert;
        public Boolean SoftInvert;
        public double MaxFrameRate;
        public double Cliprate;
        public int NumberOfBuffers;

        public TalnezoCameraMetrics(UInt16 pid,
                              string ttbname,
                              string prettyname,
                              string usbdevicename,
                              int outputfactor,
                              ADType tempchiptype,
                              ROType readoutchip,
                              int continuous,
                              int usb,
                              int vga,
                              int bitsize,
                              int ccir,
                              int captureafterroi,
                              int width,
                              int height,
                              int framegrabber,
                              XDeviceType cameratype,
                              Boolean sdf,
                              Boolean invert,
                              string pcittb,
                              string intttb,
                              string pcidev,
                              Boolean readoutinvert,
                              Boolean softinvert,
                              double maxframerate,
                              double cliprate,
                              int numberofbuffers)
        {
            // Every field is assigned in declaration order; a struct constructor must assign all
            // fields before it returns, so a new field needs a line here too.
            this.PID = pid;
            this.TTBFileName = ttbname;
            this.PrettyName = prettyname;
            this.USBDeviceName = usbdevicename;
            this.OutputFactor = outputfactor;
            this.TempChipType = tempchiptype;
            this.ReadoutChip = readoutchip;
            this.Continuous = continuous;
            this.USB = usb;
            this.VGA = vga;
            this.BitSize = bitsize;
            this.CCIR = ccir;
            this.CaptureAfterROI = captureafterroi;
            this.Width = width;
            this.Height = height;
            this.FrameGrabber = framegrabber;
            this.CameraType = cameratype;
            this.SDF = sdf;
            this.Invert = invert;
            this.PCI_TTB = pcittb;
            this.INT_TTB = intttb;
            this.PCI_DEV = pcidev;
            this.ReadoutInvert = readoutinvert;
            this.SoftInvert = softinvert;
            this.MaxFrameRate = maxframerate;
            this.Cliprate = cliprate;
            this.NumberOfBuffers = numberofbuffers;
        }
    }

    public enum ImageSource
    {
        Sensor,
        XDiagnostic,
        YDiagnostic,
        XORDiagnostic,
    }

    /// <summary>
    /// The values are fixed from 0 to 4, so reordering the names does not change their numbers.
    /// </summary>
    public enum RasterOps
    {
        ROP_COPY = 0,
        ROP_SUB = 1,
        ROP_ADD = 2,
        ROP_XOR = 3,
        ROP_DEV = 4
    }

    /// <summary>
    /// ReadOutNone sits at 1000, apart from the values 0 to 5, so members added after ReadOutOEM
    /// keep counting from 6 without meeting it.
    /// </summary>
    public enum ROType
    {
        ReadOutISC9809,    // ISC9809 Architecture
        ReadOutISC9803,    // ISC9803 Architecture
        ReadOutISC9808,    // ISC9808 Architecture
        ReadOutISC9705,    // ISC9705 Architecture
        ReadOutISC9901,    // ISI9901 Architecture (Fenreria and Talnezo 1024x1024 Camera)
        ReadOutOEM,        // OEM (Literal CMOS Bzt-In) Architecture (OEM Blackfly Camera)
        ReadOutNone = 1000 // Xeva-1.7TC w/ No ROIC
    }  

    /// <summary>
    /// TalnezoTrigger treats ExternalTrigger as trigger-in on and switches to Continuous when
    /// trigger-in is turned off.
    /// </summary>
    public enum CaptureMode
    {
        SingleShot,
        Continuous,
        SingleShotImage,
        ExternalTrigger,
    }
    
    /// <summary>
    /// This is the argument to ITalnezoFilter.QueueTemperatureCorrection.
    /// </summary>
    public enum TempConvT { TC_Kelvin, TC_Celsius, TC_Fahrenheit };
    /// <summary>
    /// TalnezoCameraMetrics.TempChipType holds one of these values.
    /// </summary>
    public enum ADType
    {
        AD7894,
        LTC1865,
        LTC1865vXMID,
        LTC1865vBLACKY,
        XevaXS,
        Logic
    };

    [Serializable]
    public struct XMsgADUToTempData
    {
        public uint adu;        // number to convert
        public double temp;     // converted value
    }

    [Serializable]
    public struct XMsgGetValueData
    {
        public uint x;          // X
        public uint y;          // Y
        public double value;    // Value
    }

    [Serializable]
    public struct XMsgSaveData
    {
        /// <summary>
        /// The length is kept apart from the byte array, so whoever fills this struct must keep the
        /// two in step.
        /// </summary>
        public int length;      // length of the path string
        public byte[] filename; // full path to save
    }

    [Serializable]
    public struct XMsgSetTRIOParms
    {
        public double pctlo;
        public double pcthi;
    }

    [Serializable]
    public struct XMsgTempParms
    {
        public double e;      // emissivity
        public double n;      // ambient
    }
}
