/*
 * Extends the Pleora trunk with lazy creation of the SWIR components and aggregates their
 * persisted state. GetInterfaceX returns already-registered interfaces via the base dictionary.
 * Otherwise it constructs the requested SWIR component, registers it and lets the base look it up.
 * GetState and SetState walk four components by key, resolving each through GetInterfaceX, which
 * creates it on first use.
 */
using Fenreria.Source.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Source.Pleora.API;

namespace Fenreria.Source.Swir
{
    public class SwirCoreLogicTrunk : PleoraCoreLogicTrunk
    {
        public override object GetInterfaceX(string interfaceX)
        {
            if (interfaceX == "APP_LOGGER" || interfaceX == "IAppLogger")
            {
                // A new logger is built on every request and never registered. Without a factory,
                // the no-op EmptyAppLogger is returned.
                return (GetInterfaceX("APP_LOGGER_FACTORY") as IAppLoggerFactory)?.CreateLogger("SwirDataSource") ?? new EmptyAppLogger();
            }
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return base.GetInterfaceX(interfaceX);
            }

            if (interfaceX == "RAW_DATA_SOURCE" ||
                interfaceX == "RAW_CAPTURE" ||
                interfaceX == RawDataSourceInterfaces.LICENSING.ToString())
            {
                // One raw data source instance is registered under all three keys, so whichever
                // key is asked for first, all three resolve to the same object.
                var rds = new SwirRawDataSource(this);
                AddInterfaceX("RAW_DATA_SOURCE", rds);
                AddInterfaceX("RAW_CAPTURE", rds);
                AddInterfaceX(RawDataSourceInterfaces.LICENSING.ToString(), rds);
            }
            if (interfaceX == "EGB")
            {
                AddInterfaceX(interfaceX, new SwirEGB(this));
            }
            if (interfaceX == "SERIAL_PORT")
            {
                AddInterfaceX(interfaceX, new PleoraSerialPort(this));
            }
            if (interfaceX == "BITSPERPIXEL")
            {
                AddInterfaceX(interfaceX, new SwirBitsPerPixel(this));
            }
            if (interfaceX == "TRIGGER")
            {
                AddInterfaceX(interfaceX, new SwirTrigger(this));
            }
            // Keys not handled above reach the base lookup without anything being registered.
            return base.GetInterfaceX(interfaceX);
        }

        public override IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary cltState = base.GetState();
            // Components that are not IPersistent contribute a null entry rather than being
            // skipped.
            cltState.Add("RAW_DATA_SOURCE", (GetInterfaceX("RAW_DATA_SOURCE") as IPersistent)?.GetState());
            cltState.Add("EGB", (GetInterfaceX("EGB") as IPersistent)?.GetState());
            cltState.Add("BITSPERPIXEL", (GetInterfaceX("BITSPERPIXEL") as IPersistent)?.GetState());
            cltState.Add("TRIGGER", (GetInterfaceX("TRIGGER") as IPersistent)?.GetState());
            return cltState;
        }

        public override void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
            {
                return;
            }

            // Base state is restored first. The raw data source follows, ahead of the EGB,
            // bit-depth and trigger components that read and write its camera parameters.
            base.SetState(state);

            (GetInterfaceX("RAW_DATA_SOURCE") as IPersistent)?.SetState(state["RAW_DATA_SOURCE"] as IPersistentStateDictionary);
            (GetInterfaceX("EGB") as IPersistent)?.SetState(state["EGB"] as IPersistentStateDictionary);
            (GetInterfaceX("BITSPERPIXEL") as IPersistent)?.SetState(state["BITSPERPIXEL"] as IPersistentStateDictionary);
            (GetInterfaceX("TRIGGER") as IPersistent)?.SetState(state["TRIGGER"] as IPersistentStateDictionary);
        }
    }
}
