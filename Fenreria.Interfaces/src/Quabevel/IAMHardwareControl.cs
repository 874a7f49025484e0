/*
 * Controls a camera's accessory hardware: connecting, the shutter and the fan. It reports shutter,
 * fan, overheat, online and external-power state, plus a thermistor temperature that may have no
 * value.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Quabevel
{
    public interface IAMHardwareControl : ISupportServerChange
    {
        // VFG AM Specific
        void Connect();
        void Disconnect();
        void OpenShutter();
        void CloseShutter();
        bool IsShutterOpen();
        void PowerFan();
        void UnpowerFan();
        bool IsFanSpinning();
        bool IsOverheat();
        bool IsOnline { get; }
        bool ExternalPower { get; }
        double? ThermistorTemperature { get; }

        bool PMThermistorAvailable { get; }
    }

}
