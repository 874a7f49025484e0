/*
 * Acts as the device-specific hub of a camera data source: callers ask GetInterfaceX for
 * components by string key, and the first request for a key builds the matching PGR component and
 * registers it, so later requests reuse it. Callback handling, refresh, persistent state and
 * privileges all reach those same components through GetInterfaceX, so any of these calls may
 * create components as a side effect. State is saved and restored per component under its own key.
 * Each restore is isolated, so one failing part does not stop the rest, and the base class's state
 * is merged in or applied last.
 */
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Privileges;
using Fenreria.Shared;
using Fenreria.Source.PGR2.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.PGR2
{
    /// <summary>
    /// Also implements IPrivilege itself, so a request for the IPRIVILEGE key returns this object.
    /// </summary>
    public class PGRCoreLogicTrunk : Fenreria.DataSource.DataServerCoreLogicTrunk, IPrivilege
    {
        /// <summary>
        /// Held apart from the interface registry so Dispose can release it; set only when the
        /// PGR_CAMERA_API key is first requested and not yet registered.
        /// </summary>
        private PGR2API _pgr2Api;

        /// <summary>
        /// Runs once per type, so the named native assembly is resolved before any instance of this
        /// class is built.
        /// </summary>
        static PGRCoreLogicTrunk()
        {
            NativeAssemblyResolver.Resolve("FlyCapture2Managed");
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // Logger requests are answered before the registry check and never cached: each call
            // fetches the factory through this same method and asks it again. It falls back to
            // EmptyAppLogger when the factory is missing or returns null, so this branch never
            // returns null.
            if (interfaceX == LoggerInterfaces.APP_LOGGER.ToString() || interfaceX == "IAppLogger")
            {
                var factory = GetInterfaceX(LoggerInterfaces.IAppLoggerFactory.ToString()) as IAppLoggerFactory;
                var logger = factory?.CreateLogger("PGRDataSource");
                if (logger == null)
                {
                    logger = new EmptyAppLogger();
                }
                return logger;
            }

            // Components are built lazily, only when the key is not yet registered; a repeat
            // request for the same key skips every block below and goes straight to the base
            // lookup.
            if (!_interfaceDict.ContainsKey(interfaceX))
            {
                if (interfaceX == PGRInterfaces.PGR_CAMERA_API.ToString())
                {
                    // Stored in the field as well as registered, which is what lets Dispose reach
                    // it later.
                    _pgr2Api = new PGR2API(this);
                    AddInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString(), _pgr2Api);
                }

                if (interfaceX == RawDataSourceInterfaces.ENUMERATOR.ToString() ||
                    interfaceX == RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString())
                {
                    // One enumerator answers both keys, so a later request for the other key finds
                    // it already registered and gets this same instance.
                    var enumerator = new PGRRawDataSourceEnumerator(this);
                    AddInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString(), enumerator);
                    AddInterfaceX(RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString(), enumerator);
                }

                if (interfaceX == RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ||
                    interfaceX == RawDataSourceInterfaces.RawDataSource.ToString() ||
                    interfaceX == RawDataSourceInterfaces.IRawDataSource.ToString() ||
                    interfaceX == RawDataSourceInterfaces.RawCapture.ToString() ||
                    interfaceX == RawDataSourceInterfaces.RAW_CAPTURE.ToString() ||
                    interfaceX == RawDataSourceInterfaces.LICENSING.ToString())
                {
                    // One instance serves all these keys (its licence under LICENSING), so loader,
                    // source and geometry share one state. Requesting any of the keys registers all of them.
                    object rawDataSource = new PGRRawDataSource(this);

                    AddInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString(), rawDataSource);
                    AddInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString(), rawDataSource);
                    AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), rawDataSource);
                    AddInterfaceX(RawDataSourceInterfaces.RawCapture.ToString(), rawDataSource);
                    AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rawDataSource);
                    AddInterfaceX(RawDataSourceInterfaces.LICENSING.ToString(), rawDataSource);
                }

                if (interfaceX == RawDataSourceInterfaces.BINNING.ToString())
                {
                    AddInterfaceX(RawDataSourceInterfaces.BINNING.ToString(), new PGRBinning(this));
                }

                if (interfaceX == RawDataSourceInterfaces.BITSPERPIXEL.ToString())
                {
                    AddInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString(), new PGRBitsPerPixel(this));
                }

                if (interfaceX == RawDataSourceInterfaces.EGB.ToString())
                {
                    AddInterfaceX(RawDataSourceInterfaces.EGB.ToString(), new PGREGB(this));
                }

                if (interfaceX == RawDataSourceInterfaces.TRIGGER.ToString())
                {
                    AddInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString(), new PGRTrigger(this));
                }

                if (interfaceX == RawDataSourceInterfaces.FRAMERATE.ToString())
                {
                    AddInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString(), new PGRFrameRate(this));
                }

                if (interfaceX == RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString() ||
                    interfaceX == RawDataSourceInterfaces.FACTORY_BAD_PIXEL_CORRECTION.ToString())
                {
                    // As with the enumerator, one object serves both correction keys, so whichever
                    // is requested first decides the shared instance.
                    var rec = new PGRBadPixelCorrection(this);

                    AddInterfaceX(RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString(), rec);
                    AddInterfaceX(RawDataSourceInterfaces.FACTORY_BAD_PIXEL_CORRECTION.ToString(), rec);
                }

                if (interfaceX == PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())
                {
                    AddInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(), PrivilegeHelper.GetPrivilegeHelper());
                }

                // Never registered, so every request for this key passes the check again and
                // returns this object directly without reaching the base lookup.
                if (interfaceX == PrivilegeInterfaces.IPRIVILEGE.ToString())
                {
                    return this;
                }
            }
            // Every other path ends here, including keys just registered above and keys this class
            // does not handle.
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Routes a callback to the first available component whose change interface it implements,
        /// in the order EGB, frame rate, trigger, bits per pixel, binning, raw data source. A
        /// callback implementing several of these is added to that first one only. If a matching
        /// component is missing or not ISupportServerChange, checking moves on to the next type.
        /// False means no component took it.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            ISupportServerChange serverChange = null;

            if (callback is IEGBChange)
            {
                serverChange = GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange;
                if (serverChange != null)
                {
                    return serverChange.AddCallback(callback as IEGBChange);
                }
            }
            if (callback is IFrameRateChange)
            {
                serverChange = GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as ISupportServerChange;
                if (serverChange != null)
                {
                    return serverChange.AddCallback(callback as IFrameRateChange);
                }
            }
            if (callback is ITriggerChange)
            {
                serverChange = GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ISupportServerChange;
                if (serverChange != null)
                {
                    return serverChange.AddCallback(callback as ITriggerChange);
                }
            }
            if (callback is IBitsPerPixelChange)
            {
                serverChange = GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as ISupportServerChange;
                if (serverChange != null)
                {
                    return serverChange.AddCallback(callback as IBitsPerPixelChange);
                }
            }
            if (callback is IBinningChange)
            {
                serverChange = GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as ISupportServerChange;
                if (serverChange != null)
                {
                    return serverChange.AddCallback(callback as IBinningChange);
                }
            }
            // Raw data source, gamma and lens changes all go to the single raw data source
            // instance.
            if (callback is IRawDataSourceChange ||
                callback is IGammaChange ||
                callback is ILensChange)
            {
                serverChange = GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange;
                if (serverChange != null)
                {
                    // Passed as the uncast IServerChange, since this component accepts several
                    // change kinds.
                    return serverChange.AddCallback(callback);
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike AddCallback, tries every component whatever the callback's type, so all six are
        /// created if missing. The result ORs the individual results. For example, a callback
        /// implementing IFrameRateChange and ITriggerChange was added only to frame rate, but both
        /// components are asked here, and true comes back if either reports a removal.
        /// </summary>
        public override bool RemoveCallback(IServerChange callback)
        {
            bool changed = false;

            ISupportServerChange serverChange = GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange;
            if (serverChange != null)
            {
                // The cast yields null when the callback lacks that component's change interface,
                // so each component receives either the callback or null.
                changed |= serverChange.RemoveCallback(callback as IEGBChange);
            }
            serverChange = GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as ISupportServerChange;
            if (serverChange != null)
            {
                changed |= serverChange.RemoveCallback(callback as IFrameRateChange);
            }
            serverChange = GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ISupportServerChange;
            if (serverChange != null)
            {
                changed |= serverChange.RemoveCallback(callback as ITriggerChange);
            }
            serverChange = GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as ISupportServerChange;
            if (serverChange != null)
            {
                changed |= serverChange.RemoveCallback(callback as IBitsPerPixelChange);
            }
            serverChange = GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as ISupportServerChange;
            if (serverChange != null)
            {
                changed |= serverChange.RemoveCallback(callback as IBinningChange);
            }
            serverChange = GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange;
            if (serverChange != null)
            {
                changed |= serverChange.RemoveCallback(callback);
            }
            return changed;
        }

        /// <summary>
        /// Unlike AddCallback, which stops at the first match, every component whose change
        /// interface the callback implements is refreshed; the null-conditional call skips a
        /// component that is missing or not ISupportServerChange.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            if (callback is IEGBChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange)?.EventRefresh(callback);
            }
            if (callback is IFrameRateChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as ISupportServerChange)?.EventRefresh(callback);
            }
            if (callback is ITriggerChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ISupportServerChange)?.EventRefresh(callback);
            }
            if (callback is IBitsPerPixelChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as ISupportServerChange)?.EventRefresh(callback);
            }
            if (callback is IBinningChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as ISupportServerChange)?.EventRefresh(callback);
            }
            if (callback is IRawDataSourceChange ||
                callback is IGammaChange ||
                callback is ILensChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange)?.EventRefresh(callback);
            }
        }

        /// <summary>
        /// Only the camera API is released in this override; nulling the field keeps a second
        /// Dispose from releasing it again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _pgr2Api?.Dispose();
                _pgr2Api = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Saves four components under PGRCoreLogicTrunkState keys. A component that is missing or
        /// not IPersistent simply gets no entry. Binning, bits per pixel and bad pixel correction
        /// are not saved here.
        /// </summary>
        public override IPersistentStateDictionary GetState()
        {
            var dictionary = new PersistentStateDictionary();

            var persistentRawDataSource = GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent;
            if (persistentRawDataSource != null)
            {
                dictionary[PGRCoreLogicTrunkState.RAWDATASOURCE.ToString()] = persistentRawDataSource.GetState();
            }

            var persistentEGB = GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent;
            if (persistentEGB != null)
            {
                dictionary[PGRCoreLogicTrunkState.EGB.ToString()] = persistentEGB.GetState();
            }

            var persistentTrigger = GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent;
            if (persistentTrigger != null)
            {
                dictionary[PGRCoreLogicTrunkState.TRIGGER.ToString()] = persistentTrigger.GetState();
            }

            var persistentFramerate = GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent;
            if (persistentFramerate != null)
            {
                dictionary[PGRCoreLogicTrunkState.FRAMERATE.ToString()] = persistentFramerate.GetState();
            }

            // Base entries are copied in last, so a base key equal to one of the keys above
            // overwrites that component's entry.
            var persistentDS = base.GetState();

            foreach (string key in persistentDS.Keys)
            {
                dictionary[key] = persistentDS[key];
            }

            return dictionary;
        }

        public override void SetState(IPersistentStateDictionary nodes)
        {
            // A null dictionary skips the base SetState as well, not only the component restores.
            if (nodes == null)
            {
                return;
            }

            // Eingesteckte Kamera ist beim Laden der Welt nicht immer vorhanden deshalb try -> catch {};
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.RAWDATASOURCE.ToString()]);
            }
            catch
            {
            }

            // Der Modus muss VOR den Kamera-Parametern (insb. Exposure und Gain) gesetzt werden,
            // da es in Manual andere Kameraparameter als Auto gibt und Gain/Exposure im AUTO mode 'active' sind!
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.FRAMERATE.ToString()]);
            }
            catch
            {
            }

            // Each restore has its own try, so a failed cast, an absent component or an exception
            // from the component skips only that part and the later restores still run.
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.EGB.ToString()]);
            }
            catch
            {
            }

            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent)?.SetState((IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.TRIGGER.ToString()]);
            }
            catch
            {
            }

            try
            {
                // The thrown exceptions only jump to the empty catch: the power meter is restored
                // only when the component exists as IPersistent and the dictionary holds a
                // non-null state for it.
                var persistentPowerMeter = GetInterfaceX(Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPersistent;
                if (persistentPowerMeter == null)
                {
                    throw new Exception();
                }

                var persistentPowerMeterState = (IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.POWERMETER_SELECT_CONNECT.ToString()];
                if (persistentPowerMeterState == null)
                {
                    throw new Exception();
                }
                persistentPowerMeter.SetState(persistentPowerMeterState);
            }
            catch
            {
            }

            // Applied after all component restores, whether or not they succeeded.
            base.SetState(nodes);
        }

        /// <summary>
        /// Builds one entry per component, keyed by RawDataSourceState names plus the power meter
        /// key. A component that is missing or not IPrivilege still gets an entry, with a null
        /// value.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            IPrivilegeDictionary dictionary = new PrivilegeDictionary();

            dictionary[RawDataSourceState.RAWDATASOURCE.ToString()] =
                (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPrivilege)?.GetPrivilege();
            dictionary[RawDataSourceState.EGB.ToString()] =
                (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPrivilege)?.GetPrivilege();
            dictionary[RawDataSourceState.TRIGGER.ToString()] =
                (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPrivilege)?.GetPrivilege();
            dictionary[Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()] =
                (GetInterfaceX(Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPrivilege)?.GetPrivilege();

            return dictionary;
        }

        /// <summary>
        /// Restores in the same order GetPrivilege builds. The raw data source receives the whole
        /// dictionary, while the others receive only their own sub-dictionary.
        /// </summary>
        public void SetPrivilege(IPrivilegeDictionary privileges)
        {
            if (privileges == null)
                return;

            // There is no null-conditional here, so a missing component throws and the empty catch
            // skips it. The same catch also swallows any exception the component raises, so later
            // parts still run.
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPrivilege)
                    .SetPrivilege(privileges);
            }
            catch
            {
            }

            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPrivilege).
                    SetPrivilege((IPrivilegeDictionary)privileges[RawDataSourceState.EGB.ToString()]);
            }
            catch
            {
            }

            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPrivilege).
                    SetPrivilege((IPrivilegeDictionary)privileges[RawDataSourceState.TRIGGER.ToString()]);
            }
            catch
            {
            }
            try
            {
                (GetInterfaceX(Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPrivilege)
                    .SetPrivilege((IPrivilegeDictionary)privileges[Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()]);
            }
            catch
            {
            }
        }

        /// Wird von Kernel nicht mehr benutzt. Das ist die alte Version von GetPrivilege()
        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Panel switches are read from the interface registry under a key made of the application
        /// type's name, an underscore and the panel. For example, panel Setup is looked up as that
        /// name followed by _Setup. A stored value that is not a bool makes the cast throw, and the
        /// catch turns that into the default true.
        /// </summary>
        public bool GetEnabled(EvsaLix.Application.ApplicationTypes applicationType, string panel)
        {
            try
            {
                string key = applicationType.ToString() + "_" + panel;
                if (_interfaceDict.ContainsKey(key))
                    return (bool)_interfaceDict[key];
            }
            catch { }

            // if no inifile entry deactivation is not requested
            return true;
        }

        /// <summary>
        /// Same rules as the overload above, but the key is the bare panel name without the
        /// application type prefix.
        /// </summary>
        public bool GetEnabled(string panel)
        {
            try
            {
                // simple method for setup (without application name)
                if (_interfaceDict.ContainsKey(panel))
                    return (bool)_interfaceDict[panel];
            }
            catch { }

            // if no inifile entry deactivation is not requested
            return true;
        }
    }
}
