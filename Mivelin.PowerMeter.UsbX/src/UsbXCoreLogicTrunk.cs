/*
 * Serves power-meter interfaces by name, building each one lazily into the inherited
 * _interfaceDict and handing any other name to the base class. Each Create method adds its object
 * only when the key is absent, so repeated requests return one shared instance. The enumerator and
 * select-connect objects receive this trunk, so they fetch that same driver through it. Dispose
 * releases only the driver.
 */
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.UsbX
{
    public class UsbXCoreLogicTrunk : CoreLogicTrunk, IPowerMeterCoreLogicTrunk
    {
        /// <summary>
        /// Each request first makes sure the matching object exists and then returns the stored
        /// entry.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {

            if (interfaceX == PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString())
            {
                CreateUsbXEnumerator();
            }

            if (interfaceX == PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString())
            {
                CreateUsbXSelectConnect();
            }

            // The MivelinUsbX constructor starts a thread and opens USB. If it throws, nothing is
            // stored, so the next request tries again.
            if (interfaceX == MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString())
            {
                CreateMivelinUsbX();
            }

            // Names this class does not create fall through to base.GetInterfaceX.
            return _interfaceDict.ContainsKey(interfaceX) ? _interfaceDict[interfaceX] : base.GetInterfaceX(interfaceX);
                        
        }

        private void CreateUsbXEnumerator()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString(),
                    new UsbXEnumerator(this));
            }
        }

        private void CreateUsbXSelectConnect()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString(),
                    new UsbXSelectConnect(this));
            }
        }

        private void CreateMivelinUsbX()
        {
            if (!_interfaceDict.ContainsKey(MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString()))
            {
                _interfaceDict.Add(MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString(),
                    new MivelinUsbX());
            }
        }

        /// <summary>
        /// Only the driver entry is disposed. A missing entry, or one that is not an IMivelinUsbX,
        /// is skipped.
        /// </summary>
        public void Dispose()
        {
            if (!_interfaceDict.ContainsKey(MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString()))
            {
                return;
            }
            (_interfaceDict[MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString()] as IMivelinUsbX)?.Dispose();
        }
    }
}
