/*
 * Resolves Vimba camera components by request name, creating each on first use, registering it
 * with the trunk and leaving later requests to the base lookup. Components take the trunk in their
 * constructors and resolve their own dependencies through this same method, so a request for one
 * can first build the API or the raw data source. Change callbacks are routed to every component
 * whose change interface they implement. Persisted state is the base state plus each persistent
 * component's own state stored under its own key.
 */
using Fenreria.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using System;
using Fenreria.Source.Vimba.API;
using Fenreria.Interfaces;

namespace Fenreria.Source.Vimba
{
    public class VimbaCoreLogicTrunk : DataServerCoreLogicTrunk
    {
        /// <summary>
        /// Each branch matches one request name. Apart from the enumerator and the alias, a new
        /// object is only registered here, and the final base call is then asked for it after
        /// AddInterfaceX has stored it. A name that matches no branch goes straight to the base
        /// lookup.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            // Names that are already registered skip creation, which keeps each component one
            // shared instance across repeated requests.
            if (_interfaceDict.ContainsKey(interfaceX))
                return base.GetInterfaceX(interfaceX);

            if (interfaceX == RawDataSourceInterfaces.ENUMERATOR.ToString())
            {
                // Unlike the other branches, the enumerator is returned directly rather than
                // through the base lookup.
                IRawDataSourceEnumerator enumerator = new VimbaRawDataSourceEnumerator(this);
                AddInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString(), enumerator);
                return enumerator;
            }

            if (interfaceX == VimbaInterfaces.API.ToString())
            {
                IVimbaAPI api = new VimbaAPI(this);
                AddInterfaceX(VimbaInterfaces.API.ToString(), api);
            }

            if (interfaceX == VimbaInterfaces.ACQUISITION.ToString())
            {
                IVimbaFrameAcquisition aquisition = new VimbaFrameAcquisiton(this);
                AddInterfaceX(VimbaInterfaces.ACQUISITION.ToString(), aquisition);
            }

            if (interfaceX == VimbaInterfaces.FRAMESETTER.ToString())
            {
                IVimbaFrameSetter frameSetter = new VimbaFrameSetter(this);
                AddInterfaceX(VimbaInterfaces.FRAMESETTER.ToString(), frameSetter);
            }

            if (interfaceX == VimbaInterfaces.ACCESS.ToString())
            {
                AddInterfaceX(VimbaInterfaces.ACCESS.ToString(), new VimbaAccess(this));
            }

            if (interfaceX == RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())
            {
                VimbaRawDataSource rds = new VimbaRawDataSource(this);
                AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), rds);
            }

            // An alias, not a separate object: the core-logic request resolves to the same raw
            // data source instance, created on first use if needed; so does the licence (LICENSING), which it keeps.
            if (interfaceX == RawDataSourceInterfaces.RawDataSource.ToString() || interfaceX == RawDataSourceInterfaces.LICENSING.ToString())
            {
                return GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            }

            if (interfaceX == RawDataSourceInterfaces.RAW_CAPTURE.ToString())
            {
                VimbaRawCapture rawCapture = new VimbaRawCapture(this);
                AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rawCapture);
            }

            // The EGB, frame rate and similar constructors ask this method for the API and the raw
            // data source. The first request for one of them therefore builds those two first,
            // through nested calls.
            if (interfaceX == RawDataSourceInterfaces.EGB.ToString())
            {
                AddInterfaceX(interfaceX, new VimbaEGB(this));
            }

            if (interfaceX == RawDataSourceInterfaces.BITSPERPIXEL.ToString())
            {
                AddInterfaceX(interfaceX, new VimbaBitsPerPixel(this));
            }

            if (interfaceX == RawDataSourceInterfaces.TRIGGER.ToString())
            {
                AddInterfaceX(interfaceX, new VimbaTrigger(this));
            }

            if (interfaceX == RawDataSourceInterfaces.FRAMERATE.ToString())
            {
                AddInterfaceX(interfaceX, new VimbaFrameRate(this));
            }

            if (interfaceX == RawDataSourceInterfaces.BINNING.ToString())
            {
                AddInterfaceX(interfaceX, new VimbaBinning(this));
            }

            // Every branch except the enumerator and the alias reaches this line. For a component
            // created above, it yields the instance AddInterfaceX just stored; for an unknown
            // name, it yields whatever the base lookup holds.
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// One callback may implement several change interfaces, and it is registered with every
        /// matching component. The result is true if any registration reported success, and false
        /// if no interface matched.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentException("Null callback type was passed in to SPCoreLogicTrunk.AddCallback() ");
            }
            var ret = false;

            // Fetching a component in order to register with it creates that component if it does
            // not exist yet.
            if (callback is IVimbaAccessChange)
            {
                ret |= (GetInterfaceX(VimbaInterfaces.ACCESS.ToString()) as ISupportServerChange).AddCallback(callback);
            }

            // Raw data source, lens, gamma and licence changes all go to the one raw data source
            // instance.
            if ((callback is IRawDataSourceChange) 
                || (callback is ILensChange)
                || (callback is IGammaChange)
                || (callback is IRawDataSourceLicenseChange))
            {
                ret |= ((IVimbaRawDataSource) GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())).AddCallback(callback);
            }

            if (callback is IFrameRateChange)
            {
                ret |= ((VimbaFrameRate)GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString())).AddCallback(callback);
            }

            if (callback is IBitsPerPixelChange)
            {
                ret |= ((VimbaBitsPerPixel)GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString())).AddCallback(callback);
            }

            if (callback is IEGBChange)
            {
                ret |= ((VimbaEGB)GetInterfaceX(RawDataSourceInterfaces.EGB.ToString())).AddCallback(callback);
            }

            if (callback is ITriggerChange)
            {
                ret |= ((VimbaTrigger)GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString())).AddCallback(callback);
            }

            if (callback is IBinningChange)
            {
                ret |= ((VimbaBinning)GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString())).AddCallback(callback);
            }

            return ret;
        }

        /// <summary>
        /// Each sub-state is fetched through GetInterfaceX, so saving creates any component not
        /// built yet. A component that is not IPersistent contributes a null entry under its key.
        /// </summary>
        public override IPersistentStateDictionary GetState()
        {
            var ret = base.GetState();

            ret.Add(VimbaCoreLogicTrunkState.TRIGGER.ToString(), (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent)?.GetState());
            ret.Add(VimbaCoreLogicTrunkState.EGB.ToString(), (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent)?.GetState());
            ret.Add(VimbaCoreLogicTrunkState.BITSPERPIXEL.ToString(), (GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPersistent)?.GetState());
            ret.Add(VimbaCoreLogicTrunkState.FRAMERATE.ToString(), (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent)?.GetState());
            ret.Add(VimbaCoreLogicTrunkState.RAWDATASOURCE.ToString(), (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent)?.GetState());
            return ret;
        }

        /// <summary>
        /// A null state leaves everything untouched, including the base state.
        /// </summary>
        public override void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
                return;
            (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent)?.SetState(
                (IPersistentStateDictionary)state[VimbaCoreLogicTrunkState.TRIGGER.ToString()]);
            (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent)?.SetState(
                (IPersistentStateDictionary)state[VimbaCoreLogicTrunkState.EGB.ToString()]);
            (GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPersistent)?.SetState(
                (IPersistentStateDictionary)state[VimbaCoreLogicTrunkState.BITSPERPIXEL.ToString()]);
            (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent)?.SetState(
                (IPersistentStateDictionary)state[VimbaCoreLogicTrunkState.FRAMERATE.ToString()]);
            (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent)?.SetState(
                (IPersistentStateDictionary)state[VimbaCoreLogicTrunkState.RAWDATASOURCE.ToString()]);

            // The base state is applied last, after the trigger, EGB, bits per pixel, frame rate
            // and raw data source states, in that order. Each of those is read under the same key
            // GetState wrote it to.
            base.SetState(state);
        }
    }
}
