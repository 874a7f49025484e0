/*
 * Extends the base result engine with BG behaviour. It registers the blooming-correction settings
 * and supplies a BGProgrammableSettingsManager built from the same result factory.
 */
using BG.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace BG.ResultEngine
{
    public class BGResultEngineCLT : ResultEngineCLT
    {
        private readonly IResultFactory _resultFactory;

        public BGResultEngineCLT(ICoreLogicTrunk dsTrunk, IResultFactory resultFactory) : base(dsTrunk,resultFactory)
        {
            // The factory is kept because CreateProgrammableSettingsManager needs it to build the
            // BG manager.
            _resultFactory = resultFactory;
            BGSettingsConfigurer settingsConfigurer = new BGSettingsConfigurer();
            // Registration runs after the base constructor has finished.
            settingsConfigurer.ConfigureSettings(SettingsContainer);
        }
        protected override IManageProgrammableSettings CreateProgrammableSettingsManager()
        {
            return new BGProgrammableSettingsManager(_resultFactory);
        }
    }
}
