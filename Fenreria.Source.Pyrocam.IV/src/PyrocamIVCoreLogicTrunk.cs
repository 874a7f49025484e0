/*
 * Builds the Pyrocam IV parts of a Pleora trunk on demand. A request for a known key that is not
 * yet registered creates and registers the matching object, then falls through to the base lookup.
 * The raw data source also serves the raw capture and licensing keys, and building the bad-pixel
 * object pulls in the trigger and serial port. SetState and GetState walk the EGB, trigger,
 * bad-pixel, gain and raw data source parts by their state keys and fold in the base trunk's
 * state, and nothing is saved while the source is offline.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Source.Pleora;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System.IO;
using System.Reflection;
using static Fenreria.Interfaces.Pleora.PleoraInterfaces;
using static Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces;

namespace Fenreria.Source.Pyrocam.IV
{
    public class PyrocamIVCoreLogicTrunk : PleoraCoreLogicTrunk
    {
        public override object GetInterfaceX(string interfaceX)
        {
            // MESSAGE is never served here: the method returns null before any lookup or creation.
            if (interfaceX == MESSAGE.ToString())
            {
                return null;
            }
            
            // Keys already in _interfaceDict go straight to the base lookup and skip every
            // creation branch below.
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return base.GetInterfaceX(interfaceX);
            }

            // Registers a file path rather than an object: the Pleora library file in the same
            // folder as the executing assembly.
            if (interfaceX == IRawDataSourceEnumeratorFileName.ToString())
            {
               string assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                AddInterfaceX(interfaceX, Path.Combine(assemblyPath, "Fenreria.Source.Pleora.dll"));

            }

            if (interfaceX == RAW_DATA_SOURCE.ToString() ||
                interfaceX == RAW_CAPTURE.ToString() ||
                interfaceX == LICENSING.ToString())
            {
                // The following inversion of control is done to make sure the 
                // Camera ones get used.  The Pleora interface does not create
                // a version of the Motor, Exposure and sensor defintions because those
                // were virtual properties of the camera model
                // Those are accesible however through inheritance

                PyrocamIVRawDataSource rawds = new PyrocamIVRawDataSource(this);
                // One data source instance is registered under both names so the interfaces share
                // state; RAW_DATA_SOURCE itself is registered by its constructor.
                AddInterfaceX(RAW_CAPTURE.ToString(), rawds);
                AddInterfaceX(LICENSING.ToString(), rawds);
            }

            if (interfaceX == EGB.ToString())
            {
                // The EGB, whose state the trunk saves under its EGB key.
                AddInterfaceX(interfaceX, new PyrocamIVEGB(this));
            }

            // Trigger, frame rate and each part below are built as one new object that is given
            // this trunk.
            if (interfaceX == TRIGGER.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVTrigger(this));
            }

            if (interfaceX == FRAMERATE.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVFrameRate(this));
            }

            if(interfaceX == BAD_PIXEL_CORRECTION.ToString())
            {
                // Creating this also resolves TRIGGER and the core's SERIAL_PORT through this method,
                // so those are created first if needed.
                AddInterfaceX(interfaceX, new PyrocamIVBadPixelCorrection(this));
            }

            if (interfaceX == GAIN_CORRECTION.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVGainCorrection(this));
            }

            // The remaining keys come from PIVDataSourceInterfaces rather than the shared
            // raw-data-source set.
            if (interfaceX == PIVDataSourceInterfaces.TEST.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVTestMode(this));
            }

            if (interfaceX == PIVDataSourceInterfaces.CAMERA_INFO.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVInfo(this));
            }

            if (interfaceX == PIVDataSourceInterfaces.VOLTAGE.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVVoltage(this));
            }

            if (interfaceX == PIVDataSourceInterfaces.DIE.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVDieMode(this));
            }

            if (interfaceX == PIVDataSourceInterfaces.SW_TRIGGER.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVSWTrigger(this));
            }


            // Every path except MESSAGE ends with the base lookup, whether or not a part was just
            // registered.
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Parts are applied in the order EGB, trigger, bad-pixel correction, gain correction, raw
        /// data source, then the base trunk. Asking for each part creates it if needed, and a part
        /// that is not IPersistent is skipped.
        /// </summary>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            IPersistentStateDictionary item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.EGB.ToString()];
            (GetInterfaceX(EGB.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.TRIGGER.ToString()];
            (GetInterfaceX(TRIGGER.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.BAD_PIXEL_CORRECTION.ToString()];
            (GetInterfaceX(BAD_PIXEL_CORRECTION.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.GAIN_CORRECTION.ToString()];
            (GetInterfaceX(GAIN_CORRECTION.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.RAWDATASOURCE.ToString()];
            (GetInterfaceX(RAW_DATA_SOURCE.ToString()) as IPersistent)?.SetState(item);

            base.SetState(nodes);      
        }

        /// <summary>
        /// An offline source yields an empty dictionary with no base state either, so saving while
        /// offline keeps no settings.
        /// </summary>
        public override IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary node = new PersistentStateDictionary();

            var rawDataSource = GetInterfaceX(RAW_DATA_SOURCE.ToString()) as IRawDataSource;
            if (!rawDataSource.IsOnline)
            {
                return node;
            }

            node[PyrocamIVCoreLogicTrunkState.TRIGGER.ToString()] = (GetInterfaceX(TRIGGER.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.EGB.ToString()] = (GetInterfaceX(EGB.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.BAD_PIXEL_CORRECTION.ToString()] = (GetInterfaceX(BAD_PIXEL_CORRECTION.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.GAIN_CORRECTION.ToString()] = (GetInterfaceX(GAIN_CORRECTION.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.RAWDATASOURCE.ToString()] = (rawDataSource as IPersistent).GetState();

            var basestate = base.GetState();
            // Base keys are copied last, so a base key with the same name as one set above
            // replaces it.
            foreach (var key in basestate.Keys)
            {
                node[key] = basestate[key];
            }
            return node;
        }

        /// <summary>
        /// Overrides the base with an empty body, so a refresh at trunk level notifies no one.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
        }
    }
}
