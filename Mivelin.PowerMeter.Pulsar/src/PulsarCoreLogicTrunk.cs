using System;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria;
using Fenreria.Interfaces.PowerMeter;

namespace Mivelin.PowerMeter.Pulsar
{
    /// <summary>
    /// Default implementation for the CoreLogicTrunk
    /// </summary>
    public class PulsarCoreLogicTrunk : CoreLogicTrunk, IPowerMeterCoreLogicTrunk
    {
        #region ICoreLogicTrunk Members
        /// <summary>
        /// Asks the CoreLogicTrunk if it can alter supply an interface of the type requested.
        /// </summary>
        /// <param name="interfaceX">The name of the interface requested.</param>
        /// <returns>An object that implements the requested interface.</returns>
        public override object GetInterfaceX(string interfaceX)
        {
            // Each check creates and caches the requested interface on first use, and later
            // requests return the same instance from _interfaceDict. Unknown names fall through to
            // the base class.
            if (interfaceX == PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString())
            {
                CreatePulsarEnumerator();
            }
            if (interfaceX == PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString())
            {
                CreatePulsarSelectConnect();
            }
            if (interfaceX == MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString())
            {
                CreateMivelinFastX();
            }
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return _interfaceDict[interfaceX];
            }
            else
            {
                return base.GetInterfaceX(interfaceX);
            }
        }

        private void CreatePulsarEnumerator()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString(),
                    new PulsarEnumerator(this));
            }
        }

        private void CreatePulsarSelectConnect()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString(),
                    new PulsarSelectConnect(this));
            }
        }
        /// <summary>
        /// Constructing MivelinFastX starts its STA thread and opens USB, so this runs once per
        /// trunk. A failure there propagates out of GetInterfaceX.
        /// </summary>
        private void CreateMivelinFastX()
        {
            if (!_interfaceDict.ContainsKey(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString()))
            {
                _interfaceDict.Add(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString(),
                    new MivelinFastX());
            }
        }
        #endregion
        #region IDisposable methods
        /// <summary>
        /// Disposes only the MivelinFastX instance, and only if one was created.
        /// </summary>
        public void Dispose()
        {
            if (!_interfaceDict.ContainsKey(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString()))
            {
                return;
            }

            var mivelin = _interfaceDict[MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString()] as IMivelinFastX;
            if (mivelin == null)
            {
                return;
            }

            mivelin.Dispose();
        }
        #endregion
    }

}
