using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.UsbX
{
    /// <summary>
    /// Hands out interfaces by name. Each is created on first request, stored, and reused
    /// afterwards.
    /// </summary>
    public class UsbXCoreLogicTrunk : CoreLogicTrunk, IPowerMeterCoreLogicTrunk
    {
        public override object GetInterfaceX(string interfaceX)
        {

            if (interfaceX == PowerMeterInterfaces.Enumerator.ToString())
            {
                CreateUsbXEnumerator();
            }

            if (interfaceX == PowerMeterInterfaces.PowerMeterSelectConnect.ToString())
            {
                CreateUsbXSelectConnect();
            }

            // The MivelinUsbX constructor starts a thread and opens USB. If it throws, nothing is
            // stored, so the next request tries again.
            if (interfaceX == MivelinPowerMeterInterfaces.MivelinPowerMeter.ToString())
            {
                CreateMivelinUsbX();
            }

            // Names not created here fall through to the base trunk.
            return _interfaceDict.ContainsKey(interfaceX) ? _interfaceDict[interfaceX] : base.GetInterfaceX(interfaceX);
                        
        }

        private void CreateUsbXEnumerator()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.Enumerator.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.Enumerator.ToString(),
                    new UsbXEnumerator(this));
            }
        }

        private void CreateUsbXSelectConnect()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.PowerMeterSelectConnect.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.PowerMeterSelectConnect.ToString(),
                    new UsbXSelectConnect(this));
            }
        }

        private void CreateMivelinUsbX()
        {
            if (!_interfaceDict.ContainsKey(MivelinPowerMeterInterfaces.MivelinPowerMeter.ToString()))
            {
                _interfaceDict.Add(MivelinPowerMeterInterfaces.MivelinPowerMeter.ToString(),
                    new MivelinUsbX());
            }
        }

        /// <summary>
        /// Only the driver entry is disposed. A missing entry, or one that is not an IMivelinUsbX,
        /// is skipped.
        /// </summary>
        public void Dispose()
        {
            if (!_interfaceDict.ContainsKey(MivelinPowerMeterInterfaces.MivelinPowerMeter.ToString()))
            {
                return;
            }
            (_interfaceDict[MivelinPowerMeterInterfaces.MivelinPowerMeter.ToString()] as IMivelinUsbX)?.Dispose();
        }
    }
}
