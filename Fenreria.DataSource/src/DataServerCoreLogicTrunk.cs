/*
 * Extends the name-keyed interface registry of CoreLogicTrunk. The logger factory name, in either
 * spelling, is always answered by a local wrapper. Power meter interfaces are served by a
 * PowerMeterCoreLogicTrunk that is created on first request and stored in the registry. Persistent
 * state covers only the recorders subtree, and disposal disposes each registered value that
 * implements IDisposable.
 */
using System;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.Setup;
using Fenreria.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    public class DataServerCoreLogicTrunk : CoreLogicTrunk, IDisposable, IPersistentUpdate
    {
        private readonly AppLoggerFactoryWrapper _appLoggerFactoryWrapper = new AppLoggerFactoryWrapper();
        private bool _disposed;

        public override void AddInterfaceX(string interfaceX, object o)
        {
            // Both the nameof form and the ToString form of the key are accepted; the factory is
            // wrapped rather than stored in _interfaceDict.
            if (interfaceX == nameof(LoggerInterfaces.IAppLoggerFactory) || interfaceX == LoggerInterfaces.IAppLoggerFactory.ToString())
                _appLoggerFactoryWrapper.Wrap(o as IAppLoggerFactory);
            else
                base.AddInterfaceX(interfaceX, o);
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // The wrapper is returned even if nothing was ever wrapped.
            if (interfaceX == nameof(LoggerInterfaces.IAppLoggerFactory) || interfaceX == LoggerInterfaces.IAppLoggerFactory.ToString())
                return _appLoggerFactoryWrapper;
            if (_interfaceDict.ContainsKey(interfaceX))
                return base.GetInterfaceX(interfaceX);
            // The first request for the settings interface creates and registers the power meter
            // trunk; later requests find it in _interfaceDict above.
            if (interfaceX == PowerMeterInterfaces.POWERMETER_SETTINGS.ToString())
                AddInterfaceX(PowerMeterInterfaces.POWERMETER_SETTINGS.ToString(),
                    new PowerMeterCoreLogicTrunk());
            // These recorder, device and selected power meter interfaces are delegated to the
            // power-meter trunk, which is itself created on demand by the recursive call.
            if (interfaceX == PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString() ||
                interfaceX == PowerMeterInterfaces.POWERMETER.ToString() ||
                interfaceX == PowerMeterInterfaces.IAPP_RECORDERS.ToString() ||
                interfaceX == PowerMeterInterfaces.IPERSISTENT_RECORDERS.ToString() ||
                interfaceX == PowerMeterInterfaces.GET_RECORDERS_BADGED_CALLBACK.ToString() ||
                interfaceX == PowerMeterInterfaces.IAPP_DEVICES.ToString())
                return (GetInterfaceX(PowerMeterInterfaces.POWERMETER_SETTINGS.ToString()) as
                    ICoreLogicTrunk).GetInterfaceX(interfaceX);
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Disposes only once, and only values held in _interfaceDict, which includes a power meter
        /// trunk created on demand.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    foreach (var disposable in _interfaceDict.Values.OfType<IDisposable>())
                    {
                        disposable.Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void SetState(IPersistentStateDictionary nodes)
        {
            // A null dictionary is ignored; only the recorders entry is applied, and only when it
            // is present.
            if (nodes == null) return;
            var powerMeterSetup =
                (IPersistentStateDictionary)nodes[PowerMeterInterfaces.IPERSISTENT_RECORDERS.ToString()];
            if (powerMeterSetup != null)
                (GetInterfaceX(PowerMeterInterfaces.IPERSISTENT_RECORDERS.ToString()) as IPersistent).SetState(
                    powerMeterSetup);
        }

        public virtual IPersistentStateDictionary GetState()
        {
            var byState = new PersistentStateDictionary();
            // The saved state always has exactly one entry, the recorders state, which creates the
            // power meter trunk if needed.
            byState[PowerMeterInterfaces.IPERSISTENT_RECORDERS.ToString()] =
                (GetInterfaceX(PowerMeterInterfaces.IPERSISTENT_RECORDERS.ToString()) as IPersistent).GetState();
            return byState;
        }

        /// <summary>
        /// Incremental updates are accepted but do nothing.
        /// </summary>
        public virtual void UpdateState(IPersistentStateDictionary nodes)
        {
        }
    }
}
