
/*
 * Declares the Pyrocam III interface name, its settings states and device arrival and removal
 * codes, and a raw data source view in which pulse lock-in, bad pixel correction and gain
 * correction are read through get-only properties and changed only through their Set methods.
 */
namespace Fenreria.Interfaces.Pyrocam.III
{
    public enum PyrocamIIIInterfaces
    {
        PYROCAM_III_API
    }

    //Used when configuring the PyrocamIII, column in settings.pmc for each state
    public enum PyrocamIIIIRawDataSourceState
    {
        /// <summary>
        /// Values follow member order from 0, so add new states only at the end.
        /// </summary>
        TRIGGER_METHOD,
        CHOP_RATE,
        EXPOSURE,
        PULSE_LOCKIN,
        PULSE_LOCKIN_PERIOD,
        GAIN,
        BADPIX_CORRECTION,
        GAIN_CORRECTION,
        LENS,
        GAMMA
    }

    //Also used when configuring attached cameras.  When Pyrocam device arrives or departs
    public enum PyrocamIIIDeviceChange
    {
        /// <summary>
        /// DEVICE_REMOVAL is 0 and DEVICE_ARRIVAL is 1, unlike fc2BusCallbackType where arrival is
        /// 1 and removal is 2, so never cast one enum to the other.
        /// </summary>
        DEVICE_REMOVAL,
        DEVICE_ARRIVAL
    }

    public interface IPyrocamIIIRawDataSource
    {
        string FirmwareVersion { get;}

        PyrocamConsoleStructStatusFlags Status { get; }

        PyrocamConsoleStructCaptureMode Mode { get; }

        PyrocamConsoleStructTriggerMethod TriggerMethod { get; set; }

        PyrocamConsoleStructChopRate ChopRate { get; set; }

        double TriggerRate { get; }

        int SkippedTriggers { get; }

        bool PulseLockin { get; }
        void SetPulseLockin(bool onOff);

        //Ticks * 16 ns = Pulselockin period.
        int PulseLockinPeriod { get; }

        bool BadPixCorrection { get; }
        void SetBadPixCorrection(bool onOff);

        bool BadPixValid { get; }



        bool GainCorrection { get; }
        void SetGainCorrection(bool onOff);

        bool GainCorrectionValid { get; }

        int SkippedFrames { get; }
        //0-100
        int CalibrateAverage { get; }

        double PixelScaleXum { get; }

        double PixelScaleYum { get; }
    }
}
