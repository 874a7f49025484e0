/*
 * Manager that requires a non-null trunk. It loads the factory ribbon UI from a DLL under
 * SourcePath and serves it by key through GetInterfaceX.
 */
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Interfaces.Factory;

namespace Fenreria.Factory
{
    public class FactoryManager : MVCManager
    {
        private ICoreLogicTrunk _beamGage;

        public FactoryManager(ICoreLogicTrunk beamGage)
        {
            if (beamGage == null)
                throw new ArgumentException("Expecting BeamGage here, received a null parameter.");

            _beamGage = beamGage;
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // The key is upper-cased before the lookup, so a lower-case request still finds the
            // ribbon, which is stored under its upper-case enum name. Unknown keys return null.
            interfaceX = interfaceX.ToUpper();
            if (_supportInterfaceDict.ContainsKey(interfaceX))
                return _supportInterfaceDict[interfaceX];
            return null;
        }

        public override void LoadGUIElements()
        {
            string dllPath = SourcePath + @"/Fenreria.Factory.UI.dll";
            var abstractGUI = LoadAbstractGUI(dllPath, FactoryUIInterfaces.CONTROLS_RIBBON_FACTORY.ToString(), _beamGage);
            _supportInterfaceDict.Add(FactoryUIInterfaces.CONTROLS_RIBBON_FACTORY.ToString(), abstractGUI);
        }
    }
}
