using Fenreria.Interfaces;
using Fenreria.Interfaces.Factory;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Factory
{
    public class FactoryManager : Shared.MVCManager
    {
        /// <summary>
        /// Core logic object passed through to the loaded factory GUI; it is set once, in the
        /// constructor.
        /// </summary>
        private ICoreLogicTrunk _beamGage;

        public FactoryManager(ICoreLogicTrunk beamGage)
        {
            if (beamGage == null)
            {
                throw new ArgumentException("Expecting BeamGage here, received a null parameter.");
            }
            _beamGage = beamGage;
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // Upper-casing the requested name lets callers ignore case, as long as the stored keys
            // are upper-case.
            interfaceX = interfaceX.ToUpper();
            if (_supportInterfaceDict.ContainsKey(interfaceX))
                return _supportInterfaceDict[interfaceX];

            // Unknown names yield null instead of an exception, including names asked for before
            // LoadGUIElements has run.
            return null;
        }

        public override void LoadGUIElements()
        {
            var path = SourcePath + "/Fenreria.Factory.UI.dll";
            // The factory UI assembly is loaded from under SourcePath and receives the same core
            // logic object.
            var factoryGUI = LoadAbstractGUI(path, FactoryUIInterfaces.GUI.ToString(), _beamGage);
            _supportInterfaceDict.Add(FactoryUIInterfaces.GUI.ToString(), factoryGUI);
        }
    }
}
