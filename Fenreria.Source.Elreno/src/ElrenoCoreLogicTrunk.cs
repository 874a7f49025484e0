/*
 * Besides the lazy lookup, saves and restores the EGB, bits-per-pixel, frame-rate, trigger and
 * raw-data-source features as one dictionary that holds a sub-dictionary per feature, combined
 * with the base trunk's own state. The feature objects fetch the raw data source through this same
 * lookup in their constructors, so the first request for any of them can create the data source as
 * well.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno
{
    /// <summary>
    /// Creates the Elreno feature objects on first request and caches them in the base interface
    /// table.
    /// </summary>
    public class ElrenoCoreLogicTrunk : Pleora.PleoraCoreLogicTrunk
    {
        #region ICoreLogicTrunk Members

        public override object GetInterfaceX(string interfaceX)
        {
            // Gain correction is never offered for this camera.
            if (interfaceX == RawDataSourceInterfaces.GAIN_CORRECTION.ToString())
            {
                return null;
            }

            // Keys already registered, whether by an earlier request or by the data source
            // constructor, are returned without building a second object.
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return base.GetInterfaceX(interfaceX);
            }

            if (interfaceX == RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ||
                interfaceX == RawDataSourceInterfaces.RAW_CAPTURE.ToString() ||
                interfaceX == RawDataSourceInterfaces.LICENSING.ToString())
            {
                // One data source object serves as the capture and the licensing as well; the raw
                // data source key is filled by its constructor.
                var rds = new ElrenoRawDataSource(this);
                // Whichever of the three keys is asked for first, all three end up pointing at
                // this one object, so later requests are answered by the cache check above.
                AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rds);
                AddInterfaceX(RawDataSourceInterfaces.LICENSING.ToString(), rds);
            }
            if (interfaceX == RawDataSourceInterfaces.EGB.ToString())
            {
                AddInterfaceX(interfaceX, new ElrenoEGB(this));
            }
            if (interfaceX == RawDataSourceInterfaces.BITSPERPIXEL.ToString())
            {
                // ElrenoBPP's constructor asks this trunk for the raw data source, so if none
                // exists yet this call first creates it recursively and then registers the BPP
                // object.
                AddInterfaceX(interfaceX, new ElrenoBPP(this));
            }
            if (interfaceX == RawDataSourceInterfaces.TRIGGER.ToString())
            {
                AddInterfaceX(interfaceX, new ElrenoTrigger(this));
            }
            if (interfaceX == RawDataSourceInterfaces.FRAMERATE.ToString())
            {
                AddInterfaceX(interfaceX, new ElrenoFrameRate(this));
            }
            if (interfaceX == RawDataSourceInterfaces.BINNING.ToString())
            {
                AddInterfaceX(interfaceX, new ElrenoBinning(this));
            }
            if (interfaceX == RawDataSourceInterfaces.FACTORY_BAD_PIXEL_CORRECTION.ToString() ||
                interfaceX == RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString())
            {
                // Factory and regular correction each get their own instance, stored under the key
                // that was requested.
                AddInterfaceX(interfaceX, new ElrenoBadPixelCorrection(this));
            }

            // Names not handled above fall through unchanged to the base lookup.
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Refresh requests are ignored at the trunk level.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
        }

        #endregion

        #region IPersistent Members

        public override void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // first EGB
            var node = (IPersistentStateDictionary)nodes[ElrenoCoreLogicTrunkState.EGB.ToString()];
            (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent).SetState(node);

            // set the bit per pixel
            node = (IPersistentStateDictionary)nodes[ElrenoCoreLogicTrunkState.BPP.ToString()];
            (GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPersistent).SetState(node);

            // set the frame rate
            node = (IPersistentStateDictionary)nodes[ElrenoCoreLogicTrunkState.FRAMERATE.ToString()];
            (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent).SetState(node);

            // Each sub-dictionary is passed to its feature as found, and ElrenoBPP.SetState
            // ignores a null one. The raw data source is restored after bits per pixel and frame
            // rate and before the trigger.
            node = (IPersistentStateDictionary)nodes[ElrenoCoreLogicTrunkState.RAWDATASOURCE.ToString()];
            (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent).SetState(node);

            node = (IPersistentStateDictionary)nodes[ElrenoCoreLogicTrunkState.TRIGGER.ToString()];
            (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent).SetState(node);

            // The base trunk restores its own keys last, from the same dictionary.
            base.SetState(nodes);
        }

        public override IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            var pleoraCamera = GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
            if (!pleoraCamera.IsOnline)
            {
                // If the camera is not connected, just return a valid - but empty state
                return state;
            }

            // trigger needs to happen first
            state[ElrenoCoreLogicTrunkState.TRIGGER.ToString()] =
                (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent).GetState();
            // Each feature's state is stored under its own key as a nested dictionary, which
            // SetState later hands back to the same feature.
            state[ElrenoCoreLogicTrunkState.EGB.ToString()] = (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent).GetState();
            state[ElrenoCoreLogicTrunkState.FRAMERATE.ToString()] = (GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPersistent).GetState();
            state[ElrenoCoreLogicTrunkState.TRIGGER.ToString()] = (GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IPersistent).GetState();
            state[ElrenoCoreLogicTrunkState.BPP.ToString()] = (GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPersistent).GetState();
            state[ElrenoCoreLogicTrunkState.RAWDATASOURCE.ToString()] = (pleoraCamera as IPersistent).GetState();

            // Base keys are copied in last and replace any feature entry with the same name.
            var baseState = base.GetState();
            foreach (var key in baseState.Keys)
            {
                state[key] = baseState[key];
            }

            return state;
        }
        #endregion
    }
}
