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
    /// <summary>
    /// Trunk that creates the Pyrocam IV components on first request and passes everything else to
    /// the Pleora trunk.
    /// </summary>
    public class PyrocamIVCoreLogicTrunk : PleoraCoreLogicTrunk
    {
        public override object GetInterfaceX(string interfaceX)
        {
            // MESSAGE is never provided by this trunk.
            if (interfaceX == MESSAGE.ToString())
            {
                return null;
            }
            
            // Already registered interfaces are returned as they are, so each component is created
            // once.
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return base.GetInterfaceX(interfaceX);
            }

            if (interfaceX == RAWSERVER.ToString())
            {
               string assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The raw server is loaded from the Pleora assembly in the same folder as this
                // assembly.
                AddInterfaceX(interfaceX, Path.Combine(assemblyPath, "Fenreria.Source.Pleora.dll"));

            }

            if (interfaceX == RawDataSourceInterfaces.RAW.ToString() ||
                interfaceX == RawDataSourceInterfaces.RAWDATASOURCEINTERFACE.ToString() ||
                interfaceX == RawDataSourceInterfaces.RAWDATASOURCE.ToString())
            {
                // The following inversion of control is done to make sure the 
                // Camera ones get used.  The Pleora interface does not create
                // a version of the Motor, Exposure and sensor defintions because those
                // were virtual properties of the camera model
                // Those are accesible however through inheritance

                PyrocamIVRawDataSource rawds = new PyrocamIVRawDataSource(this);
                // One data source instance is registered under both names so the interfaces share
                // state; RAW itself is left to the base trunk.
                AddInterfaceX(RAWDATASOURCEINTERFACE.ToString(), rawds);
                AddInterfaceX(RAWDATASOURCE.ToString(), rawds);
            }

            if (interfaceX == SERIALINTERFACE.ToString())
            {
                // The serial interface is registered before anything asks for it, because the bad
                // pixel constructor throws when it is missing.
                AddInterfaceX(interfaceX, new PyrocamIVEGB(this));
            }

            if (interfaceX == TRIGGER.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVTrigger(this));
            }

            if (interfaceX == FRAMERATE.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVFrameRate(this));
            }

            if(interfaceX == BADPIXELCORRECTION.ToString())
            {
                // Creating this also resolves TRIGGER and SERIALINTERFACE through this method, so
                // those are created first if needed.
                AddInterfaceX(interfaceX, new PyrocamIVBadPixelCorrection(this));
            }

            if (interfaceX == RawDataSourceInterfaces.GAINCORRECTION.ToString())
            {
                AddInterfaceX(interfaceX, new PyrocamIVGainCorrection(this));
            }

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


            return base.GetInterfaceX(interfaceX);
        }

        public override void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // Serial port state is restored first and the data source last, before the base
            // trunk's own state.
            IPersistentStateDictionary item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.EGB.ToString()];
            (GetInterfaceX(SERIALINTERFACE.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.TRIGGER.ToString()];
            (GetInterfaceX(TRIGGER.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.BAD_PIXEL_CORRECTION.ToString()];
            (GetInterfaceX(BADPIXELCORRECTION.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.GAIN_CORRECTION.ToString()];
            (GetInterfaceX(GAINCORRECTION.ToString()) as IPersistent)?.SetState(item);

            item = (IPersistentStateDictionary)nodes[PyrocamIVCoreLogicTrunkState.RAWDATASOURCE.ToString()];
            (GetInterfaceX(RAW.ToString()) as IPersistent)?.SetState(item);

            // A missing key in nodes may throw from the indexer before base.SetState runs.
            base.SetState(nodes);      
        }

        public override IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary node = new PersistentStateDictionary();

            var pic = GetInterfaceX(RAW.ToString()) as IRawDataSource;
            // While the camera is offline an empty state is returned, so nothing is saved for the
            // components.
            if (!pic.IsOnline)
            {
                return node;
            }

            node[PyrocamIVCoreLogicTrunkState.TRIGGER.ToString()] = (GetInterfaceX(TRIGGER.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.EGB.ToString()] = (GetInterfaceX(SERIALINTERFACE.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.BAD_PIXEL_CORRECTION.ToString()] = (GetInterfaceX(BADPIXELCORRECTION.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.GAIN_CORRECTION.ToString()] = (GetInterfaceX(GAINCORRECTION.ToString()) as IPersistent).GetState();
            node[PyrocamIVCoreLogicTrunkState.RAWDATASOURCE.ToString()] = (pic as IPersistent).GetState();

            // Base trunk keys are copied in last and overwrite any key with the same name.
            var basestate = base.GetState();
            foreach (var key in basestate.Keys)
            {
                node[key] = basestate[key];
            }
            return node;
        }

        /// <summary>
        /// This trunk sends no events on refresh.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
        }
    }
}
