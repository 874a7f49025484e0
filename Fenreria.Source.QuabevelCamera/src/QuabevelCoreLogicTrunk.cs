/*
 * Keeps a registry of named interface objects for one camera data source and fills it with default
 * parts the first time an interface is added or looked up. It also routes change callbacks, event
 * refreshes and saved state to those parts. Lookups of the logger factory, the logger, the
 * enumerator and anything already registered skip the lazy fill, so they work before the registry
 * is built. Callbacks are sent to parts by the change interfaces they implement, so one callback
 * can reach several parts. Each part's state is saved and restored under a fixed key, and the base
 * class state is handled after the parts.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Diagnostics;
using Fenreria;
using Fenreria.Source.QuabevelCamera.API;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera
{
    /// <summary>
    /// Registry keys are plain strings, so a part is reachable only through the exact key used
    /// here; note that the FRAMERATE part is persisted under FRAME_RATE.
    /// </summary>
    public class QuabevelCoreLogicTrunk : DataServerCoreLogicTrunk
    {
        /// <summary>
        /// Set once and never cleared, so the default parts are registered at most once per
        /// instance.
        /// </summary>
        private bool _initialized;

        private void InitializeMembers()
        {
            if (_initialized == false)
            {
                // The flag is set before any part is built because the GetInterfaceX calls below
                // would otherwise see it false and re-enter this method; with it set they read
                // straight from the registry.
                _initialized = true;
                // A camera API registered earlier through AddInterfaceX or the ENUMERATOR lookup
                // is kept; a default one is built only when none exists.
                if (!_interfaceDict.ContainsKey("LUCAM_CAMERA_API"))
                {
                    base.AddInterfaceX("LUCAM_CAMERA_API", new QuabevelCameraAPI(this.GetInterface<IAppLogger>("APP_LOGGER")));
                }
                base.AddInterfaceX("ENUMERATOR", new QuabevelRawDataSourceEnumerator(this));
                base.AddInterfaceX("QUABEVEL_ACCESS", new QuabevelAccess());
                base.AddInterfaceX("TRIGGER", new QuabevelTrigger(this));
                base.AddInterfaceX("MULTITAP", new QuabevelMultiTap(this));
                // One raw data source object is registered under two keys, so RAW_DATA_SOURCE and
                // LICENSING resolve to the same instance.
                QuabevelRawDataSource quabevelRawDataSource = new QuabevelRawDataSource(this);
                base.AddInterfaceX("RAW_DATA_SOURCE", quabevelRawDataSource);
                base.AddInterfaceX("LICENSING", quabevelRawDataSource);
                base.AddInterfaceX("BINNING", new QuabevelBinning(this));
                base.AddInterfaceX("BITSPERPIXEL", new QuabevelBitsPerPixel(this));
                base.AddInterfaceX("FRAMERATE", new QuabevelFrameRate(this));
                base.AddInterfaceX("EGB", new QuabevelEGB(this));
                // PHOSPHOR_COATED is the camera API object itself and TEMPERATURE wraps it, so
                // both lines must stay after the camera API entry is made above.
                base.AddInterfaceX("PHOSPHOR_COATED", this.GetInterfaceX("LUCAM_CAMERA_API"));
                base.AddInterfaceX("TEMPERATURE", new QuabevelTemperature(this.GetInterfaceX("LUCAM_CAMERA_API") as IQuabevelAPI));
                base.AddInterfaceX("RAW_CAPTURE", new QuabevelRawCapture(this));
                base.AddInterfaceX("QUABEVEL_FRAMESETTER", new QuabevelFrameSetter(this));
            }
        }

        /// <summary>
        /// Passing null for POINT_SPREAD, QUABEVEL_AM_CONTROL or ROI_CONTROL unregisters that
        /// interface instead of storing null, and returns before lazy initialization runs.
        /// </summary>
        public override void AddInterfaceX(string interfaceX, object o)
        {
            // Only these three keys get removal on null; a null for any other key falls through
            // and is passed to the base like any other value.
            if ((interfaceX == "POINT_SPREAD" || interfaceX == "QUABEVEL_AM_CONTROL" 
                || interfaceX == "ROI_CONTROL") && o == null)
            {
                _interfaceDict.Remove(interfaceX);
                return;
            }

            // The camera API is stored before lazy initialization runs so that InitializeMembers
            // finds it and does not build a default one; the same object is passed to the base
            // again at the end.
            if (interfaceX == "LUCAM_CAMERA_API")
            {
                base.AddInterfaceX(interfaceX, o);
            }

            // Any other first registration fills the registry with the default parts first, and
            // the caller's object is added to the base after them.
            if (_initialized == false)
            {
                InitializeMembers();
            }
            
            base.AddInterfaceX(interfaceX, o);
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // Factory keys go straight to the base without starting lazy initialization, because
            // both the logger branch below and InitializeMembers need the factory.
            if (interfaceX == "IAppLoggerFactory" || interfaceX == "APP_LOGGER_FACTORY")
            {
                return base.GetInterfaceX(interfaceX);
            }
            else if (interfaceX == "APP_LOGGER" || interfaceX == "IAppLogger")
            {
                // Each call goes to the factory and nothing is cached here; with no factory, or a
                // factory that returns null, an EmptyAppLogger is returned, so this branch never
                // yields null.
                var factory = GetInterfaceX("APP_LOGGER_FACTORY") as IAppLoggerFactory;
                object logger = factory?.CreateLogger("QuabevelDataSource");

                if (logger == null)
                {
                    logger = new EmptyAppLogger();
                }
                return logger;
            }

            // Anything already registered is returned as is, without forcing initialization, so
            // entries made by AddInterfaceX or the ENUMERATOR branch are served directly.
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return _interfaceDict[interfaceX];
            }
            else if (interfaceX == "ENUMERATOR")
            {
                // An unregistered ENUMERATOR is built on its own, together with the camera API it
                // needs if that is absent, so enumeration works without building every other part.
                if (!_interfaceDict.ContainsKey("LUCAM_CAMERA_API"))
                {
                    _interfaceDict["LUCAM_CAMERA_API"] = new QuabevelCameraAPI(this.GetInterface<IAppLogger>("APP_LOGGER"));
                }
                // Add cannot hit a duplicate here because the key was found absent above.
                _interfaceDict.Add(interfaceX, new QuabevelRawDataSourceEnumerator(this));
                return _interfaceDict[interfaceX];
            }

            // Every other unknown key starts the full fill once and is then resolved by the base,
            // which can then find entries InitializeMembers just added.
            if (_initialized == false)
            {
                InitializeMembers();
            }
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// A callback implementing several change interfaces is registered with each matching part,
        /// and handled turns true if any of them accepts it; each part is cast with as and called
        /// without a null check, so it must be registered and implement ISupportServerChange.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (null == callback)
            {
                // Null is rejected before any lookup, so no part receives a null callback.
                throw new System.ArgumentException("Null callback was passed to QuabevelCoreLogicTrunk.AddCallback()");
            }
            bool handled = false;
            // if the TrunkGUI wants to know about certain changes, we need to install the callback in the correct place.

            if (callback is IQuabevelAccessChange)
            {
                handled |= ((this.GetInterfaceX("QUABEVEL_ACCESS") as ISupportServerChange)).AddCallback(callback);
            }

            // The raw data source serves three change kinds in one test, so a callback
            // implementing more than one of them is still passed to it only once.
            if (callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange)
            {
                handled |= ((this.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange)).AddCallback(callback);
            }

            if (callback is IFrameRateChange)
            {
                handled |= ((this.GetInterfaceX("FRAMERATE") as ISupportServerChange)).AddCallback(callback);
            }
            
            if (callback is IEGBChange)
            {
                handled |= ((this.GetInterfaceX("EGB") as ISupportServerChange)).AddCallback(callback);
            }
            
            if (callback is IBitsPerPixelChange)
            {
                handled |= ((this.GetInterfaceX("BITSPERPIXEL") as ISupportServerChange)).AddCallback(callback);
            }

            if (callback is IBinningChange)
            {
                handled |= ((this.GetInterfaceX("BINNING") as ISupportServerChange)).AddCallback(callback);
            }

            if (callback is ITriggerChange)
            {
                handled |= ((this.GetInterfaceX("TRIGGER") as ISupportServerChange)).AddCallback(callback);
            }

            if (callback is IMultiTapChange)
            {
                var multi = this.GetInterfaceX("MULTITAP") as ISupportServerChange;
                // The MULTITAP result replaces the accumulated flag instead of joining it: a
                // callback implementing IFrameRateChange and IMultiTapChange that the frame-rate
                // part accepts and the multitap part refuses returns false. The flag stands only
                // when MULTITAP is not an ISupportServerChange.
                return multi?.AddCallback((IServerChange)(callback as IMultiTapChange)) ?? handled;
            }

            return handled;
        }

        /// <summary>
        /// Routes exactly as AddCallback does, so a callback is removed from the same parts it was
        /// added to, and the MULTITAP result replaces the flag in the same way.
        /// </summary>
        public override bool RemoveCallback(IServerChange callback)
        {
            if (null == callback)
            {
                throw new System.ArgumentException("Null callback was passed to QuabevelCoreLogicTrunk.RemoveCallback()");
            }
            bool handled = false;
            // if the TrunkGUI is cleaning up

            if (callback is IQuabevelAccessChange)
            {
                handled |= ((this.GetInterfaceX("QUABEVEL_ACCESS") as ISupportServerChange)).RemoveCallback(callback);
            }

            if (callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange)
            {
                handled |= ((this.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange)).RemoveCallback(callback);
            }

            if (callback is IFrameRateChange)
            {
                handled |= ((this.GetInterfaceX("FRAMERATE") as ISupportServerChange)).RemoveCallback(callback);
            }
            
            if (callback is IEGBChange)
            {
                handled |= ((this.GetInterfaceX("EGB") as ISupportServerChange)).RemoveCallback(callback);
            }
            
            if (callback is IBitsPerPixelChange)
            {
                handled |= ((this.GetInterfaceX("BITSPERPIXEL") as ISupportServerChange)).RemoveCallback(callback);
            }

            if (callback is IBinningChange)
            {
                handled |= ((this.GetInterfaceX("BINNING") as ISupportServerChange)).RemoveCallback(callback);
            }

            if (callback is ITriggerChange)
            {
                handled |= ((this.GetInterfaceX("TRIGGER") as ISupportServerChange)).RemoveCallback(callback);
            }

            if (callback is IMultiTapChange)
            {
                var multi = this.GetInterfaceX("MULTITAP") as ISupportServerChange;
                return multi?.RemoveCallback((IServerChange)(callback as IMultiTapChange)) ?? handled;
            }

            return handled;
        }

        /// <summary>
        /// Unlike the callback methods, each part is reached through ?. so a missing or
        /// non-supporting part is skipped rather than failing.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            if (null == callback)
            {
                throw new System.ArgumentException("Null callback was passed to QuabevelCoreLogicTrunk.EventRefresh()");
            }
            // if the TrunkGUI is initializing.

            if (callback is IQuabevelAccessChange)
            {
                (this.GetInterfaceX("QUABEVEL_ACCESS") as ISupportServerChange)?.EventRefresh(callback);
            }

            if (callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange)
            {
                (this.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange)?.EventRefresh(callback);
            }

            if (callback is IFrameRateChange)
            {
                (this.GetInterfaceX("FRAMERATE") as ISupportServerChange)?.EventRefresh(callback);
            }
            
            if (callback is IEGBChange)
            {
                (this.GetInterfaceX("EGB") as ISupportServerChange)?.EventRefresh(callback);
            }
            
            if (callback is IBitsPerPixelChange)
            {
                (this.GetInterfaceX("BITSPERPIXEL") as ISupportServerChange)?.EventRefresh(callback);
            }

            if (callback is IBinningChange)
            {
                (this.GetInterfaceX("BINNING") as ISupportServerChange)?.EventRefresh(callback);
            }

            // After the typed refreshes, the multitap part below is refreshed with every callback
            // whatever its type, unlike the tested branches above.
            if (callback is ITriggerChange)
            {
                (this.GetInterfaceX("TRIGGER") as ISupportServerChange)?.EventRefresh(callback);
            }

            (this.GetInterfaceX("MULTITAP") as ISupportServerChange)?.EventRefresh(callback);
        }
        
        /// <summary>
        /// Looking up the parts here starts lazy initialization if it has not run; a part that is
        /// not IPersistent leaves a null value under its key rather than no key.
        /// </summary>
        public override IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary result = new PersistentStateDictionary();
            result["QUABEVEL_ACCESS"] = (this.GetInterfaceX("QUABEVEL_ACCESS") as IPersistent)?.GetState();
            result["RAW_DATA_SOURCE"] = (this.GetInterfaceX("RAW_DATA_SOURCE") as IPersistent)?.GetState();
            result["EGB"] = (this.GetInterfaceX("EGB") as IPersistent)?.GetState();
            result["TRIGGER"] = (this.GetInterfaceX("TRIGGER") as IPersistent)?.GetState();
            // The FRAMERATE part is saved under FRAME_RATE, and SetState reads that same key back.
            result["FRAME_RATE"] = (this.GetInterfaceX("FRAMERATE") as IPersistent)?.GetState();
            result["MULTITAP"] = (this.GetInterfaceX("MULTITAP") as IPersistent)?.GetState();

            // Base state is copied in last, so on a key clash the base value overwrites the part's
            // value.
            var state = base.GetState();
            foreach (var key in state.Keys)
            {
                result[key] = state[key];
            }

            return result;
        }

        /// <summary>
        /// Each part receives only its own sub-tree, fetched by the same keys GetState writes;
        /// POWERMETER_SELECT_CONNECT is also restored here although this class's GetState does not
        /// write it.
        /// </summary>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            (this.GetInterfaceX("QUABEVEL_ACCESS") as IPersistent)?.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("QUABEVEL_ACCESS")));
            (this.GetInterfaceX("RAW_DATA_SOURCE") as IPersistent)?.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("RAW_DATA_SOURCE")));
            (this.GetInterfaceX("EGB") as IPersistent)?.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("EGB")));
            (this.GetInterfaceX("TRIGGER") as IPersistent)?.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("TRIGGER")));
            (this.GetInterfaceX("FRAMERATE") as IPersistent)?.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("FRAME_RATE")));
            (this.GetInterfaceX("MULTITAP") as IPersistent)?.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("MULTITAP")));
            (this.GetInterfaceX("POWERMETER_SELECT_CONNECT") as IPersistent)?.SetState(
                nodes.GetStateAtPathOrEmpty(SettingPath.Create("POWERMETER_SELECT_CONNECT")));
            // Runs after all parts are restored, so the parts' state is in place before the base
            // applies its own.
            base.SetState(nodes);
        }
    }
}
