/*
 * Builds the logger's core logic trunk from a data-source trunk and a translated-results trunk,
 * then publishes it and, once LoadGUIElements runs, a ribbon GUI loaded from a plug-in assembly in
 * the inherited interface dictionary. Callers fetch either object by key through GetInterfaceX.
 */
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;

namespace Fenreria.Logger.Manager
{
    public class LoggerManager : MVCManager
    {

        #region Membervariables

        private readonly ICoreLogicTrunk _loggerCoreLogicTrunk;

        #endregion


        #region Constructor

        /// <summary>
        /// MVC-B Constructor
        /// </summary>
        public LoggerManager(ICoreLogicTrunk dataSourceTrunk, ISupportGetInterfaceX translatedResultsTrunk)
        {
            
            _loggerCoreLogicTrunk = new LoggerCoreLogicTrunk(dataSourceTrunk);  
            // The same dataSourceTrunk is registered under both the main application key and the
            // data source key.
            _loggerCoreLogicTrunk.AddInterfaceX(Interfaces.Applications.ApplicationInterfaces.MAIN_APPLICATION.ToString(), dataSourceTrunk);
            // Needs acccess to SourceData
            _loggerCoreLogicTrunk.AddInterfaceX(Interfaces.DataSource.DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString(), dataSourceTrunk);
            // Needs access to the translated source data
            _loggerCoreLogicTrunk.AddInterfaceX(Interfaces.ResultEngine.ResultEngineInterfaces.RESULT_TRANSLATOR.ToString(), translatedResultsTrunk);

            // Publishing under LOG_TRUNK lets GetInterfaceX hand the trunk to other callers.
            _supportInterfaceDict.Add(Interfaces.Logger.LoggerInterfaces.LOG_TRUNK.ToString(), _loggerCoreLogicTrunk);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Load the Manager specific user interface elements and interfaces 
        /// </summary>
        public override void LoadGUIElements()
        {
            // With SourcePath "plugins", this gives "plugins/Fenreria.Logger.UI.dll".
            string fileName = SourcePath + "/" + "Fenreria.Logger.UI.dll";
            Interfaces.IAbstractGUI logGUI = base.LoadAbstractGUI(fileName, Interfaces.Logger.LoggerUIInterfaces.CONTROLS_RIBBON_LOGGING.ToString(), _loggerCoreLogicTrunk);
            _supportInterfaceDict.Add(Interfaces.Logger.LoggerUIInterfaces.CONTROLS_RIBBON_LOGGING.ToString(), logGUI);
        }
        
        public override object GetInterfaceX(string interfaceX)
        {
            // Upper-casing makes the lookup ignore caller casing, so "log_trunk" matches
            // LOG_TRUNK.
            interfaceX = interfaceX.ToUpper();

            if (_supportInterfaceDict.ContainsKey(interfaceX))
                return _supportInterfaceDict[interfaceX] as object;
            // Unknown keys yield null instead of throwing.
            return null;
        }

        #endregion


    }
}
